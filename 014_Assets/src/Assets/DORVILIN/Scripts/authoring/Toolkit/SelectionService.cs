using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain C#, no MonoBehaviour. Holds the current set of selected objects and notifies on change.
/// </summary>
public class SelectionService
{
    private readonly List<GameObject> _selected = new List<GameObject>();

    /// <summary>Raised whenever the selection changes.</summary>
    public event Action SelectionChanged;

    public IReadOnlyList<GameObject> Selected => _selected;
    public int Count => _selected.Count;
    public bool HasSelection => _selected.Count > 0;

    /// <summary>Most recently added object, or null when empty.</summary>
    public GameObject Primary => _selected.Count > 0 ? _selected[_selected.Count - 1] : null;

    public bool Contains(GameObject go) => go != null && _selected.Contains(go);

    /// <summary>Replace the selection with this one object (null clears).</summary>
    public void Select(GameObject go)
    {
        // Always raises SelectionChanged, even when the selection was already empty and go is
        // null. Clear, by contrast, stays silent when there is nothing to remove.
        _selected.Clear();
        if (go != null)
            _selected.Add(go);
        SelectionChanged?.Invoke();
    }

    /// <summary>Toggle membership.</summary>
    public void Toggle(GameObject go)
    {
        if (go == null)
            return;
        // Remove returns false when go is absent, so one call decides between removing and adding.
        if (!_selected.Remove(go))
            _selected.Add(go);
        SelectionChanged?.Invoke();
    }

    public void Add(GameObject go)
    {
        if (go != null && !_selected.Contains(go))
        {
            _selected.Add(go);
            SelectionChanged?.Invoke();
        }
    }

    public void Remove(GameObject go)
    {
        if (go != null && _selected.Remove(go))
            SelectionChanged?.Invoke();
    }

    public void Clear()
    {
        if (_selected.Count == 0)
            return;
        _selected.Clear();
        SelectionChanged?.Invoke();
    }

    /// <summary>Replace the selection with an ordered list, skipping nulls and duplicates.</summary>
    public void SetMany(IList<GameObject> objects)
    {
        // Notifies even for a null or all-null list, which leaves the selection empty.
        _selected.Clear();
        if (objects != null)
            for (int i = 0; i < objects.Count; i++)
                if (objects[i] != null && !_selected.Contains(objects[i]))
                    _selected.Add(objects[i]);
        SelectionChanged?.Invoke();
    }

    /// <summary>Drop destroyed references.</summary>
    public void Prune()
    {
        int before = _selected.Count;
        // Unity's == treats destroyed objects as null, so this drops entries whose GameObject was
        // destroyed after being selected.
        _selected.RemoveAll(go => go == null);
        if (_selected.Count != before)
            SelectionChanged?.Invoke();
    }

    /// <summary>Centroid of the live selection, or the origin when empty.</summary>
    public Vector3 GetPivot()
    {
        Vector3 sum = Vector3.zero;
        int n = 0;
        for (int i = 0; i < _selected.Count; i++)
        {
            // Destroyed entries are skipped, so the centroid averages only live objects. For
            // example, live objects at (0,0,0) and (2,0,0) plus one destroyed entry give (1,0,0).
            if (_selected[i] == null)
                continue;
            sum += _selected[i].transform.position;
            n++;
        }
        return n > 0 ? sum / n : Vector3.zero;
    }
}
