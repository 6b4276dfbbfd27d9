using System;
using System.Collections.Generic;
using UnityEngine;

// Undo/redo for the interaction components (ClickAction / StateCycler /
// InteractionSequence), which live on the object's GameObject rather than as image /
// mask layers. A snapshot is the component's own JsonUtility image plus its `enabled`
// flag, so one command restores "what it does" AND "whether it runs" together: Remove =
// enabled false + prior field image, Add = back to factory defaults + disabled, and any
// field edit (mode / action / targets / diagnostics on→off) records a before/after pair.
public class InteractionEditCommand : IEditorCommand
{
    private readonly Behaviour _comp;
    private readonly Snapshot _before;
    private readonly Snapshot _after;

    /// <summary>
    /// Holds the live component. Unity's == treats a destroyed component as null, so undo and redo
    /// on it do nothing.
    /// </summary>
    public InteractionEditCommand(Behaviour comp, Snapshot before, Snapshot after)
    {
        _comp = comp;
        _before = before;
        _after = after;
    }

    /// <summary>
    /// The JSON image holds only the serialized fields. `enabled` is not one of them, so it is
    /// captured separately.
    /// </summary>
    public static Snapshot Snap(Behaviour comp)
    {
        return new Snapshot { Json = JsonUtility.ToJson(comp), On = comp.enabled };
    }

    public static void Apply(Behaviour comp, Snapshot s)
    {
        if (comp == null)
        {
            return;
        }
        // Fields are overwritten first and `enabled` is set last, so the snapshot's flag always
        // wins.
        JsonUtility.FromJsonOverwrite(s.Json, comp);
        comp.enabled = s.On;
    }

    // Record one edit around its mutation. Callers MUST apply via this single code path
    // (checkbox, clear, state picks, row add/remove) so undo and the editor agree.
    public static void Do(RuntimeModelIo editor, Behaviour comp, Action edit)
    {
        // With no component there is nothing to snapshot, so the edit runs unrecorded.
        if (comp == null)
        {
            edit?.Invoke();
            return;
        }
        // The before image must be taken before the edit runs, or undo would restore the edited
        // state.
        Snapshot before = Snap(comp);
        edit?.Invoke();
        // Without an undo stack the edit still stays applied; it just cannot be undone.
        if (editor != null && editor.Undo != null)
        {
            editor.Undo.Record(new InteractionEditCommand(comp, before, Snap(comp)));
        }
    }

    public void Undo() { Apply(_comp, _before); }
    public void Redo() { Apply(_comp, _after); }
    /// <summary>
    /// Never merges, so each recorded edit is its own undo step.
    /// </summary>
    public bool TryMerge(IEditorCommand newer) { return false; }
    public void Discard() { }

    public struct Snapshot
    {
        public string Json;
        public bool On;
    }
}

// Enforces that at most ONE click interaction is active on an object while keeping
// EVERY interaction's config on the component (only `enabled` differs per kind — the
// mode / field / config are untouched and survive a toggle off). Enabling another kind
// prompts, and on confirm disables the others AND enables the new one as ONE undoable
// step (CompositeCommand): undo ⇒ all come back exactly as they were; redo ⇒ they all
// reapply. Zero interactions on this object is the overlay's "no modes" case, so it
// needs no bookkeeping — the constraint is purely "never two enabled".
public static class InteractionExclusivity
{
    /// <summary>
    /// Exclusivity spans only these three types. Any other component on the object is ignored.
    /// </summary>
    private static readonly Type[] ClickKinds = new[] { typeof(ClickAction), typeof(StateCycler), typeof(InteractionSequence) };

    public static void RequestEnable(Behaviour target, Action onApplied)
    {
        if (target == null)
        {
            return;
        }
        // With no conflict there is no prompt, and the enable is a single undoable step.
        if (OthersEnabled(target) == 0)
        {
            InteractionEditCommand.Do(EditorServices.Get<RuntimeModelIo>(), target, () => target.enabled = true);
            onApplied?.Invoke();
            return;
        }
        // onApplied runs only after a confirmed switch. Cancelling leaves every component as it
        // was.
        ConfirmDialog.Show(
            ModelViewLocalization.Get("model_editor.interaction.switch_confirm",
                "Another click interaction is active on this object. Switch to this one? The other keeps its settings."),
            () =>
            {
                SwitchWithUndo(target);
                onApplied?.Invoke();
            },
            false);
    }

    // Disable every OTHER enabled kind, then enable the target — one composite step.
    private static void SwitchWithUndo(Behaviour target)
    {
        RuntimeModelIo editor = EditorServices.Get<RuntimeModelIo>();
        List<IEditorCommand> steps = new List<IEditorCommand>();
        GameObject go = target.gameObject;
        for (int i = 0; i < ClickKinds.Length; i++)
        {
            // GetComponent returns only the first component of each kind.
            Behaviour other = go.GetComponent(ClickKinds[i]) as Behaviour;
            if (other == null || other == target || !other.enabled)
            {
                continue;
            }
            // Each disabled component gets its own before/after pair, so undoing the composite
            // re-enables exactly the ones switched off.
            InteractionEditCommand.Snapshot b = InteractionEditCommand.Snap(other);
            other.enabled = false;
            steps.Add(new InteractionEditCommand(other, b, InteractionEditCommand.Snap(other)));
        }
        InteractionEditCommand.Snapshot tb = InteractionEditCommand.Snap(target);
        target.enabled = true;
        steps.Add(new InteractionEditCommand(target, tb, InteractionEditCommand.Snap(target)));
        // The switch is applied even when there is no undo stack to record it.
        if (editor != null && editor.Undo != null)
        {
            editor.Undo.Record(new CompositeCommand(steps));
        }
    }

    /// <summary>
    /// Counts only enabled kinds other than the target, so a target that is already on does not
    /// conflict with itself.
    /// </summary>
    private static int OthersEnabled(Behaviour target)
    {
        int n = 0;
        GameObject go = target.gameObject;
        for (int i = 0; i < ClickKinds.Length; i++)
        {
            Behaviour other = go.GetComponent(ClickKinds[i]) as Behaviour;
            if (other != null && other != target && other.enabled)
            {
                n++;
            }
        }
        return n;
    }
}
