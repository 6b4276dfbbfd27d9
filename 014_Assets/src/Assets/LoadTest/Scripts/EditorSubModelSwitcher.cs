/*
 * Lets the user step through a model's sub-model units with a dropdown and previous/next buttons.
 * Document changes, undo, mode changes and a new SceneContentSignal version all mark the list
 * stale. The next Update then renumbers SubModel components in document order and rebuilds the
 * unit list through SubModelResolver. The controls show only when at least two units exist.
 * Choosing a unit selects its root and focuses the camera on it. Selection changes made elsewhere
 * move the dropdown in return, and the _syncing flag stops these two paths from triggering each
 * other.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cycles the model's selectable sub-models (a SubModel component at each unit root) so a
/// complex model can be edited unit by unit. Focus is the existing selection + focus path: the
/// camera recenters on the selection, with no isolation.
/// </summary>
public class EditorSubModelSwitcher : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private GameObject _root;
    [SerializeField] private TMP_Dropdown _dropdown;
    [SerializeField] private Button _prevButton;
    [SerializeField] private Button _nextButton;

    private readonly List<SubModelResolver.Unit> _units = new List<SubModelResolver.Unit>();
    /// <summary>
    /// Starting at -1 makes the first Update see a version mismatch.
    /// </summary>
    private int _seenVersion = -1;
    private bool _dirty = true;
    /// <summary>
    /// _current stays -1 until a unit is selected or matched to the selection.
    /// </summary>
    private int _current = -1;
    /// <summary>
    /// _syncing is true while this code sets the dropdown itself. It stops OnDropdown from treating
    /// those changes as user picks, and stops OnSelectionChanged from acting during Refresh.
    /// </summary>
    private bool _syncing;

    private void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();

        if (_editor != null)
        {
            // The handlers are attached to the document and undo objects present at enable time;
            // OnDisable detaches them from the ones present at disable time.
            if (_editor.Document != null) _editor.Document.Changed += MarkDirty;
            if (_editor.Undo != null) _editor.Undo.Applied += MarkDirty;
        }

        EditorMode.Changed += MarkDirty;

        var sel = _editor != null ? _editor.Selection : null;
        if (sel != null) sel.SelectionChanged += OnSelectionChanged;

        if (_dropdown != null) _dropdown.onValueChanged.AddListener(OnDropdown);
        if (_prevButton != null) _prevButton.onClick.AddListener(OnPrev);
        if (_nextButton != null) _nextButton.onClick.AddListener(OnNext);

        // Forces a rebuild on the next Update, since events may have been missed while the
        // component was disabled.
        _dirty = true;
    }

    private void OnDisable()
    {
        if (_editor != null)
        {
            if (_editor.Document != null) _editor.Document.Changed -= MarkDirty;
            if (_editor.Undo != null) _editor.Undo.Applied -= MarkDirty;
        }

        EditorMode.Changed -= MarkDirty;

        var sel = _editor != null ? _editor.Selection : null;
        if (sel != null) sel.SelectionChanged -= OnSelectionChanged;

        if (_dropdown != null) _dropdown.onValueChanged.RemoveListener(OnDropdown);
        if (_prevButton != null) _prevButton.onClick.RemoveListener(OnPrev);
        if (_nextButton != null) _nextButton.onClick.RemoveListener(OnNext);
    }

    private void MarkDirty() => _dirty = true;

    private void Update()
    {
        if (_dirty || SceneContentSignal.Version != _seenVersion) Refresh();
    }

    private void Refresh()
    {
        // Both markers are reset before the rebuild, so an event raised during the rebuild marks
        // the list stale again.
        _dirty = false;
        _seenVersion = SceneContentSignal.Version;
        _units.Clear();

        var controller = EditorServices.Get<ModelSceneController>();
        var doc = _editor != null ? _editor.Document : null;
        // If any condition fails, the unit list stays empty and the controls are hidden.
        if (doc != null && controller != null && controller.ModelRoot != null
            && EditorMode.Has(EditorCapsExt.SubModels))
        {
            // Number the sub-model roots in document order (models, then groups) before resolving.
            int ord = 0;
            for (int i = 0; i < doc.Models.Count; i++) SetOrder(doc.Models[i], ref ord);
            for (int i = 0; i < doc.Groups.Count; i++) SetOrder(doc.Groups[i], ref ord);
            // Resolve runs after numbering, so it sees the fresh Order values.
            _units.AddRange(SubModelResolver.Resolve(controller.ModelRoot.gameObject));
        }

        bool show = _units.Count >= 2;
        if (_root != null && _root.activeSelf != show) _root.SetActive(show);

        // With fewer than two units, the dropdown options and _current are left as they were.
        if (!show || _dropdown == null) return;

        _syncing = true;
        _dropdown.ClearOptions();
        var names = new List<string>(_units.Count);
        for (int i = 0; i < _units.Count; i++) names.Add(_units[i].Name);
        _dropdown.AddOptions(names);

        _current = IndexOfSelected();
        // A _current of -1 displays the first entry without selecting anything.
        _dropdown.SetValueWithoutNotify(Mathf.Max(0, _current));
        _dropdown.RefreshShownValue();
        _syncing = false;
    }

    private static void SetOrder(SceneObject obj, ref int order)
    {
        var sub = obj != null && obj.Root != null ? obj.Root.GetComponent<SubModel>() : null;
        // Objects without a SubModel component do not advance the counter, so numbering is
        // consecutive across the models and groups that have one.
        if (sub != null) sub.Order = order++;
    }

    /// <summary>Index of the unit matching the selection, keeping the last index when the
    /// selection matches no unit.</summary>
    private int IndexOfSelected()
    {
        var sel = _editor != null ? _editor.Selection : null;
        if (sel == null) return _current;
        for (int i = 0; i < _units.Count; i++)
            if (sel.Contains(_units[i].Root)) return i;
        // When nothing matches, the previous index is kept, which is -1 if no unit has been
        // matched yet.
        return _current;
    }

    private void OnSelectionChanged()
    {
        if (_syncing || _dropdown == null || _units.Count < 2) return;
        int i = IndexOfSelected();
        // If no unit matches, or the dropdown already shows the match, nothing changes.
        if (i < 0 || i == _dropdown.value) return;
        _current = i;
        _syncing = true;
        _dropdown.SetValueWithoutNotify(i);
        _dropdown.RefreshShownValue();
        _syncing = false;
    }

    private void OnDropdown(int index)
    {
        if (_syncing) return;
        Select(index);
    }

    private void OnPrev() => Select(_current - 1);
    private void OnNext() => Select(_current + 1);

    private void Select(int index)
    {
        int count = _units.Count;
        if (count == 0 || _editor == null) return;
        // The double modulo wraps in both directions: with three units, index -1 becomes ((-1 % 3)
        // + 3) % 3 = 2, and index 3 becomes 0.
        index = ((index % count) + count) % count;
        _current = index;

        var unit = _units[index];
        // A unit whose root was destroyed still becomes current but is not selected or focused.
        if (unit.Root == null) return;

        var sel = _editor != null ? _editor.Selection : null;
        if (sel != null) sel.Select(unit.Root);
        // FocusSelection runs after Select, so the camera centers on the new selection.
        _editor.FocusSelection();

        // Changes from the previous/next buttons are mirrored into the dropdown without raising
        // its change event.
        if (_dropdown != null && _dropdown.value != index)
        {
            _syncing = true;
            _dropdown.SetValueWithoutNotify(index);
            _dropdown.RefreshShownValue();
            _syncing = false;
        }
    }
}
