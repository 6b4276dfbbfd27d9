using System;

/// <summary>
/// Generic small undo command for a parameter edit: snapshot the target before and after any
/// consolidated change and replay the snapshot on each side. Consecutive records against the
/// SAME target — and, when <see cref="Key"/> is set, the same property — merge into one step
/// (first Before + latest After), so a slider drag or a multi-fire control collapses to a single
/// undo.
/// </summary>
public class EditCommand<TState> : IEditorCommand
{
    protected readonly object Target;
    protected readonly string Key;
    protected readonly TState Before;
    protected TState After;
    private readonly Action<TState> _apply;

    public EditCommand(object target, string key, TState before, TState after, Action<TState> apply)
    {
        Target = target;
        Key = key;
        Before = before;
        After = after;
        _apply = apply;
    }

    public void Undo() { Apply(Before); }
    public void Redo() { Apply(After); }

    /// <summary>Per-state rehydration — base just forwards to the supplied action.</summary>
    protected virtual void Apply(TState state) { _apply?.Invoke(state); }

    public virtual bool TryMerge(IEditorCommand newer)
    {
        EditCommand<TState> next = newer as EditCommand<TState>;
        // Targets are compared by reference, so distinct but equal-valued targets never merge.
        if (next == null || next.Target != Target)
        {
            return false;
        }
        // Only this command's Key gates the merge. An empty Key here merges a newer edit whatever
        // its key.
        if (!string.IsNullOrEmpty(Key) && next.Key != Key)
        {
            return false;
        }
        // Before stays from the first command, and only After advances. Example: 0→0.2 then
        // 0.2→0.5 merges into 0→0.5.
        After = next.After;
        return true;
    }

    public virtual void Discard() { }
}

/// <summary>
/// Capture-before / apply-change / capture-after helper for state edits, recording an
/// <see cref="EditCommand{TState}"/> for the change.
/// </summary>
public static class EditScope
{
    /// <param name="undo">Undo stack — null = no undo record; the edit still applies.</param>
    /// <param name="target">
    /// Merge key (see <see cref="EditCommand{TState}"/>) — consecutive edits on the same target merge.
    /// </param>
    /// <param name="key">Property name when merging per field (null/empty = merge on target only).</param>
    /// <param name="capture">Read the relevant state.</param>
    /// <param name="apply">Rehydrate a captured state.</param>
    /// <param name="mutate">The edit itself.</param>
    /// <param name="equal">
    /// Optional no-change gate: when supplied and the before/after states compare equal, skip the
    /// undo record outright (don't even let it merge). Null = always record.
    /// </param>
    public static void Run<TState>(UndoRedoService undo, object target, string key, Func<TState> capture, Action<TState> apply, Action mutate, Func<TState, TState, bool> equal = null)
    {
        if (capture == null || apply == null || mutate == null)
        {
            // A missing delegate skips everything, including the mutation.
            return;
        }
        TState before = capture();
        mutate();
        TState after = capture();
        if (undo == null)
        {
            // Without an undo stack the edit has already been applied and is simply not recorded.
            return;
        }
        if (equal != null && equal(before, after))
        {
            // Skipping the record also keeps a no-op from merging into and extending the previous
            // step.
            return;
        }
        undo.Record(new EditCommand<TState>(target, key, before, after, apply));
    }
}
