using System;
using System.Collections.Generic;

// Undo/redo for the editor: two stacks of recorded commands, the undo stack bounded in depth. Typical use
// wraps an action — capture the target's state, do the work, then capture again and Record a before/after
// command.
public class UndoRedoService
{
    readonly int _maxDepth;
    readonly List<IEditorCommand> _undo = new List<IEditorCommand>();
    readonly List<IEditorCommand> _redo = new List<IEditorCommand>();

    public UndoRedoService(int maxDepth = 100)
    {
        // Depth is at least 1, even for zero or negative input.
        _maxDepth = Math.Max(1, maxDepth);
    }

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    // Stack contents changed (a command recorded, undone, or redone) — drives the toolbar buttons' enabled state.
    public event Action Changed;

    // Fires when state was applied or the history cleared (Undo, Redo, Clear), not on Record.
    public event Action Applied;

    public void Record(IEditorCommand cmd)
    {
        if (cmd == null) return;

        // A streak of edits to the same target becomes one command — undo then steps the streak, not each micro-edit.
        if (_undo.Count > 0 && _undo[_undo.Count - 1].TryMerge(cmd))
        {
            ClearRedo(); Changed?.Invoke();
            return;
        }

        _undo.Add(cmd);

        // The oldest commands go first, and each is discarded before it is removed.
        while (_undo.Count > _maxDepth)
        {
            _undo[0].Discard();
            _undo.RemoveAt(0);
        }

        ClearRedo();

        Changed?.Invoke();
    }

    public void Undo()
    {
        if (_undo.Count == 0) return;

        var cmd = _undo[_undo.Count - 1];

        // The command is popped before cmd.Undo runs. If Undo throws, the command is on neither
        // stack.
        _undo.RemoveAt(_undo.Count - 1);

        cmd.Undo();

        // Undo and Redo only move commands between the stacks. Record clears redo, so both stacks
        // together stay within _maxDepth.
        _redo.Add(cmd);

        Changed?.Invoke();
        Applied?.Invoke();
    }

    public void Redo()
    {
        if (_redo.Count == 0) return;

        var cmd = _redo[_redo.Count - 1];

        _redo.RemoveAt(_redo.Count - 1);

        cmd.Redo();

        _undo.Add(cmd);

        Changed?.Invoke();
        Applied?.Invoke();
    }

    public void Clear()
    {
        // Every command held in either stack is discarded before the lists are emptied.
        for (var i = 0; i < _undo.Count; ++i) _undo[i].Discard();
        for (var i = 0; i < _redo.Count; ++i) _redo[i].Discard();

        _undo.Clear();
        _redo.Clear();

        Changed?.Invoke();
        Applied?.Invoke();
    }

    void ClearRedo()
    {
        for (var i = 0; i < _redo.Count; ++i) _redo[i].Discard();
        _redo.Clear();
    }
}
