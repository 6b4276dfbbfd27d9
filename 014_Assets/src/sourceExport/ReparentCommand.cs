/*
 * Moves a list of transforms between parents for undo and redo, pairing each member with the old
 * parent at the same index. After each pass it notifies the document that the hierarchy changed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Undoable reparenting (drag a row onto a folder). Pure use of the host-provided transforms lets the
/// selection survive undo/redo (nothing is destroyed/rebuilt).</summary>
public class ReparentCommand : IEditorCommand
{
    private readonly SceneDocument _document;
    private readonly List<Transform> _members;
    private readonly List<Transform> _oldParents;
    private readonly Transform _newParent;

    public ReparentCommand(SceneDocument document, List<Transform> members, List<Transform> oldParents, Transform newParent)
    {
        _document = document;
        _members = members;
        _oldParents = oldParents;
        _newParent = newParent;
    }

    public void Undo()
    {
        // Destroyed members are skipped, and a member with no matching old-parent entry goes to
        // the scene root; passing true to SetParent keeps world positions.
        for (int i = 0; i < _members.Count; i++)
            if (_members[i] != null) _members[i].SetParent(i < _oldParents.Count ? _oldParents[i] : null, true);
        _document.NotifyHierarchyChanged();
    }

    public void Redo()
    {
        for (int i = 0; i < _members.Count; i++)
            if (_members[i] != null) _members[i].SetParent(_newParent, true);
        _document.NotifyHierarchyChanged();
    }

    public bool TryMerge(IEditorCommand newer) => false;
    public void Discard() { }
}
