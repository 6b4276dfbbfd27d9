// Prefab-definition undo: whole-pattern (one drag = one step), thumbnail bytes as ref.
public class UpdatePrefabDefCommand : IEditorCommand
{
    private readonly RuntimeModelIo _editor;
    private readonly string _assetId;
    /// <summary>
    /// Whole prefab definitions are stored as JSON text and handed back to RestorePrefabDefinition
    /// with the matching thumbnail.
    /// </summary>
    private readonly string _beforeJson;
    private readonly string _afterJson;
    private readonly byte[] _beforeThumb;
    private readonly byte[] _afterThumb;

    public UpdatePrefabDefCommand(RuntimeModelIo editor, string assetId, string beforeJson, byte[] beforeThumb, string afterJson, byte[] afterThumb)
    {
        _editor = editor;
        _assetId = assetId;
        _beforeJson = beforeJson;
        _beforeThumb = beforeThumb;
        _afterJson = afterJson;
        _afterThumb = afterThumb;
    }

    public void Undo()
    {
        Apply(_beforeJson, _beforeThumb);
    }

    public void Redo()
    {
        Apply(_afterJson, _afterThumb);
    }

    public bool TryMerge(IEditorCommand newer)
    {
        // Never merges, so each recorded definition change stays its own undo step.
        return false;
    }

    public void Discard() { }

    private void Apply(string json, byte[] thumb)
    {
        // A null or empty JSON for one side makes undoing or redoing to that side do nothing.
        if (_editor == null || string.IsNullOrEmpty(json))
        {
            return;
        }
        _editor.RestorePrefabDefinition(_assetId, json, thumb);
    }
}
