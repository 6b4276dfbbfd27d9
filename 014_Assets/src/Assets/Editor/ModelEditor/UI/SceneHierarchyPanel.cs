using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene → hierarchy tree of the model editor. Rows mirror
/// <c>SceneDocument.Objects</c> with parent/child indentation; click selects
/// (Ctrl = toggle, Shift = range), the eye button toggles hidden, Isolate
/// hides everything that is not selected (and restores on a second click),
/// double-click inline-edits the row label, right-click opens the context
/// menu.
///
/// Rows are clones of the <c>RowTemplate</c> (Icon · NameInput · Label · Eye)
/// which itself stays inactive. This script strips any LocalizeStringEvent
/// cloned with the template so rename text isn't reverted.
/// </summary>
public class SceneHierarchyPanel : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private RectTransform _content;
    [SerializeField] private GameObject _rowTemplate;
    [SerializeField] private Button _isolateButton;
    [SerializeField] private TMP_InputField _searchInput;
    [SerializeField] private GameObject _emptyState;
    // Unselected/selected row background colors.
    [SerializeField] private Color _normalColor = new Color(0.18f, 0.18f, 0.18f, 1f);
    [SerializeField] private Color _selectedColor = new Color(0.95f, 0.85f, 0.2f, 1f);
    [Tooltip("Tint the row LABEL (mock: yellow name, transparent row) in addition to the bg tint.")]
    [SerializeField] private bool _tintLabels;
    // Label colors: light gray names; a yellow name when selected.
    [SerializeField] private Color _labelNormal = new Color(0.9608f, 0.9608f, 0.9608f, 1f);
    [SerializeField] private Color _labelSelected = new Color(0.9961f, 0.9961f, 0.5412f, 1f);
    [SerializeField] private Sprite _eyeOpenSprite;
    [SerializeField] private Sprite _eyeClosedSprite;

    private SelectionService _selection;
    private SceneDocument _document;
    /// <summary>
    /// Row GameObjects; index i pairs with _rowObjects[i], since both are filled from the same
    /// entry list in Rebuild.
    /// </summary>
    private readonly List<GameObject> _rows = new List<GameObject>();
    /// <summary>
    /// Hidden flag of every object as it was before Isolate, put back on the second click.
    /// </summary>
    private readonly Dictionary<SceneObject, bool> _preIsolate = new Dictionary<SceneObject, bool>();
    private bool _isolated;
    // Hierarchy selection anchor: the last clicked row, so shift-click can
    // select the range between anchor and target.
    private readonly List<SceneObject> _rowObjects = new List<SceneObject>();
    private SceneObject _anchor;
    // In-progress inline rename guard: tags which row is mid-rename so a
    // stale EndEdit is ignored. Rebuild and OnDisable clear it, and the name
    // is written only through the document's Rename().
    private SceneObject _renameInProgress;
    // Hierarchy drag-and-drop: the rows in play while a drag is active (the
    // selection if the grabbed row is part of it, else just the grabbed row).
    // A drop onto another row groups under that row; a release inside the
    // panel but off any row moves the set to top level (= ungroup). The drop
    // target row is highlighted while hovering.
    private List<SceneObject> _dragSet;
    // Whether the in-progress drag resolved onto a row since BeginRowDrag —
    // gates the empty-space drop-to-top-level fallback in EndRowDrag.
    private bool _dropConsumed;
    // The row currently highlighted as a grouping drop target.
    private GameObject _hoverRow;
    [SerializeField] private Color _dropTargetColor = new Color(0.25f, 0.45f, 0.85f, 1f);

    private void OnEnable()
    {
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }

        if (_rowTemplate != null)
        {
            // The template stays inactive so it never shows as a row. Its clones also start
            // inactive, which lets StripLocalizer run before a row first activates.
            _rowTemplate.SetActive(false); // the template itself stays hidden; rows are clones
        }

        if (_isolateButton != null)
        {
            _isolateButton.onClick.AddListener(OnIsolateClicked);
        }

        if (_searchInput != null)
        {
            _searchInput.onValueChanged.AddListener(OnSearchChanged);
        }

        if (_editor != null)
        {
            _selection = _editor.Selection;
            _document = _editor.Document;
            // Every document change rebuilds all rows. OnDisable removes both handlers, so an
            // enable/disable cycle never stacks subscriptions.
            _document.Changed += Rebuild;
            _selection.SelectionChanged += RefreshHighlight;
            Rebuild();
        }
    }

    private void OnDisable()
    {
        // Drop the in-progress inline-rename guard BEFORE tearing down: the
        // input's EndEdit fires on deactivation and must not commit.
        _renameInProgress = null;

        if (_document != null)
        {
            _document.Changed -= Rebuild;
        }

        if (_selection != null)
        {
            _selection.SelectionChanged -= RefreshHighlight;
        }

        if (_isolateButton != null)
        {
            _isolateButton.onClick.RemoveListener(OnIsolateClicked);
        }

        if (_searchInput != null)
        {
            _searchInput.onValueChanged.RemoveListener(OnSearchChanged);
        }
    }

    private void OnSearchChanged(string text) => Rebuild();

    /// <summary>Public refresh: bottom-bar Group/Ungroup, Combine, element
    /// add/delete change the hierarchy but not the document.</summary>
    public void RefreshRows() => Rebuild();

    /// <summary>The row template may carry a LocalizeStringEvent that would
    /// overwrite the row label at runtime; remove every one of them.</summary>
    private static void StripLocalizer(GameObject row)
    {
        // The true argument includes inactive children, so localizers on hidden parts are removed
        // as well.
        foreach (var loc in row.GetComponentsInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>(true))
        {
            Destroy(loc);
        }
    }

    private void Rebuild()
    {
        // Invalidate any in-progress rename guard FIRST — before the
        // _document early-out / child teardown below. A rebuild is a fresh
        // scene pass; the guard only guards in-flight label editing.
        _renameInProgress = null;

        for (int i = 0; i < _rows.Count; i++)
        {
            if (_rows[i] == null)
            {
                continue;
            }

            // Unhook the row's rename listener before the row is destroyed so
            // a late EndEdit cannot commit against a torn-down row.
            TMP_InputField input = _rows[i].GetComponentInChildren<TMP_InputField>(true);
            if (input != null)
            {
                input.onEndEdit.RemoveAllListeners();
            }

            // Destroy is deferred to the end of the frame; the list is cleared right away so
            // nothing below touches the old rows.
            Destroy(_rows[i]);
        }
        _rows.Clear();

        // The old rows are already torn down here, so a missing dependency leaves the list empty
        // rather than stale.
        if (_document == null || _content == null || _rowTemplate == null)
        {
            return;
        }

        // Flatten the roots + group children (indented) into display rows.
        var entries = new List<(SceneObject obj, int depth)>();
        IReadOnlyList<SceneObject> all = _document.Objects;
        // Whitespace-only text counts as no search. Otherwise the query is trimmed and
        // lower-cased, e.g. "  Lamp " becomes "lamp".
        string query = _searchInput != null && !string.IsNullOrWhiteSpace(_searchInput.text)
            ? _searchInput.text.Trim().ToLowerInvariant()
            : null;
        if (query != null)
        {
            // Search results: flat, unindented, matching name or kind
            // (case-insensitive).
            for (int i = 0; i < all.Count; i++)
            {
                SceneObject obj = all[i];
                if (obj == null)
                {
                    continue;
                }
                // An object with a null DisplayName can still match by kind.
                bool match = (obj.DisplayName != null && obj.DisplayName.ToLowerInvariant().Contains(query))
                    || obj.Kind.ToString().ToLowerInvariant().Contains(query);
                if (match)
                {
                    entries.Add((obj, 0));
                }
            }
        }
        else
        {
            for (int i = 0; i < all.Count; i++)
            {
                SceneObject obj = all[i];
                // Only top-level objects start a branch and AddWithChildren reaches the rest, so
                // each parented object appears once, under its group.
                if (obj == null || _document.ParentGroupOf(obj) != null)
                {
                    continue; // parented objects render under their group
                }
                AddWithChildren(obj, 0, entries);
            }
        }

        for (int i = 0; i < entries.Count; i++)
        {
            SceneObject obj = entries[i].obj;
            int depth = entries[i].depth;

            GameObject row = Instantiate(_rowTemplate, _content);
            // Stripped before SetActive(true) so the localizer is gone before the row first
            // becomes active.
            StripLocalizer(row);
            row.SetActive(true);

            // Indent children under their group: push the icon + label right.
            if (depth > 0)
            {
                RectTransform iconRt = row.transform.Find("Icon") as RectTransform;
                if (iconRt != null)
                {
                    // Each level shifts 14 px, e.g. depth 2 moves the icon 28 px right.
                    iconRt.anchoredPosition += new Vector2(depth * 14f, 0f);
                }

                TMP_Text indentLabel = row.GetComponentInChildren<TMP_Text>(true);
                RectTransform labelRt = indentLabel != null ? indentLabel.rectTransform : null;
                if (labelRt != null)
                {
                    // offsetMin moves only the left edge, so the label narrows instead of sliding
                    // past the row's right side.
                    labelRt.offsetMin += new Vector2(depth * 14f, 0f); // shift the label's start
                }
            }

            TMP_Text label = row.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                label.text = obj.DisplayName;
            }

            Transform iconGo = row.transform.Find("Icon");
            var icon = iconGo != null ? iconGo.GetComponent<Image>() : null;
            if (icon != null)
            {
                icon.sprite = SceneObjectIcons.For(obj.Kind);
                // An Image with no sprite draws a solid rectangle, so it is disabled instead.
                icon.enabled = icon.sprite != null;
            }

            Button rowButton = row.GetComponent<Button>();
            // Pins this row's object for the click, eye, rename, context-menu and drag handlers
            // below.
            SceneObject captured = obj;
            if (rowButton != null)
            {
                rowButton.onClick.AddListener(() => OnRowClicked(captured));
            }

            Transform eyeGo = row.transform.Find("Eye");
            var eye = eyeGo != null ? eyeGo.GetComponent<Button>() : null;
            if (eye != null)
            {
                Image eyeImg = eyeGo.GetComponent<Image>();
                UpdateEyeVisual(eyeImg, captured.Hidden);
                eye.onClick.AddListener(() =>
                {
                    ToggleHidden(captured);
                    // The eye is repainted in place from the object's new state right after
                    // toggling.
                    UpdateEyeVisual(eyeImg, captured.Hidden);
                });
            }

            Transform nameGo = row.transform.Find("NameInput");
            TMP_InputField input = nameGo != null ? nameGo.GetComponent<TMP_InputField>() : null;
            // Added only when missing so a template that already carries the component doesn't get
            // a second one.
            RowDoubleClick dbl = row.GetComponent<RowDoubleClick>();
            if (dbl == null)
            {
                dbl = row.AddComponent<RowDoubleClick>();
            }
            if (input != null)
            {
                TMP_Text capturedLabel = label;
                dbl.DoubleClicked = () => BeginRename(captured, input, capturedLabel);
            }
            dbl.RightClicked = () =>
            {
                // Right-clicking a row that is already selected keeps a multi-selection intact.
                if (_selection != null && captured.Root != null && !_selection.Contains(captured.Root))
                {
                    // Right-clicking a different row retargets the selection.
                    _selection.Select(captured.Root);
                }

                ContextMenuController.Show(captured, UnityEngine.Input.mousePosition);
            };
            // Drag-and-drop between rows.
            HierarchyRowDrag rowDrag = row.GetComponent<HierarchyRowDrag>();
            if (rowDrag == null)
            {
                rowDrag = row.AddComponent<HierarchyRowDrag>();
            }
            rowDrag.Object = captured;
            rowDrag.Panel = this;

            _rows.Add(row);
        }

        _rowObjects.Clear();
        for (int i = 0; i < entries.Count; i++)
        {
            _rowObjects.Add(entries[i].obj);
        }

        RefreshHighlight();

        if (_emptyState != null)
        {
            // Shown only when the scene itself has nothing to list; a search with no hits shows no
            // placeholder.
            _emptyState.SetActive(entries.Count == 0 && query == null);
        }
    }

    private void AddWithChildren(SceneObject obj, int depth, List<(SceneObject, int)> outList)
    {
        // The parent goes in before its children, giving a depth-first order that matches the
        // on-screen tree.
        outList.Add((obj, depth));

        // Groups list the objects under their root one level deeper.
        if (obj is not GroupObject group || group.Root == null)
        {
            return;
        }

        // Children follow transform order. A child with no matching SceneObject is skipped
        // together with everything beneath it.
        foreach (Transform child in group.Root.transform)
        {
            SceneObject childObj = _document.FindObject(child.gameObject);
            if (childObj != null)
            {
                AddWithChildren(childObj, depth + 1, outList);
            }
        }
    }

    private void OnRowClicked(SceneObject obj)
    {
        if (obj == null || obj.Root == null || _selection == null)
        {
            return;
        }

        // Command keys count as Ctrl so the same shortcuts work on macOS.
        bool ctrl = UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl)
                 || UnityEngine.Input.GetKey(KeyCode.LeftCommand) || UnityEngine.Input.GetKey(KeyCode.RightCommand);
        bool shift = UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);

        // Shift = range select between the anchor row and this one. A missing
        // anchor (or one no longer in the tree) degrades to a single select.
        int anchorIndex = _anchor != null ? _rowObjects.IndexOf(_anchor) : -1;
        int targetIndex = _rowObjects.IndexOf(obj);
        // Indices are display positions, so during a search the range covers only the filtered
        // rows between the two clicks.
        if (shift && anchorIndex >= 0 && targetIndex >= 0)
        {
            var range = new List<GameObject>();
            if (ctrl)
            {
                range.AddRange(_selection.Selected); // Ctrl+Shift extends an existing selection
            }

            int lo = Mathf.Min(anchorIndex, targetIndex);
            int hi = Mathf.Max(anchorIndex, targetIndex);
            for (int i = lo; i <= hi; i++)
            {
                GameObject r = _rowObjects[i]?.Root;
                if (r != null && !range.Contains(r))
                {
                    range.Add(r);
                }
            }

            // Shift-click leaves _anchor unchanged, so further shift-clicks re-span from the same
            // anchor.
            _selection.SetMany(range);
            return;
        }

        if (ctrl)
        {
            _selection.Toggle(obj.Root);
            _anchor = obj;
            return;
        }

        _selection.Select(obj.Root);
        _anchor = obj;
    }

    private void ToggleHidden(SceneObject obj)
    {
        if (obj == null)
        {
            return;
        }

        // State changes first; the undo record stores the new value.
        obj.SetHidden(!obj.Hidden);
        if (_editor != null)
        {
            _editor.Undo.Record(new HideCommand(obj, obj.Hidden));
        }

        // Hiding an object here also drops it from the selection.
        if (obj.Hidden && _selection != null && obj.Root != null)
        {
            _selection.Remove(obj.Root);
        }

        if (_editor != null)
        {
            _editor.SetStatusMessage(obj.Hidden
                ? ModelViewLocalization.Format("model_editor.hierarchy.object_hidden", "Hidden '{0}'.", obj.DisplayName)
                : ModelViewLocalization.Format("model_editor.hierarchy.object_shown", "Shown '{0}'.", obj.DisplayName));
        }
    }

    /// <summary>Swap eye sprite: open eye = visible, closed eye = hidden.
    /// Falls back to an alpha tint when the sprites are not assigned.</summary>
    private void UpdateEyeVisual(Image eye, bool hidden)
    {
        if (eye != null && _eyeOpenSprite != null && _eyeClosedSprite != null)
        {
            eye.sprite = hidden ? _eyeClosedSprite : _eyeOpenSprite;
            Color c = eye.color;
            c.a = hidden ? 0.6f : 1f; // slightly transparent when hidden for clarity
            eye.color = c;
            return;
        }

        // Fallback: tint only.
        if (eye == null)
        {
            return;
        }
        Color fallback = eye.color;
        // Without a sprite swap, alpha is the only cue, so it drops further (0.25) than with
        // sprites (0.6).
        fallback.a = hidden ? 0.25f : 1f;
        eye.color = fallback;
    }

    public void OnIsolateClicked()
    {
        if (_document == null)
        {
            return;
        }

        if (!_isolated)
        {
            if (_selection == null || !_selection.HasSelection)
            {
                if (_editor != null)
                {
                    _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.hierarchy.isolate_select_first", "Isolate: select something first."));
                }
                return;
            }

            // Snapshot every object's hidden flag before changing any, so the second click can
            // restore them exactly.
            _preIsolate.Clear();
            IReadOnlyList<SceneObject> all = _document.Objects;
            for (int i = 0; i < all.Count; i++)
            {
                SceneObject obj = all[i];
                _preIsolate[obj] = obj.Hidden;
                // Selected objects are shown even if they were hidden before isolating.
                obj.SetHidden(!_selection.Contains(obj.Root));
            }
            _isolated = true;

            if (_editor != null)
            {
                _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.hierarchy.isolated", "Isolated selection."));
            }
        }
        else
        {
            // Only objects in the snapshot are restored; anything added while isolated keeps its
            // current state.
            foreach (KeyValuePair<SceneObject, bool> kvp in _preIsolate)
            {
                if (kvp.Key != null)
                {
                    kvp.Key.SetHidden(kvp.Value);
                }
            }
            _preIsolate.Clear();
            _isolated = false;

            if (_editor != null)
            {
                _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.hierarchy.isolation_off", "Isolation off."));
            }
        }

        // Rebuild repaints every eye icon after the bulk hidden change.
        Rebuild();
    }

    /// <summary>Inline-edit the row label of the given object (used by the
    /// context menu's rename action).</summary>
    public void BeginRenameFor(SceneObject obj)
    {
        int index = obj != null ? _rowObjects.IndexOf(obj) : -1;
        // Also guards against a row list shorter than _rowObjects.
        if (index < 0 || index >= _rows.Count || _rows[index] == null)
        {
            // Rename lives in the Hierarchy panel; if the row isn't shown,
            // say so rather than silently doing nothing.
            if (_editor != null)
            {
                _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.hierarchy.rename_open_panel", "Rename: open the Hierarchy panel to rename this object."));
            }
            return;
        }

        GameObject row = _rows[index];
        Transform inputTransform = row.transform.Find("NameInput");
        TMP_InputField input = inputTransform != null ? inputTransform.GetComponent<TMP_InputField>() : null;
        TMP_Text label = row.GetComponentInChildren<TMP_Text>(true);
        if (input != null)
        {
            BeginRename(obj, input, label);
        }
    }

    private void BeginRename(SceneObject obj, TMP_InputField input, TMP_Text label)
    {
        if (obj == null || input == null)
        {
            return;
        }

        input.gameObject.SetActive(true);
        if (label != null)
        {
            label.gameObject.SetActive(false);
        }

        input.text = obj.DisplayName;
        // Drop any stale end-edit wiring (an abandoned prior rename), then
        // mark THIS row as mid-rename so CommitRename can ignore a stale
        // EndEdit.
        input.onEndEdit.RemoveAllListeners();
        _renameInProgress = obj;
        // The lambda captures this obj, input and label, so CommitRename compares against the
        // object that began this edit.
        input.onEndEdit.AddListener((string newName) => CommitRename(obj, input, label, newName));
        input.Select();
        input.ActivateInputField();
    }

    private void CommitRename(SceneObject obj, TMP_InputField input, TMP_Text label, string newName)
    {
        // Only commit when THIS row is still the one in progress
        // (_renameInProgress is cleared on every completion path and by
        // Rebuild/OnDisable); a stale EndEdit does nothing.
        if (_renameInProgress == obj)
        {
            _renameInProgress = null;
            input.onEndEdit.RemoveAllListeners();
            input.gameObject.SetActive(false);
            if (label != null)
            {
                label.gameObject.SetActive(true);
            }

            // Blank, whitespace-only or unchanged names just close the editor without renaming or
            // recording undo.
            newName = newName != null ? newName.Trim() : null;
            if (obj != null && !string.IsNullOrEmpty(newName) && newName != obj.DisplayName)
            {
                // The old name is captured before Rename so the undo command can restore it.
                string previous = obj.DisplayName;
                _document.Rename(obj, newName);
                if (_editor != null)
                {
                    _editor.Undo.Record(new RenameCommand(_document, obj, previous, newName));
                    _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.hierarchy.renamed", "Renamed '{0}' → '{1}'.", previous, newName));
                }
            }
        }
    }

    private void RefreshHighlight()
    {
        if (_document == null)
        {
            return;
        }

        // Bounded by both lists so a partly built row set cannot index out of range.
        for (int i = 0; i < _rows.Count && i < _rowObjects.Count; i++)
        {
            SceneObject obj = _rowObjects[i];
            bool selected = _selection != null && obj != null && _selection.Contains(obj.Root);
            Image bg = _rows[i] != null ? _rows[i].GetComponent<Image>() : null;
            if (bg != null)
            {
                bg.color = selected ? _selectedColor : _normalColor;
            }

            // Label color: optional, behind _tintLabels.
            if (_tintLabels && _rows[i] != null)
            {
                TMP_Text label = _rows[i].GetComponentInChildren<TMP_Text>(true);
                if (label != null)
                {
                    label.color = selected ? _labelSelected : _labelNormal;
                }
            }
        }
    }

    // Drag-n-drop: grabbed row is part of the selection → drag every selected
    // object (multi-row drag); grabbed unselected or nothing selected → drag
    // just that row. Objects nested under another dragged object are
    // filtered out (they move with it).
    private List<SceneObject> BuildDragSet(SceneObject grabbed)
    {
        var set = new List<SceneObject>();
        // The set is gathered in document order, not click order.
        if (_selection != null && grabbed.Root != null && _selection.Contains(grabbed.Root)
            && _document != null)
        {
            IReadOnlyList<SceneObject> objects = _document.Objects;
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null && objects[i].Root != null && _selection.Contains(objects[i].Root))
                {
                    set.Add(objects[i]);
                }
            }
        }

        // Grabbed row not selected, or nothing matched: drag it alone.
        if (set.Count == 0)
        {
            set.Add(grabbed);
        }

        // Drop objects whose root is nested inside another dragged object's root.
        var roots = new HashSet<Transform>();
        for (int i = 0; i < set.Count; i++)
        {
            roots.Add(set[i].Root.transform);
        }
        // Walks the full parent chain, so grandchildren are dropped too. For example, dragging
        // group G with its child C and C's child D leaves only G.
        set.RemoveAll(o =>
        {
            for (Transform p = o.Root.transform.parent; p != null; p = p.parent)
            {
                if (roots.Contains(p))
                {
                    return true;
                }
            }
            return false;
        });

        return set;
    }

    public void BeginRowDrag(SceneObject grabbed)
    {
        if (grabbed == null || grabbed.Root == null)
        {
            return;
        }

        _dragSet = BuildDragSet(grabbed);
        // Reset per drag; only DropOnRow sets it.
        _dropConsumed = false;

        // Ghost feedback: fade the dragged rows slightly so the user keeps
        // sight of where things are.
        for (int i = 0; i < _rows.Count && i < _rowObjects.Count; i++)
        {
            if (_dragSet.Contains(_rowObjects[i]) && _rows[i] != null)
            {
                Image bg = _rows[i].GetComponent<Image>();
                if (bg != null)
                {
                    Color c = bg.color;
                    // RefreshHighlight in EndRowDrag restores full colors, undoing this fade.
                    c.a = 0.4f;
                    bg.color = c;
                }
            }
        }

        if (_editor != null)
        {
            _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.hierarchy.dragging_objects", "Dragging {0} object(s) — drop on a row to group, on empty space to ungroup.", _dragSet.Count));
        }
    }

    public void UpdateRowDrag(PointerEventData eventData)
    {
        if (_dragSet == null)
        {
            return;
        }

        // Hover highlight: show which row the drag will group under and
        // restore the previously hovered row's color.
        GameObject hovered = eventData.pointerCurrentRaycast.gameObject;
        // GetComponentInParent lets a hit on the icon, label or eye resolve to its row.
        HierarchyRowDrag hoverDrag = hovered != null ? hovered.GetComponentInParent<HierarchyRowDrag>() : null;
        // Only highlight valid grouping targets (not part of the drag set)
        GameObject newTarget = hoverDrag != null && hoverDrag.Object != null && !_dragSet.Contains(hoverDrag.Object) ? hoverDrag.gameObject : null;

        // The early return avoids repainting on every pointer move over the same row.
        if (newTarget == _hoverRow) return; // no change

        // Restore prior hover row to normal or selected color
        if (_hoverRow != null)
        {
            int oldIdx = _rows.IndexOf(_hoverRow);
            Image oldImg = _hoverRow.GetComponent<Image>();
            if (oldImg != null && oldIdx >= 0 && oldIdx < _rowObjects.Count)
            {
                // The previous row goes back to its selection color, not always to normal.
                bool wasSel = _selection != null && _selection.Contains(_rowObjects[oldIdx].Root);
                oldImg.color = wasSel ? _selectedColor : _normalColor;
            }
        }

        _hoverRow = newTarget; // set or clear

        // Highlight new target
        if (_hoverRow != null)
        {
            Image newImg = _hoverRow.GetComponent<Image>();
            if (newImg != null) newImg.color = _dropTargetColor;
        }
    }

    public void DropOnRow(SceneObject target)
    {
        if (_dragSet == null || target == null)
        {
            return;
        }

        // The input module sends the drop before the end-drag event, so EndRowDrag sees this flag
        // and skips the top-level move.
        _dropConsumed = true;
        // The hover color is not repainted here; RefreshHighlight at the end of the drag does
        // that.
        _hoverRow = null;

        // Drop on a row: group the dragged set under that row.
        if (_editor != null)
        {
            _editor.DragDropOnObject(_dragSet, target);
        }
    }

    public void EndRowDrag(PointerEventData eventData)
    {
        if (_dragSet == null)
        {
            return;
        }

        // If not consumed by a row drop and released inside the panel: move
        // the dragged set to top level. Guarded so a row drop isn't followed
        // by a second regroup of the same set.
        if (!_dropConsumed && _editor != null)
        {
            // The hit area is the parent of _content, so empty space around the rows still counts
            // as inside.
            RectTransform panel = _content != null ? _content.parent as RectTransform : null;
            // A null pressEventCamera (overlay canvas) is treated as plain screen space. A release
            // outside the panel leaves the set where it is.
            if (panel != null && RectTransformUtility.RectangleContainsScreenPoint(panel, eventData.position, eventData.pressEventCamera))
            {
                _editor.DragDropToTopLevel(_dragSet);
            }
        }

        // Cleared on every end path so the next BeginRowDrag starts fresh.
        _dragSet = null;
        _dropConsumed = false;
        _hoverRow = null; // clear any lingering hover highlight

        // Restore row visuals
        RefreshHighlight();
    }
}
