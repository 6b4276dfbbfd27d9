/*
 * Records adding or removing one authoring component on a GameObject so it can be undone and
 * redone. Strip detaches the component. Restore reuses or re-adds it, then overwrites it with the
 * JSON captured at construction. Undo and Redo choose between the two by the add flag, and both
 * refresh the inspector panel. These commands never merge and have nothing to release on discard.
 */
using UnityEngine;

/// <summary>
/// Undoable add or removal of one authoring component. The component's serialized state is
/// captured at construction so that it can be restored with its values.
/// </summary>
public class ComponentAddRemoveCommand : IEditorCommand
{
    private readonly GameObject _go;
    private readonly string _kindId;
    private readonly bool _isAdd;
    private readonly string _json;

    public ComponentAddRemoveCommand(GameObject go, string kindId, bool isAdd)
    {
        _go = go;
        _kindId = kindId;
        _isAdd = isAdd;
        AuthoringComponents.Kind kind = AuthoringComponents.ById(kindId);
        Component component = go != null && kind != null ? go.GetComponent(kind.Type) : null;
        // The snapshot is taken when the command is built, so a removal must be constructed before
        // the component is detached. If the component is missing, _json stays null and Restore
        // leaves a freshly added component with default values.
        _json = component != null ? JsonUtility.ToJson(component) : null;
    }

    public void Undo()
    {
        if (_isAdd) Strip();
        else Restore();
    }

    public void Redo()
    {
        if (_isAdd) Restore();
        else Strip();
    }

    public bool TryMerge(IEditorCommand newer)
    {
        return false;
    }

    public void Discard()
    {
    }

    private void Strip()
    {
        AuthoringComponents.Kind kind = AuthoringComponents.ById(_kindId);
        if (_go == null || kind == null) return;
        AuthoringComponents.Detach(_go.GetComponent(kind.Type));
        RefreshPanel();
    }

    private void Restore()
    {
        AuthoringComponents.Kind kind = AuthoringComponents.ById(_kindId);
        if (_go == null || kind == null) return;
        Component component = _go.GetComponent(kind.Type);
        if (component == null) component = _go.AddComponent(kind.Type);
        if (!string.IsNullOrEmpty(_json)) JsonUtility.FromJsonOverwrite(_json, component);
        // A restored UseLabel has its label ensured and is left hidden.
        if (component is UseLabel label)
        {
            label.EnsureLabel();
            label.SetVisible(false);
        }
        RefreshPanel();
    }

    private static void RefreshPanel()
    {
        InspectorPanel inspector = EditorServices.Get<InspectorPanel>();
        if (inspector != null) inspector.RequestRefresh();
    }
}
