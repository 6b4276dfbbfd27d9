using System.Collections.Generic;

/// <summary>
/// Undo/redo command for a per-entry material override on one slot. Stores each affected entry's
/// override for that slot before and after the edit, so a multi-selection edit reverts/restores
/// every model it touched as one undoable step.
/// </summary>
public class EditMaterialCommand : IEditorCommand
{
    private readonly List<ModelEntry> _entries;
    private readonly int _slot;
    private readonly string _slotKey;
    // Per-entry override states, parallel to _entries.
    private readonly List<MaterialOverride> _before;
    private List<MaterialOverride> _after;

    public EditMaterialCommand(List<ModelEntry> entries, int slot, string slotKey, List<MaterialOverride> before, List<MaterialOverride> after)
    {
        _entries = entries;
        _slot = slot;
        _slotKey = slotKey;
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

    /// <summary>
    /// Merge consecutive edits against the SAME slot and entries into one step (first Before +
    /// latest After), so a continuous drag over a material slider undoes as ONE step.
    /// </summary>
    public bool TryMerge(IEditorCommand newer)
    {
        // Slot index and the ordered entry list decide the merge. _slotKey is not compared.
        if (newer is EditMaterialCommand same && same._slot == _slot && SameEntries(same._entries))
        {
            _after = same._after;
            return true;
        }
        return false;
    }

    /// <summary>Nothing to release — the snapshots are plain state, not native resources.</summary>
    public void Discard() { }

    private bool SameEntries(List<ModelEntry> other)
    {
        // Order matters: the same entries in a different order don't merge.
        if (other == null || other.Count != _entries.Count)
        {
            return false;
        }
        for (int i = 0; i < _entries.Count; i++)
        {
            if (other[i] != _entries[i])
            {
                return false;
            }
        }
        return true;
    }

    // Rehydrate each entry's slot override — remove the current one, add a copy of the captured
    // state — then re-bake the entry.
    private void Apply(List<MaterialOverride> states)
    {
        for (int e = 0; e < _entries.Count; e++)
        {
            ModelEntry entry = _entries[e];
            if (entry == null)
            {
                continue;
            }
            // The current override is removed before adding, so the slot doesn't end up holding
            // both it and the restored state.
            MaterialOverride stale = entry.FindOverride(_slot);
            if (stale != null)
            {
                entry.Overrides.Remove(stale);
            }
            // A missing, null or empty state leaves the entry with no override for this slot.
            MaterialOverride state = e < states.Count ? states[e] : null;
            if (state != null && !state.IsEmpty)
            {
                // The entry gets its own copy, so later edits to it can't change the stored
                // snapshot and undo or redo can replay it repeatedly.
                MaterialOverride copy = state.Clone();
                // Slot fields come from the command, so the copy always lands on this slot.
                copy.SlotIndex = _slot;
                copy.SlotKey = _slotKey;
                entry.Overrides.Add(copy);
            }
            // Every entry is re-baked, even one whose override didn't change.
            OverrideApplier.ApplyAll(entry);
        }
    }
}
