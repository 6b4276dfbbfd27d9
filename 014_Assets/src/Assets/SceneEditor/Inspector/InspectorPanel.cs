/*
 * Refreshes are deferred: selection changes and RequestRefresh only set a dirty flag, and
 * LateUpdate rebuilds once, so several changes in one frame cost one rebind. On enable the panel
 * registers itself with EditorServices. If no RuntimeModelIo is assigned it fetches one there,
 * then takes that object's selection. It listens for selection changes only while enabled.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The inspector column: owns the section stack below it. On a selection change (or
/// <see cref="RequestRefresh"/>) it unbinds the bound sections, shows those that apply to the new context and binds them.</summary>
public class InspectorPanel : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    private readonly List<InspectorSection> _sections = new List<InspectorSection>();
    private readonly List<InspectorSection> _bound = new List<InspectorSection>();
    private SelectionService _selection;
    private bool _dirty = true;

    private void OnEnable()
    {
        EditorServices.Register(this);
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        _selection = _editor != null ? _editor.Selection : null;
        if (_selection != null) _selection.SelectionChanged += RequestRefresh;
        // Marks dirty on each enable so the sections rebind to whatever is selected now.
        _dirty = true;
    }

    private void OnDisable()
    {
        if (_selection != null) _selection.SelectionChanged -= RequestRefresh;
        _selection = null;
    }

    public void RequestRefresh() => _dirty = true;

    private void LateUpdate()
    {
        if (!_dirty) return;
        _dirty = false;
        var targets = new List<GameObject>();
        // Null entries are dropped so no destroyed object reaches a section; an empty list yields
        // the scene context.
        if (_selection != null) for (int i = 0; i < _selection.Selected.Count; i++) if (_selection.Selected[i] != null) targets.Add(_selection.Selected[i]);
        var ctx = new InspectorContext(targets);
        // Every section bound last time is unbound before any binding, including sections that
        // will be bound again.
        for (int i = 0; i < _bound.Count; i++) if (_bound[i] != null) _bound[i].Unbind();
        _bound.Clear();
        // Inactive sections are included because sections that did not apply last time were
        // deactivated and would otherwise never be found again.
        GetComponentsInChildren(true, _sections);
        for (int i = 0; i < _sections.Count; i++)
        {
            InspectorSection s = _sections[i];
            bool on = s.AppliesTo(ctx);
            if (s.gameObject.activeSelf != on) s.gameObject.SetActive(on);
            if (!on) continue;
            // The saved open state is restored before Bind so the section shows with its fold as
            // it was left.
            s.RestoreFold();
            s.Bind(ctx);
            _bound.Add(s);
        }
    }
}
