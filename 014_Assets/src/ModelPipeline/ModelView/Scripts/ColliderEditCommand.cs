using UnityEngine;

/// <summary>
/// Undo/redo for <see cref="EditorColliderMarker"/> edits. A <c>ColliderSnapshot</c> carries
/// the marker's state, so undo and redo simply re-apply the captured state.
/// Consecutive commits to the same marker coalesce via <see cref="TryMerge"/> — a
/// drag is one undo step.
/// </summary>
public class ColliderEditCommand : IEditorCommand
{
    private readonly EditorColliderMarker _m;
    private readonly ColliderSnapshot _before;
    private ColliderSnapshot _after;

    public ColliderEditCommand(EditorColliderMarker m, ColliderSnapshot before, ColliderSnapshot after)
    {
        _m = m; _before = before; _after = after;
    }

    public void Undo() => ColliderSnapshot.Apply(_m, _before);
    public void Redo() => ColliderSnapshot.Apply(_m, _after);

    public bool TryMerge(IEditorCommand newer)
    {
        // Keeps its own _before and takes the newer _after, so one undo returns to the state
        // before the whole drag. Only commands for the same marker merge.
        if (newer is ColliderEditCommand c && c._m == _m) { _after = c._after; return true; }
        return false;
    }

    public void Discard() { }
}

/// <summary>
/// Undo/redo for Add/Delete of an EditorCollider marker — toggles the GameObject's presence, so
/// undo of an Add removes the marker and redo re-adds it.
/// </summary>
public class ColliderAddCommand : IEditorCommand
{
    private readonly GameObject _go;
    private readonly bool _isAdd;
    private bool _present;

    public ColliderAddCommand(GameObject go, bool isAdd)
    { _go = go; _isAdd = isAdd; _present = isAdd; }

    public void Undo() => SetPresent(!_isAdd);
    public void Redo() => SetPresent(_isAdd);
    public bool TryMerge(IEditorCommand newer) => false;

    public void Discard()
    {
        // Destroying the GameObject is final, so it is only done while the marker is
        // not present; a present marker stays alive.
        if (!_present && _go != null) Object.Destroy(_go);
    }

    private void SetPresent(bool p)
    {
        _present = p;
        // Deactivated, not destroyed, so redo can bring back the same object.
        if (_go != null) _go.SetActive(p);
    }
}
