using UnityEngine;
using UnityEngine.UI;

// Drives the lock icon of a two-state lock button from its toggle: clicking the button flips the toggle and
// swaps the icon. The button owns only the visuals — the toggle stays the single source of truth, so the
// Properties panel still reads and writes the same bool without knowing about the button.
public class UiLockToggleButton : MonoBehaviour
{
    [SerializeField]
    Toggle _target;

    [SerializeField]
    Button _button;

    [SerializeField]
    Image _icon;

    [SerializeField]
    Sprite _lockedSprite;

    [SerializeField]
    Sprite _unlockedSprite;

    void OnEnable()
    {
        if (_button != null) _button.onClick.AddListener(Flip);

        if (_target != null)
        {
            _target.onValueChanged.AddListener(Apply);
            // The listener fires only on changes, so the current value is painted once here.
            Apply(_target.isOn);
        }
    }

    void OnDisable()
    {
        if (_button != null) _button.onClick.RemoveListener(Flip);
        if (_target != null) _target.onValueChanged.RemoveListener(Apply);
    }

    void Flip()
    {
        // Setting isOn raises onValueChanged when the value changes, and that calls Apply. The
        // icon follows the toggle, not the click.
        if (_target != null) _target.isOn = !_target.isOn;
    }

    void Apply(bool on)
    {
        // If either sprite is missing, the icon is left as it is.
        if (_icon != null && _lockedSprite != null && _unlockedSprite != null)
            _icon.sprite = on ? _lockedSprite : _unlockedSprite;
    }
}
