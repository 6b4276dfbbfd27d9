using System.Collections.Generic;
using UnityEngine;

/// <summary>Undoable group (grouping) or ungroup (!grouping) of scene objects under a group folder.</summary>
public class GroupCommand : IEditorCommand
{
    private readonly SceneDocument _document;
    private readonly GroupObject _group;
    private readonly List<Transform> _moved;
    private readonly List<Transform> _oldParents;
    private readonly bool _grouping;
    private readonly Transform _outer;

    public GroupCommand(SceneDocument document, GroupObject group, List<Transform> moved, List<Transform> oldParents, bool grouping)
    {
        _document = document;
        _group = group;
        _moved = moved;
        _oldParents = oldParents;
        _grouping = grouping;
        _outer = group.Root != null ? group.Root.transform.parent : null;
    }

    public void Undo() => Apply(!_grouping);
    public void Redo() => Apply(_grouping);
    public bool TryMerge(IEditorCommand newer) => false;

    /// <summary>A group that ended outside the document is gone for good.</summary>
    public void Discard()
    {
        if (_group.Root != null && !_group.Root.activeSelf && !Contains()) Object.Destroy(_group.Root);
    }

    private bool Contains()
    {
        for (int i = 0; i < _document.Groups.Count; i++) if (_document.Groups[i] == _group) return true;
        return false;
    }

    // grouped: the group exists and holds the members; otherwise the members sit at their outer parents.
    private void Apply(bool grouped)
    {
        if (_group.Root == null) return;
        if (grouped) _group.Root.SetActive(true);
        for (int i = 0; i < _moved.Count; i++)
        {
            if (_moved[i] == null) continue;
            Transform p = grouped ? _group.Root.transform : _grouping ? _oldParents[i] : _outer;
            _moved[i].SetParent(p, true);
        }
        if (grouped) _document.AddObject(_group);
        else { _document.RemoveObject(_group); _group.Root.SetActive(false); }
    }
}
