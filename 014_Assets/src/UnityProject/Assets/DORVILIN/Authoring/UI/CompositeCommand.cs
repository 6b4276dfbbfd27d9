using System.Collections.Generic;

/// <summary>
/// Edits over several targets are undone and redone as one history event instead of
/// one per target.
/// </summary>
public class CompositeCommand : IEditorCommand
{
    private readonly List<IEditorCommand> _commands;

    public CompositeCommand(List<IEditorCommand> commands)
    {
        // The list is stored as given, so the caller must not change it afterwards.
        _commands = commands;
    }

    public void Undo()
    {
        // Undo runs in reverse order, so later steps that built on earlier ones are rolled back
        // first.
        for (int i = _commands.Count - 1; i >= 0; i--) _commands[i].Undo();
    }

    public void Redo()
    {
        for (int i = 0; i < _commands.Count; i++) _commands[i].Redo();
    }

    // Same-size composites merge element-wise, so the whole group stays a single history entry.
    public bool TryMerge(IEditorCommand newer)
    {
        if (!(newer is CompositeCommand other) || other._commands.Count != _commands.Count) return false;
        for (int i = 0; i < _commands.Count; i++)
            if (!_commands[i].TryMerge(other._commands[i]))
            {
                // Nothing has been changed yet at index 0, so the merge can still be refused
                // cleanly. Past that point, a pair that will not merge is nested as its own
                // composite, and the group stays one entry.
                if (i == 0) return false;
                _commands[i] = new CompositeCommand(new List<IEditorCommand> { _commands[i], other._commands[i] });
            }
        return true;
    }

    public void Discard()
    {
        for (int i = 0; i < _commands.Count; i++) _commands[i].Discard();
    }
}
