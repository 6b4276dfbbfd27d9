// Rename undo for a Library asset. Stores the id (the library key), not an index.
public class RenameLibraryAssetCommand : IEditorCommand
{
    private readonly SceneDocument _doc;
    private readonly string _id;
    private readonly string _before;
    /// <summary>
    /// Not readonly because TryMerge replaces it with the newer command's target name.
    /// </summary>
    private string _after;

    public RenameLibraryAssetCommand(SceneDocument doc, string id, string before, string after)
    {
        _doc = doc;
        _id = id;
        _before = before;
        _after = after;
    }

    public void Undo()
    {
        Apply(_before);
    }

    public void Redo()
    {
        Apply(_after);
    }

    public bool TryMerge(IEditorCommand newer)
    {
        // Merges consecutive renames of the same asset id: this command keeps its own before name
        // and takes the newer after name, so one undo returns to the name before the whole run.
        RenameLibraryAssetCommand r = newer as RenameLibraryAssetCommand;
        if (r == null || r._id != _id)
        {
            return false;
        }
        _after = r._after;
        return true;
    }

    public void Discard() { }

    private void Apply(string name)
    {
        // Does nothing without a document or a library.
        if (_doc == null || _doc.Library == null)
        {
            return;
        }
        _doc.Library.Rename(_id, name);
    }
}
