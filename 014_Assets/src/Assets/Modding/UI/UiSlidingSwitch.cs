using System;
using UnityEngine;
using UnityEngine.UI;

// A two-or-more-option segmented switch with a selection frame that slides between slots — the Add
// Entity popup's mode switch. The frame is an ordinary child the component drives: its anchors, pivot
// and size are taken from the selected slot and its position is eased between them, so the same frame
// works above a list ("Selection"/"All" columns) and beside one ("Faction"/"Theme" rows) by simply
// being given the matching anchor setup in the scene. The component knows nothing else about layout —
// it reports which option was picked and lets the popup refill its list.
public class UiSlidingSwitch : MonoBehaviour
{
    [SerializeField]
    RectTransform[] _options = new RectTransform[0];

    [SerializeField]
    Button[] _buttons = new Button[0];

    [SerializeField]
    RectTransform _selection;

    [SerializeField]
    int _selected;

    [SerializeField]
    bool _interactable = true;

    [SerializeField]
    CanvasGroup _group;

    [SerializeField]
    float _disabledAlpha = 0.5f;

    [SerializeField]
    float _slideSeconds = 0.15f;

    // 0..1 progress of the frame's slide from _fromPos/_fromSize to the selected slot.
    float _t = 1f;

    Vector2 _fromPos;
    Vector2 _fromSize;

    public event Action<int> SelectionChanged;

    public int Selected => _selected;

    public bool Interactable
    {
        get => _interactable;
        set
        {
            // Re-applied immediately so the group alpha and the buttons match the new value.
            _interactable = value;
            ApplyInteractable();
        }
    }

    void OnEnable()
    {
        for (var i = 0; i < _buttons.Length; ++i)
        {
            // Copy of i, so each lambda keeps its own index instead of the loop's final value.
            var captured = i;

            if (_buttons[i] != null) _buttons[i].onClick.AddListener(() => OnClick(captured));
        }

        ApplyInteractable();

        // Show the current selection without an opening slide every time the popup reopens.
        _t = 1f;
    }

    void OnDisable()
    {
        for (var i = 0; i < _buttons.Length; ++i)
        {
            // The lambdas can't be removed one by one. This drops every runtime listener on these
            // buttons, not only the ones added here.
            if (_buttons[i] != null) _buttons[i].onClick.RemoveAllListeners();
        }
    }

    void OnClick(int index)
    {
        // Only clicks are blocked. A Select call from code still works while the switch is
        // non-interactable.
        if (!_interactable) return;

        Select(index, true);
    }

    // Selects an option from code. Animated, the frame slides to the new slot; otherwise (initial layout,
    // cancel button) the frame simply snaps into place. Listeners are notified either way.
    public void Select(int index, bool animate)
    {
        // Out-of-range indices are ignored. Reselecting the current option while idle does nothing
        // and raises no event. Reselecting it mid-slide restarts the slide from where the frame is
        // now.
        if (_options == null || index < 0 || index >= _options.Length || (index == _selected && _t >= 1f)) return;

        _selected = index;

        // The slide needs a frame and a positive duration. Otherwise the frame snaps.
        if (animate && _selection != null && _slideSeconds > 0f)
        {
            _fromPos = _selection.anchoredPosition;
            _fromSize = _selection.sizeDelta;
            _t = 0f;
        }
        else
        {
            _t = 1f;
            SnapToSelected();
        }

        // Raised for animated and snapped selections alike.
        SelectionChanged?.Invoke(index);
    }

    public void SnapToSelected()
    {
        if (_selection == null || _options == null || _selected < 0 || _selected >= _options.Length || _options[_selected] == null) return;

        var slot = _options[_selected];

        _selection.anchorMin = slot.anchorMin;
        _selection.anchorMax = slot.anchorMax;
        _selection.pivot = slot.pivot;
        _selection.anchoredPosition = slot.anchoredPosition;
        _selection.sizeDelta = slot.sizeDelta;
    }

    void LateUpdate()
    {
        if (_selection == null || _options == null || _selected < 0 || _selected >= _options.Length || _options[_selected] == null) return;

        var slot = _options[_selected];

        if (_t >= 1f)
        {
            // Something else may move the slots between updates, so keep an idle frame glued to its slot
            // instead of only snapping once at selection time.
            if (_selection.anchoredPosition != slot.anchoredPosition || _selection.sizeDelta != slot.sizeDelta) SnapToSelected();

            return;
        }

        // Unscaled time keeps the slide running while timeScale is 0. _t drops below 1 only
        // through an animated Select, which requires _slideSeconds > 0.
        _t = Mathf.Min(1f, _t + Time.unscaledDeltaTime / _slideSeconds);

        // Ease-out: the frame arrives fast and settles.
        var e = 1f - (1f - _t) * (1f - _t);

        _selection.anchoredPosition = Vector2.LerpUnclamped(_fromPos, slot.anchoredPosition, e);
        _selection.sizeDelta = Vector2.LerpUnclamped(_fromSize, slot.sizeDelta, e);
    }

    void ApplyInteractable()
    {
        if (_group != null)
        {
            _group.alpha = _interactable ? 1f : _disabledAlpha;
            _group.interactable = _interactable;
        }

        for (var i = 0; i < _buttons.Length; ++i)
        {
            if (_buttons[i] != null) _buttons[i].interactable = _interactable;
        }
    }
}
