/*
 * Holds the old and new names of one rename, so undo and redo each reapply a name through
 * SceneDocument.Rename. It never merges with newer commands and has nothing to release when
 * discarded.
 */
using UnityEngine;

/// <summary>Undoable rename of a SceneObject (the hierarchy double-click editor).</summary>
public class RenameCommand : IEditorCommand
{
    private readonly SceneDocument _document;
    private readonly SceneObject _target;
    private readonly string _oldName;
    private readonly string _newName;

    public RenameCommand(SceneDocument document, SceneObject target, string oldName, string newName)
    {
        _document = document;
        _target = target;
        _oldName = oldName;
        _newName = newName;
    }

    public void Undo() => _document.Rename(_target, _oldName);
    public void Redo() => _document.Rename(_target, _newName);
    public bool TryMerge(IEditorCommand newer) => false;
    public void Discard() { }
}
