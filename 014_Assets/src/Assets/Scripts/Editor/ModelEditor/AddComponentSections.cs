/*
 * Holds two separate pieces: an inspector section that opens the add-component popup, and an undo
 * command for adding or removing a model. The section looks up the editor service lazily. It shows
 * only when the selection's primary object maps to a model, prefab or group entry in the document,
 * and it remembers that object on Bind for the button click. The command keeps an attached flag,
 * initialized from isAdd. Undo and Redo flip that flag through Attach and Detach, each of which
 * does nothing if the flag already matches.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector section with an "add component" button. Shows for model, prefab
/// and group selections and opens the AddComponentPopover at the button's
/// top-left corner.
/// </summary>
public class AddComponentSection : InspectorSection
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private Button _addButton;

    private GameObject _current;

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }

        if (_addButton != null)
        {
            _addButton.onClick.AddListener(OpenMenu);
        }
    }

    public override bool AppliesTo(InspectorContext ctx)
    {
        if (_editor == null)
        {
            // Retries the service lookup when Awake found none.
            _editor = EditorServices.Get<RuntimeModelIo>();
        }

        if (!ctx.IsSelection || ctx.Primary == null || _editor == null)
        {
            return false;
        }

        SceneObject target = _editor.Document.FindObject(ctx.Primary);
        return target is ModelEntry || target is PrefabEntry || target is GroupObject;
    }

    public override void Bind(InspectorContext ctx)
    {
        _current = ctx.Primary;
    }

    public override void Unbind()
    {
        _current = null;
    }

    private void OpenMenu()
    {
        if (_current == null || _addButton == null)
        {
            return;
        }

        RectTransform rt = (RectTransform)_addButton.transform;
        Vector3[] corners = new Vector3[4];
        // World corners come in the order bottom-left, top-left, top-right, bottom-right, so
        // corners[1] is the button's top-left.
        rt.GetWorldCorners(corners);
        Canvas canvas = _addButton.GetComponentInParent<Canvas>();
        // Overlay canvases need a null camera for WorldToScreenPoint; other modes use the canvas
        // world camera.
        Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? canvas.worldCamera
            : null;
        AddComponentPopover.Show(
            _current,
            RectTransformUtility.WorldToScreenPoint(cam, corners[1]));
    }
}

/// <summary>
/// Undoable addition or removal of a model: attaching goes through ReAttach,
/// detaching through SoftDetach, and Discard disposes the model if it is
/// still detached when the command is dropped.
/// </summary>
public class AddRemoveCommand : IEditorCommand
{
    private readonly RuntimeModelIo _editor;
    private readonly GameObject _model;
    private readonly ModelEntry _entry;
    private readonly bool _hasBounds;
    private readonly Bounds _bounds;
    private readonly bool _isAdd;
    /// <summary>
    /// Starts equal to isAdd, so an add is taken as already attached and a remove as already
    /// detached.
    /// </summary>
    private bool _attached;

    public AddRemoveCommand(
        RuntimeModelIo editor,
        GameObject model,
        ModelEntry entry,
        bool hasBounds,
        Bounds bounds,
        bool isAdd)
    {
        _editor = editor;
        _model = model;
        _entry = entry;
        _hasBounds = hasBounds;
        _bounds = bounds;
        _isAdd = isAdd;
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

    public bool TryMerge(IEditorCommand newer)
    {
        // Always false, so each add or remove stays its own undo step.
        return false;
    }

    public void Discard()
    {
        // Disposes the model only when the dropped command leaves it detached, such as an undone
        // add or a performed remove.
        if (!_attached && _model != null && _editor != null)
        {
            _editor.DiscardDetachedModel(_model, _entry);
        }
    }

    private void Attach()
    {
        if (!_attached && _model != null && _editor != null)
        {
            _editor.ReAttach(_model, _entry, _hasBounds, _bounds);
            _attached = true;
        }
    }

    private void Detach()
    {
        if (_attached && _model != null && _editor != null)
        {
            _editor.SoftDetach(_model, _entry);
            _attached = false;
        }
    }
}
