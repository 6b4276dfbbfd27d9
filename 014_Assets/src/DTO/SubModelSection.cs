/*
 * Shows this section only when the selection is a model or group in the document that carries a
 * SubModel marker. Bind remembers that GameObject, and RefreshUi copies its Index and Label into
 * the fields without raising their events. Finishing an edit in either field wraps the change in
 * InteractionEditCommand.Do, bumps SceneContentSignal and refreshes, so the fields always end up
 * showing the stored value. The three hint objects are switched from the document's group
 * hierarchy and the markers under the current object.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Inspector controls for a model or group: sub-model toggle, numeric index step,
/// and editable step label. Index is persisted scene state (participates in undo via the per-edit record).
/// </summary>
public class SubModelSection : InspectorSection
{
    [SerializeField] RuntimeModelIo _editor;
    [SerializeField] TMP_InputField _indexInput;
    [SerializeField] TMP_InputField _labelInput;
    [SerializeField] GameObject _nestedHint;
    [SerializeField] GameObject _ungroupHint;
    [SerializeField] GameObject _innerHint;
    GameObject _current;

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_indexInput != null) _indexInput.onEndEdit.AddListener(OnIndex);
        if (_labelInput != null) _labelInput.onEndEdit.AddListener(OnLabel);
    }

    public override bool AppliesTo(InspectorContext ctx)
    {
        // The service lookup is repeated here in case the serialized reference and Awake both left
        // it empty.
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (!ctx.IsSelection || ctx.Primary == null || _editor == null) return false;
        var refM = _editor.Document.FindObject(ctx.Primary);
        return (refM is ModelEntry || refM is GroupObject) && ctx.Primary.GetComponent<SubModel>() != null;
    }

    public override void Bind(InspectorContext ctx)
    {
        _current = ctx.Primary;
        RefreshUi();
    }

    public override void Unbind() { _current = null; }

    SubModel Comp()
    {
        if (_current == null) return null;
        return _current.GetComponent<SubModel>();
    }

    void RefreshUi()
    {
        var sm = Comp();
        if (sm == null) return;
        // Values below 1 display as 1, matching SubModelResolver's clamp; a stored 0 shows "1".
        if (_indexInput != null) _indexInput.SetTextWithoutNotify(Mathf.Max(1, sm.Index).ToString());
        if (_labelInput != null) _labelInput.SetTextWithoutNotify(sm.Label ?? "");
        if (_nestedHint != null) _nestedHint.SetActive(InsideMarkedGroup());

        bool isGroup = _editor != null && _editor.Document.FindObject(_current) is GroupObject;
        if (_ungroupHint != null) _ungroupHint.SetActive(isGroup);
        // GetComponentsInChildren includes the group's own marker, so more than one means at least
        // one marked object sits inside it, inactive ones included.
        if (_innerHint != null) _innerHint.SetActive(isGroup && _current.GetComponentsInChildren<SubModel>(true).Length > 1);
    }

    bool InsideMarkedGroup()
    {
        if (_current == null || _editor == null) return false;
        var obj = _editor.Document.FindObject(_current);
        var g = obj != null ? _editor.Document.ParentGroupOf(obj) : null;
        // Walks up the document's parent groups and stops at the first one whose Root carries a
        // SubModel marker.
        while (g != null)
        {
            if (g.Root != null && g.Root.GetComponent<SubModel>() != null) return true;
            g = _editor.Document.ParentGroupOf(g);
        }
        return false;
    }

    void OnIndex(string text)
    {
        var sm = Comp();
        if (sm == null) return;
        // Text that cannot be parsed keeps the current index, and parsed values are clamped to at
        // least 1. For example, "-3" becomes 1, and "abc" leaves an index of 4 at 4.
        int next = int.TryParse(text, out var n) ? Mathf.Max(1, n) : Mathf.Max(1, sm.Index);
        // An unchanged value records no command, so the undo history gets no empty steps.
        if (next != sm.Index)
        {
            InteractionEditCommand.Do(_editor, sm, () => sm.Index = next);
            SceneContentSignal.Bump();
        }
        // Runs even when nothing changed, so rejected text such as "abc" is replaced by the stored
        // value.
        RefreshUi();
    }

    void OnLabel(string text)
    {
        var sm = Comp();
        if (sm == null) return;
        // The label is trimmed and null counts as empty; "  Door  " is stored as "Door".
        string next = (text ?? "").Trim();
        if (next != (sm.Label ?? "")) { InteractionEditCommand.Do(_editor, sm, () => sm.Label = next); SceneContentSignal.Bump(); }
        RefreshUi();
    }
}
