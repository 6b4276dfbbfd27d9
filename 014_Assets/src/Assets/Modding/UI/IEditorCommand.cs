// One undoable editor step recorded on UndoRedoService.
public interface IEditorCommand
{
    void Undo();
    void Redo();
    bool TryMerge(IEditorCommand newer);
    void Discard();
}
