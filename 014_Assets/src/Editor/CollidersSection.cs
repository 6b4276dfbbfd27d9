using System.Globalization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector body for the Colliders section: add/remove colliders, cycle Box/Sphere/Capsule/Mesh,
/// trigger, and Box/Sphere/Capsule dims + an Offset (Center). Active only with a model/prefab selected
/// that carries a collider set.
/// </summary>
public class CollidersSection : InspectorSection
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private Button _addButton;
    [SerializeField] private Button _typeButton;       // cycles kind; label shows current
    [SerializeField] private TMP_Dropdown _typeDropdown; // direct pick
    [SerializeField] private TMP_Text _typeLabel;
    [SerializeField] private TMP_Text _countLabel;     // "Collider i/n"
    [SerializeField] private Button _prevButton;       // hidden with <2 colliders
    [SerializeField] private Button _nextButton;
    [SerializeField] private Button _removeButton;
    [SerializeField] private Toggle _triggerToggle;
    [SerializeField] private TMP_InputField _centerX, _centerY, _centerZ; // Offset (Center)
    [SerializeField] private TMP_InputField _dimA, _dimB, _dimC;  // Box X/Y/Z, Sphere radius, Capsule radius/height
    [SerializeField] private TMP_Text _dimALabel, _dimBLabel, _dimCLabel;
    [SerializeField] private ColliderHandleGizmo _handleGizmo; // handles on the selected collider
    [SerializeField] private Button _editButton;   // gate for the handles; closed on each bind
    [SerializeField] private TMP_Text _editLabel;  // "Edit collider" / "Done"
    private bool _editingHandles; // handles only for the selected collider while true

    private static readonly string[] KindNames = { "Box", "Sphere", "Capsule", "Mesh" };
    private static readonly string[] KindKeys =
    {
        "model_editor.collider.kind.box",
        "model_editor.collider.kind.sphere",
        "model_editor.collider.kind.capsule",
        "model_editor.collider.kind.mesh"
    };

    private static string KindName(int i)
    {
        // Out-of-range kinds fall back to the nearest one, so 5 names Mesh and -1 names Box.
        i = Mathf.Clamp(i, 0, KindNames.Length - 1);
        return ModelViewLocalization.Get(KindKeys[i], KindNames[i]);
    }

    protected override void Awake()
    {
        base.Awake();
        // Falls back to the shared service when the reference isn't assigned in the scene.
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_addButton != null) _addButton.onClick.AddListener(OnAdd);
        if (_typeButton != null) _typeButton.onClick.AddListener(OnTypeCycle);
        if (_typeDropdown != null)
        {
            _typeDropdown.ClearOptions();
            // The option order must match KindNames and the ColliderKind values, because _kind is
            // both the dropdown index and the value cast to ColliderKind in OnAdd.
            _typeDropdown.AddOptions(new List<string> { KindName(0), KindName(1), KindName(2), KindName(3) });
            // Sets the value without notify so filling the dropdown doesn't run the listener
            // below.
            _typeDropdown.SetValueWithoutNotify(_kind);
            // Clamps to the four kinds so any stray index still maps to a valid ColliderKind.
            _typeDropdown.onValueChanged.AddListener(v => { _kind = Mathf.Clamp(v, 0, 3); SetTypeLabel(); });
        }
        if (_prevButton != null) _prevButton.onClick.AddListener(() => Step(-1));
        if (_nextButton != null) _nextButton.onClick.AddListener(() => Step(1));
        if (_removeButton != null) _removeButton.onClick.AddListener(OnRemove);
        if (_editButton != null) _editButton.onClick.AddListener(OnToggleEdit);
        if (_triggerToggle != null) _triggerToggle.onValueChanged.AddListener(OnTrigger);
        HookField(_centerX); HookField(_centerY); HookField(_centerZ);
        HookField(_dimA); HookField(_dimB); HookField(_dimC);
        if (_handleGizmo != null) _handleGizmo.SetSection(this);
        SetTypeLabel();
    }
    private void HookField(TMP_InputField f) { if (f != null) f.onEndEdit.AddListener(_ => OnFieldEdited()); }

    public override bool AppliesTo(InspectorContext ctx)
    {
        if (!ctx.IsSelection || ctx.Primary == null || _editor == null) return false;
        SceneObject obj = _editor.Document.FindObject(ctx.Primary);
        if (!(obj is ModelEntry) && !(obj is PrefabEntry)) return false;
        // A set exists even with zero colliders; the user still needs access to add the first one.
        return ctx.Primary.GetComponent<EditorColliderSet>() != null;
    }

    private GameObject _current;
    private int _kind;   // kind used for new colliders
    private int _sel;    // index into the set's colliders
    private bool _uiLock;

    // Per-edit undo: a baseline is captured whenever the fields refresh; each committed change records
    // one command from the previous state.
    private ColliderSnapshot _baseline;
    private bool _hasBaseline;

    public override void Bind(InspectorContext ctx)
    {
        // Deselect any previous model/prefab's colliders so its gizmos don't linger.
        EditorColliderSet prev = _current != null ? _current.GetComponent<EditorColliderSet>() : null;
        // Only a different target is hidden. The same object is shown again a few lines down
        // anyway.
        if (prev != null && _current != ctx.Primary) prev.SetEditVisible(false);
        _current = ctx.Primary;
        // Selection always restarts at the first collider on each bind.
        _sel = 0;
        _editingHandles = false; // handles only for the selected collider; default-closed each bind
        EditorColliderSet set = _current != null ? _current.GetComponent<EditorColliderSet>() : null;
        if (set != null) set.SetEditVisible(true);
        RefreshUi();
        UpdateTarget();
    }
    public override void Unbind()
    {
        EditorColliderSet set = _current != null ? _current.GetComponent<EditorColliderSet>() : null;
        if (set != null) set.SetEditVisible(false);
        if (_handleGizmo != null) _handleGizmo.Clear();
        _editingHandles = false;
        _current = null;
    }

    /// <summary>Undo/redo changed the collider underneath: pull the new values in.</summary>
    public void RefreshExternal() => RefreshFields();

    /// <summary>Handles follow the selected collider only while handle-editing; the Edit button shows only
    /// while a collider is selected, with its label reflecting whether handles are open.</summary>
    private void UpdateTarget()
    {
        // A null target removes the handles.
        if (_handleGizmo != null) _handleGizmo.SetTarget(_editingHandles ? Selected() : null);
        RefreshEditButton();
    }
    private void OnToggleEdit()
    {
        _editingHandles = !_editingHandles;
        UpdateTarget(); // shows the handle, or clears it when they close
    }
    private void RefreshEditButton()
    {
        if (_editButton != null) _editButton.gameObject.SetActive(Selected() != null);
        if (_editLabel != null) _editLabel.text = _editingHandles
            ? ModelViewLocalization.Get("model_editor.collider.done_editing", "Done")
            : ModelViewLocalization.Get("model_editor.collider.edit", "Edit collider");
    }

    private EditorColliderSet CurrentSet => _current != null ? _current.GetComponent<EditorColliderSet>() : null;

    private void OnTypeCycle()
    {
        // Wraps back to Box after Mesh, e.g. 3 becomes 0.
        _kind = (_kind + 1) % 4;
        SetTypeLabel();
    }
    private void SetTypeLabel()
    {
        if (_typeLabel != null) _typeLabel.text = KindName(_kind);
        if (_typeDropdown != null) _typeDropdown.SetValueWithoutNotify(_kind);
    }
    private void OnAdd()
    {
        if (_current == null) return;
        EditorColliderSet set = CurrentSet;
        // Creates the set if it is missing, so Add always has a component to work on.
        if (set == null) set = _current.AddComponent<EditorColliderSet>();
        EditorColliderMarker m = set.Add((ColliderKind)_kind);
        set.SetEditVisible(true);
        _editingHandles = true; // choosing to add one opens its adjustment gizmo
        // Undo is recorded only when Add returned a marker.
        if (m != null && _editor != null)
            _editor.Undo.Record(new ColliderAddCommand(m.gameObject, isAdd: true));
        // Selects the last collider in the list. With an empty list this gives -1, which RefreshUi
        // clamps to 0.
        _sel = set.Items().Count - 1;
        RefreshUi();
        UpdateTarget();
        if (_editor != null) _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.collider.status.added", "Added {0} collider.", KindName(_kind)));
    }
    private void OnRemove()
    {
        EditorColliderSet set = CurrentSet;
        if (set == null) return;
        List<EditorColliderMarker> items = set.Items();
        if (_sel < 0 || _sel >= items.Count) return;
        GameObject go = items[_sel].gameObject;
        go.SetActive(false); // soft-remove; recorded for undo/redo
        if (_editor != null)
            _editor.Undo.Record(new ColliderAddCommand(go, isAdd: false));
        // Selection moves back one and stops at 0. RefreshUi clamps it again if it is past the
        // end.
        _sel = Mathf.Max(0, _sel - 1);
        RefreshUi();
        UpdateTarget();
        if (_editor != null) _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.collider.status.removed", "Removed collider."));
    }
    private void Step(int d)
    {
        EditorColliderSet set = CurrentSet;
        if (set == null) return;
        int n = set.Items().Count;
        if (n == 0) return;
        // Adding n keeps the sum non-negative for d = -1, so with n = 3, index 0 steps back to 2
        // and index 2 steps forward to 0.
        _sel = (_sel + d + n) % n;
        _editingHandles = true; // choosing one to inspect opens its adjustment gizmo
        RefreshUi();
        UpdateTarget();
    }
    private void OnTrigger(bool on)
    {
        // Ignores changes while RefreshFields is filling the controls, so showing a collider never
        // records an undo step.
        if (_uiLock) return;
        EditorColliderMarker m = Selected();
        if (m != null) { m.IsTrigger = on; RecordEdit(m); }
    }
    private void OnFieldEdited()
    {
        if (_uiLock) return;
        EditorColliderMarker m = Selected();
        if (m == null || m.Col == null) return;
        // A blank or unparsable center field counts as 0.
        Vector3 center = new Vector3(Parse(_centerX, 0f), Parse(_centerY, 0f), Parse(_centerZ, 0f));
        if (m.Col is BoxCollider box)
        {
            box.center = center;
            // Sizes are floored at 0.001 and fall back to 1 when unparsable, so "-2" becomes 0.001
            // and "abc" becomes 1.
            box.size = new Vector3(Mathf.Max(0.001f, Parse(_dimA, 1f)), Mathf.Max(0.001f, Parse(_dimB, 1f)), Mathf.Max(0.001f, Parse(_dimC, 1f)));
        }
        else if (m.Col is SphereCollider sph)
        {
            // Mesh colliders match none of these branches. Their center and dims are left alone,
            // but the wire rebuild and the undo record still run.
            sph.center = center; sph.radius = Mathf.Max(0.001f, Parse(_dimA, 0.5f));
        }
        else if (m.Col is CapsuleCollider cap)
        {
            cap.center = center;
            cap.radius = Mathf.Max(0.001f, Parse(_dimA, 0.5f));
            cap.height = Mathf.Max(0.001f, Parse(_dimB, 2f));
        }
        if (m.Wire != null) m.Wire.Rebuild();
        // Sets the target again so the handles follow the new center and dimensions.
        if (_handleGizmo != null) _handleGizmo.SetTarget(m); // re-anchor after dim/center edits
        RecordEdit(m);
    }

    /// <summary>Capture the marker's committed state and record it as one collider-edit step against
    /// the previous baseline.</summary>
    private void RecordEdit(EditorColliderMarker m)
    {
        if (_editor == null || m == null) return;
        ColliderSnapshot cur = ColliderSnapshot.Capture(m);
        // With no baseline, the first edit only seeds the baseline and records no command.
        if (_hasBaseline)
            _editor.Undo.Record(new ColliderEditCommand(m, _baseline, cur));
        // The next edit is recorded against this state.
        _baseline = cur;
        _hasBaseline = true;
    }

    private EditorColliderMarker Selected()
    {
        EditorColliderSet set = CurrentSet;
        if (set == null) return null;
        List<EditorColliderMarker> items = set.Items();
        if (_sel < 0 || _sel >= items.Count) return null;
        return items[_sel];
    }

    private void RefreshUi()
    {
        EditorColliderSet set = CurrentSet;
        int n = set != null ? set.Items().Count : 0;
        // Keeps the selection on the last collider. With no colliders it becomes 0.
        if (_sel >= n) _sel = Mathf.Max(0, n - 1);
        bool any = n > 0;
        if (_countLabel != null) _countLabel.text = any
            ? ModelViewLocalization.Format("model_editor.collider.count", "Collider {0}/{1}", _sel + 1, n)
            : ModelViewLocalization.Get("model_editor.collider.none", "No colliders");
        if (_prevButton != null) _prevButton.gameObject.SetActive(n > 1);
        if (_nextButton != null) _nextButton.gameObject.SetActive(n > 1);
        if (_removeButton != null) _removeButton.gameObject.SetActive(any);
        RefreshEditButton();
        if (_triggerToggle != null) _triggerToggle.gameObject.SetActive(any);
        // Collapse the per-field rows (not just their controls) so they take no space when empty.
        SetRowActive(_triggerToggle, any); SetRowActive(_centerX, any); SetRowActive(_dimA, any);
        SetRowActive(_removeButton, any); SetRowActive(_editButton, any);
        RefreshFields();
    }

    /// <summary>Show/hide the layout row (the parent – typically the labeled inspector row) that owns this
    /// control, so a hidden control doesn't leave an empty gap in the column.</summary>
    private static void SetRowActive(Component control, bool on)
    {
        if (control == null) return;
        Transform row = control.transform.parent;
        // Calls SetActive only when the state actually changes.
        if (row != null && row.gameObject.activeSelf != on) row.gameObject.SetActive(on);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (_handleGizmo != null) _handleGizmo.Clear(); // drop the handles
    }

    private void RefreshFields()
    {
        EditorColliderMarker m = Selected();
        bool have = m != null && m.Col != null;
        SetActive(_centerX, have); SetActive(_centerY, have); SetActive(_centerZ, have);
        // With nothing selected, the baseline is dropped, so the next edit only seeds a new one.
        if (!have) { SetActive(_dimA, false); SetActive(_dimB, false); SetActive(_dimC, false); _hasBaseline = false; return; }
        _baseline = ColliderSnapshot.Capture(m); // each new target starts its own undo chain
        _hasBaseline = true;
        // The lock stays set until every control is written, so the field and toggle handlers
        // return early.
        _uiLock = true;
        if (_triggerToggle != null) _triggerToggle.SetIsOnWithoutNotify(m.IsTrigger);
        // Kinds without a center, such as Mesh, show a zero offset.
        Vector3 c = (m.Col is BoxCollider b) ? b.center : (m.Col is SphereCollider sc) ? sc.center : (m.Col is CapsuleCollider cc) ? cc.center : Vector3.zero;
        Set(_centerX, c.x); Set(_centerY, c.y); Set(_centerZ, c.z);
        if (m.Col is BoxCollider bx)
        { Label(_dimALabel, ModelViewLocalization.Get("model_editor.collider.dim.size_xyz", "Size XYZ"), true); Label(_dimBLabel, "", false); Label(_dimCLabel, "", false); Set(_dimA, bx.size.x, true); Set(_dimB, bx.size.y, true); Set(_dimC, bx.size.z, true); }
        else if (m.Col is SphereCollider s)
        { Label(_dimALabel, ModelViewLocalization.Get("model_editor.collider.dim.radius", "Radius"), true); Label(_dimBLabel, "", false); Label(_dimCLabel, "", false); Set(_dimA, s.radius, true); SetActive(_dimB, false); SetActive(_dimC, false); }
        else if (m.Col is CapsuleCollider cap)
        { Label(_dimALabel, ModelViewLocalization.Get("model_editor.collider.dim.radius_height", "Radius, Height"), true); Label(_dimBLabel, "", false); Label(_dimCLabel, "", false); Set(_dimA, cap.radius, true); Set(_dimB, cap.height, true); SetActive(_dimC, false); }
        else { Label(_dimALabel, ModelViewLocalization.Get("model_editor.collider.dim.uses_mesh", "(uses mesh)"), true); Label(_dimBLabel, "", false); Label(_dimCLabel, "", false); SetActive(_dimA, false); SetActive(_dimB, false); SetActive(_dimC, false); }
        _uiLock = false;
    }
    private static void SetActive(TMP_InputField f, bool on) { if (f != null && f.gameObject.activeSelf != on) f.gameObject.SetActive(on); }
    private void Set(TMP_InputField f, float v, bool activate = false)
    {
        if (f == null) return;
        if (activate) SetActive(f, true); // un-hide if the current kind uses this dim
        // Shows at most three decimals with a dot in every locale, e.g. 1.23456 shows as "1.235"
        // and 2 shows as "2".
        f.SetTextWithoutNotify(v.ToString("0.###", CultureInfo.InvariantCulture));
    }
    private static void Label(TMP_Text t, string s, bool on) { if (t == null) return; t.gameObject.SetActive(on); if (on) t.text = s; }

    private static float Parse(TMP_InputField f, float fallback)
    {
        if (f == null) return fallback;
        // A comma is read as a decimal point, so "1,5" parses as 1.5 and "1,000" parses as 1.
        string s = (f.text ?? "").Replace(',', '.').Trim();
        // Invariant culture keeps parsing the same on every device locale. Text that fails to
        // parse returns the caller's fallback.
        return float.TryParse(s, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : fallback;
    }
}
