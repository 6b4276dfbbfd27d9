/// <summary>
/// Undoable add or remove of a scene object through the
/// <see cref="SceneObjectController"/>.
/// </summary>
public class AddSceneObjectCommand : IEditorCommand
{
    private readonly SceneObjectController _controller;
    private readonly SceneObject _obj;
    private readonly bool _isAdd;
    /// <summary>
    /// True while the object is in the scene; Discard relies on it.
    /// </summary>
    private bool _attached;

    public AddSceneObjectCommand(SceneObjectController controller, SceneObject obj, bool isAdd)
    {
        _controller = controller;
        _obj = obj;
        _isAdd = isAdd;
        // Add: the object is already attached when the command is recorded.
        // Remove: the object is already detached.
        _attached = isAdd;
    }

    public void Undo()
    {
        if (_isAdd)
        {
            Detach();
        }
        else
        {
            Attach();
        }
    }

    public void Redo()
    {
        if (_isAdd)
        {
            Attach();
        }
        else
        {
            Detach();
        }
    }

    private void Detach()
    {
        _controller.SoftDetach(_obj);
        _attached = false;
    }

    private void Attach()
    {
        _controller.ReAttach(_obj);
        _attached = true;
    }

    /// <summary>
    /// Never merges: each add or remove stays its own undo step.
    /// </summary>
    public bool TryMerge(IEditorCommand newer)
    {
        return false;
    }

    public void Discard()
    {
        // Detached objects live only in this command's history; free their
        // GameObjects too.
        if (!_attached)
        {
            _controller.DiscardDetached(_obj);
        }
    }
}
