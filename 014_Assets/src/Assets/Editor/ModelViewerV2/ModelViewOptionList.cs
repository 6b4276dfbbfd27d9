using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Reusable, data-driven radio group. Caller provides labels, this builds the UI
// and exposes SelectionChanged. Usable for Texture sets, Environments, Model Settings, etc.

public class ModelViewOptionList : MonoBehaviour
{
    /// <summary>
    /// Reset runs only when the component is added or reset in the Inspector, so this just
    /// pre-fills the default; SetOptions falls back to the same transform at runtime.
    /// </summary>
    [SerializeField] private RectTransform _root;
    [SerializeField] private ModelViewOptionButton _buttonPrefab;
    [SerializeField] private GameObject _emptyRoot;     // shown when there are no options
    [SerializeField] private bool _selectedIsInteractable = true;

    private readonly List<ModelViewOptionButton> _buttons = new();
    /// <summary>
    /// -1 means no selection; it is set whenever the buttons are cleared or the list is empty.
    /// </summary>
    private int _selectedIndex = -1;
    /// <summary>
    /// Keyed by option index, not by button, and never cleared by a rebuild, so a block survives
    /// SetOptions and may be set for an index before its button exists.
    /// </summary>
    private readonly Dictionary<int, string> _blocked = new();

    private Func<int, Texture> _thumbTextures;
    private Func<int, Color> _thumbColors;

    public event Action<int> SelectionChanged;

    /// <summary>A click with cmd/ctrl/shift held. <c>index</c> is the clicked item,
    /// <c>additive</c> = cmd/ctrl, <c>extend</c> = shift. Does NOT change the selection
    /// on its own — the caller decides what the modified click means.</summary>
    public event Action<int, bool, bool> ClickedModified;

    private void Reset()
    {
        _root = transform as RectTransform;
    }

    /// <summary>
    /// Populates the radio group. The thumbnail delegates are set ONLY for the
    /// duration of this call and cleared right after — so no later call can run a
    /// stale thumbnail closure over a different, possibly larger, list.
    /// </summary>
    public void SetOptions(IReadOnlyList<string> labels, int selectedIndex,
        Func<int, Texture> thumbTextures, Func<int, Color> thumbColors)
    {
        _thumbTextures = thumbTextures;
        _thumbColors = thumbColors;
        SetOptions(labels, selectedIndex);
        _thumbTextures = null;
        _thumbColors = null;
    }

    public void SetOptions(IReadOnlyList<string> labels, int selectedIndex)
    {
        if (_root == null)
            _root = transform as RectTransform;

        // Reuse the existing buttons when the option COUNT is unchanged — only the labels (and
        // thumbnails) differ. Reusing avoids a Destroy/Instantiate churn per call. A count
        // change still takes the full rebuild path below, as does the very first call.
        if (labels != null && _buttons.Count == labels.Count && _buttons.Count > 0)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                if (_buttons[i] == null)
                {
                    // A button was destroyed behind our back — stop refreshing labels.
                    break;
                }

                _buttons[i].SetLabel(labels[i]);
                if (_thumbTextures != null || _thumbColors != null)
                    _buttons[i].SetThumb(
                        _thumbTextures != null ? _thumbTextures(i) : null,
                        _thumbColors != null ? _thumbColors(i) : Color.gray, true);
            }

