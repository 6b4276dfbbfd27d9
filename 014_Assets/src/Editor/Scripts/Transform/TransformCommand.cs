/*
 * Stores each target's position, rotation and scale before and after an edit, so Undo and Redo
 * write one state set back. The after state is read from the live transforms in the constructor,
 * so the command must be built after the change is applied.
 */
using UnityEngine;

/// <summary>
/// Undo/redo record of a transform change: the affected transforms with their before / after
/// position, rotation and scale. See <see cref="IEditorCommand"/>.
/// </summary>
public class TransformCommand : IEditorCommand
{
    private readonly Transform[] _targets;
    private readonly State[] _before, _after;

    /// <summary>
    /// The three before arrays are indexed in parallel with targets and must be at least as long.
    /// </summary>
    public TransformCommand(Transform[] targets, Vector3[] beforePos, Quaternion[] beforeRot, Vector3[] beforeScale)
    {
        _targets = targets;
        int n = targets.Length;
        _before = new State[n];
        _after = new State[n];
        for (int i = 0; i < n; i++)
        {
            _before[i] = new State { Pos = beforePos[i], Rot = beforeRot[i], Scale = beforeScale[i] };
            var t = targets[i];
            _after[i] = t != null
                ? new State { Pos = t.position, Rot = t.rotation, Scale = t.localScale }
                : _before[i];
        }
    }

    public void Undo() => Apply(_before);
    public void Redo() => Apply(_after);
    public bool TryMerge(IEditorCommand newer) => false;
    public void Discard() { }

    private void Apply(State[] s)
    {
        for (int i = 0; i < _targets.Length; i++)
        {
            var t = _targets[i];
            // Unity's overloaded equality makes destroyed transforms compare equal to null, so
            // they are skipped.
            if (t == null) continue;
            t.position = s[i].Pos;
            t.rotation = s[i].Rot;
            t.localScale = s[i].Scale;
        }
    }

    private struct State
    {
        public Vector3 Pos;
        public Quaternion Rot;
        public Vector3 Scale;
    }
}
