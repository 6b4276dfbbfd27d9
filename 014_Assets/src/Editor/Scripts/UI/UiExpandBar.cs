using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An "expand to see more" bar: clicking toggles the target panel between its collapsed height
/// and a bigger one via its LayoutElement, and turns the caret accordingly.
/// </summary>
public class UiExpandBar : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private LayoutElement _target;
    [SerializeField] private RectTransform _caret;

    /// <summary>Preferred heights of the target when collapsed and expanded.</summary>
    [SerializeField] private float _collapsedHeight = 150f;
    [SerializeField] private float _expandedHeight = 320f;

    /// <summary>
    /// Starts collapsed. The state survives disable/enable, and OnEnable re-applies it.
    /// </summary>
    private bool _expanded;

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so re-enabling never adds a second listener.
        if (_button != null) _button.onClick.AddListener(Toggle);
        Apply();
    }

    private void OnDisable()
    {
        if (_button != null) _button.onClick.RemoveListener(Toggle);
    }

    private void Toggle()
    {
        _expanded = !_expanded;
        Apply();
    }

    private void Apply()
    {
        if (_target != null)
        {
            _target.preferredHeight = _expanded ? _expandedHeight : _collapsedHeight;
            // Queue a layout rebuild so the new height is picked up in the next layout pass
            // (safe to call from OnEnable, unlike an immediate rebuild).
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)_target.transform);
        }
        // The caret is at 90° when expanded and -90° when collapsed.
        if (_caret != null) _caret.localRotation = Quaternion.Euler(0f, 0f, _expanded ? 90f : -90f);
    }
}
