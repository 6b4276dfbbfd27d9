/// <summary>Undoable hide/show of one scene object.</summary>
public class HideCommand : IEditorCommand
{
    private readonly SceneObject _target;
    /// <summary>
    /// Redo applies this hidden state and Undo applies its opposite.
    /// </summary>
    private readonly bool _hiddenAfter;

    public HideCommand(SceneObject target, bool hiddenAfter)
    {
        _target = target;
        _hiddenAfter = hiddenAfter;
    }

    public void Undo() => _target.SetHidden(!_hiddenAfter);
    public void Redo() => _target.SetHidden(_hiddenAfter);
    /// <summary>
    /// Never merges, so each hide or show stays a separate undo step.
    /// </summary>
    public bool TryMerge(IEditorCommand newer) => false;
    public void Discard() { }
}