            // Re-apply which one is NOT interactable for the (possibly new) selection.
            Select(Mathf.Clamp(selectedIndex, 0, _buttons.Count - 1), notify: false);
            return;
        }

        ClearButtons();

        // A missing root or prefab is treated the same as an empty list, so the empty placeholder
        // shows instead of nothing.
        bool hasOptions = labels != null && labels.Count > 0 && _root != null && _buttonPrefab != null;
        // Skipped when the placeholder is this object itself, since hiding it would hide the whole
        // list.
        if (_emptyRoot != null && _emptyRoot != gameObject)
            _emptyRoot.SetActive(!hasOptions);

        if (!hasOptions)
        {
            _selectedIndex = -1;
            return;
        }

        for (int i = 0; i < labels.Count; i++)
        {
            // Each listener needs its own copy; capturing the loop variable would give every
            // button the final value of i.
            int index = i;
            ModelViewOptionButton option = Instantiate(_buttonPrefab, _root);
            // The prefab may be kept inactive as a template, so each copy is switched on
            // explicitly.
            option.gameObject.SetActive(true);
            option.SetLabel(labels[i]);

            if (_thumbTextures != null || _thumbColors != null)
                option.SetThumb(
                    _thumbTextures != null ? _thumbTextures(i) : null,
                    _thumbColors != null ? _thumbColors(i) : Color.gray, true);

            Button button = option.Button;
            if (button != null)
                button.onClick.AddListener(() => OnClicked(index));

            _buttons.Add(option);
        }

        Select(Mathf.Clamp(selectedIndex, 0, _buttons.Count - 1), notify: false);
        RebuildLayout();
    }

    public void SetSelectedWithoutNotify(int index)
    {
        Select(index, notify: false);
    }

    /// <summary>
    /// Blocks or unblocks an option. A blocked option reuses the one thing the option already
    /// owns: its interactable bit, plus a hover reason.
    ///
    /// The caller passes a reason string so this list stays generic (no Texture/Model coupling);
    /// null clears it.
    /// </summary>
    public void SetOptionBlocked(int index, bool blocked, string reason)
    {
        if (blocked)
            _blocked[index] = reason;
        else
            _blocked.Remove(index);

        if (index >= 0 && index < _buttons.Count)
            ApplyInteractable(index);
    }

    private bool IsBlocked(int index)
    {
        return _blocked.ContainsKey(index);
    }

    private void ApplyInteractable(int index)
    {
        var button = _buttons[index];
        if (button == null)
            return;

        bool isSelected = index == _selectedIndex;
        // A blocked item is locked, selected or not. "Selected"'s own lock is the native
        // radio-group behavior; a block must beat it.
        button.SetInteractable(!IsBlocked(index) && (_selectedIsInteractable || !isSelected));
        DisabledReasonHint.Set(
            button.Button, _blocked.TryGetValue(index, out var reason) ? reason : null);
    }

    private void OnClicked(int index)
    {
        // Modifiers are read at click time.
        bool isShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool isCommand = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftMeta)
            || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.RightMeta);
        bool isControl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        // Command/Meta and Control both count as additive, so the same gesture works on macOS and
        // Windows.
        bool additive = isCommand || isControl;
        bool extend = isShift;

        // With no ClickedModified subscriber, a modified click falls back to a plain selection.
        if ((additive || extend) && ClickedModified != null)
            ClickedModified(index, additive, extend);
        else
            Select(index, notify: true);
    }

    /// <summary>Multi-selection visual: marks every index in <c>indices</c>
    /// selected and the rest not, keeping the native radio group's "selected is not
    /// interactable" behavior. <c>primary</c> is also recorded as the current selection.
    /// <para/>
    /// <b>Blocked items stay locked.</b>
    /// </summary>
    public void SetMultiSelected(IReadOnlyList<int> indices, int primary)
    {
        // primary is only clamped to the button range; it is not required to appear in indices.
        _selectedIndex = Mathf.Clamp(primary, 0, _buttons.Count - 1);
        for (int i = 0; i < _buttons.Count; i++)
        {
            bool selected = false;
            if (indices != null)
                for (int k = 0; k < indices.Count; k++)
                    if (indices[k] == i)
                    {
                        selected = true;
                        break;
                    }

            _buttons[i].SetSelected(selected);
            // `!IsBlocked(i)` — a multi-select must not be able to unblock anything.
            _buttons[i].SetInteractable(!IsBlocked(i) && (_selectedIsInteractable || !selected));
        }
    }

    private void Select(int index, bool notify)
    {
        // An out-of-range index is ignored entirely: the selection stays and no event fires.
        if (index < 0 || index >= _buttons.Count)
            return;

        _selectedIndex = index;

        for (int i = 0; i < _buttons.Count; i++)
        {
            _buttons[i].SetSelected(i == _selectedIndex);
            ApplyInteractable(i);
        }

        // Only clicks pass notify: true; SetOptions and SetSelectedWithoutNotify never raise
        // SelectionChanged.
        if (notify)
            SelectionChanged?.Invoke(_selectedIndex);
    }

    private void ClearButtons()
    {
        for (int i = 0; i < _buttons.Count; i++)
        {
            ModelViewOptionButton button = _buttons[i];
            if (button == null)
                continue;

            Button clickButton = button.Button;
            // Destroy is deferred to the end of the frame, so listeners are removed first to stop
            // a dying button from calling OnClicked with an old index.
            if (clickButton != null)
                clickButton.onClick.RemoveAllListeners();

            Destroy(button.gameObject);
        }

        _buttons.Clear();
        _selectedIndex = -1;
    }

    private void RebuildLayout()
    {
        if (_root == null)
            return;
        LayoutRebuilder.MarkLayoutForRebuild(_root);
        // Forcing the canvas update and an immediate rebuild gives the new buttons their sizes in
        // this frame rather than the next.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_root);
    }

    private void OnDestroy()
    {
        ClearButtons();
    }
}
