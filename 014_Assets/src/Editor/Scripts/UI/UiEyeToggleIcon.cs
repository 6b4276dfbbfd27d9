using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps a toggle's visibility glyph between eye-open and eye-closed as it flips. The two sprites
/// are assigned per instance in the scene.
/// </summary>
public class UiEyeToggleIcon : MonoBehaviour
{
    [SerializeField] private Toggle _toggle;
    [SerializeField] private Image _icon;
    [SerializeField] private Sprite _onSprite;
    [SerializeField] private Sprite _offSprite;

    private void OnEnable()
    {
        if (_toggle != null)
        {
            _toggle.onValueChanged.AddListener(Apply);
            // Listeners fire only on changes, so the current state is applied once up front.
            Apply(_toggle.isOn);
        }
    }

    private void OnDisable()
    {
        if (_toggle != null) _toggle.onValueChanged.RemoveListener(Apply);
    }

    private void Apply(bool on)
    {
        // If either sprite is unassigned, the icon is left as it is.
        if (_icon != null && _onSprite != null && _offSprite != null)
            _icon.sprite = on ? _onSprite : _offSprite;
    }
}
