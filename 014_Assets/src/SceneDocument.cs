using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared in-memory model document — the single source of truth for what's in the scene.
/// The viewport and the SceneList both read it; mutations notify listeners.
/// </summary>
public class SceneDocument
{
    /// <summary>The asset library owned by this scene instance.</summary>
    public ProjectLibrary Library { get; }

    /// <summary>
    /// This is the master list. The typed lists below are derived views, rebuilt on every mutation
    /// and never edited directly.
    /// </summary>
    private readonly List<SceneObject> _objects = new List<SceneObject>();
    private readonly List<ModelEntry> _models = new List<ModelEntry>();
    private readonly List<LightObject> _lights = new List<LightObject>();
    private readonly List<PrefabEntry> _prefabs = new List<PrefabEntry>();
    private readonly List<GroupObject> _groups = new List<GroupObject>();
    /// <summary>
    /// One counter is shared across all kinds, and the prefix letter marks the kind. A first model
    /// gets "m1" and a light added next gets "l2". Ids are never reused after removal.
    /// </summary>
    private int _nextId = 1;

    public SceneDocument()
    {
        // Every scene instance owns its own asset library — a second SceneDocument must
        // not accumulate into the first one's ProjectLibrary.
        Library = new ProjectLibrary();
        // Constructing a document also makes its library the active one, so the most recently
        // constructed document wins.
        ProjectLibrary.Active = Library;
    }

    /// <summary>The unified object list — insertion order is the hierarchy. Lights
    /// participate here as first-class objects.</summary>
    public IReadOnlyList<SceneObject> Objects => _objects;

    /// <summary>Models-only view (excludes lights) for model-centric code.</summary>
    public IReadOnlyList<ModelEntry> Models => _models;

    /// <summary>Lights-only view, in the same relative order as the master list.</summary>
    public IReadOnlyList<LightObject> Lights => _lights;

    /// <summary>Prefab instances only, in the same relative order as the master list.</summary>
    public IReadOnlyList<PrefabEntry> Prefabs => _prefabs;

    /// <summary>Group folders only, same relative order as the master list.</summary>
    public IReadOnlyList<GroupObject> Groups => _groups;

    /// <summary>Number of models (excludes lights).</summary>
    public int Count => _models.Count;

    /// <summary>Total objects in the unified list.</summary>
    public int ObjectCount => _objects.Count;

    /// <summary>Rebuild the typed views from the master list (cheap for editor-scale scenes).</summary>
    private void RebuildViews()
    {
        _models.Clear();
        _lights.Clear();
        _prefabs.Clear();
        _groups.Clear();
        for (var i = 0; i < _objects.Count; i++)
        {
            // An object of none of these types appears only in Objects.
            if (_objects[i] is ModelEntry model) _models.Add(model);
            else if (_objects[i] is LightObject light) _lights.Add(light);
            else if (_objects[i] is PrefabEntry prefab) _prefabs.Add(prefab);
            else if (_objects[i] is GroupObject group) _groups.Add(group);
        }
    }

    public event Action Changed;

    private void Mutated()
    {
        // Views are rebuilt before the signal and Changed fire, so listeners always read current
        // typed lists.
        RebuildViews();
        SceneContentSignal.Bump();
        Changed?.Invoke();
    }

    /// <summary>
    /// Force a hierarchy-wide re-evaluation (view rebuild + Changed listeners).
    /// </summary>
    public void NotifyHierarchyChanged() => Mutated();

    /// <summary>Add a model entry built by a loader. Returns the new entry.</summary>
    public ModelEntry Add(string displayName, GameObject root, bool hasBounds, Bounds bounds)
    {
        var entry = new ModelEntry("m" + (_nextId++), displayName, root, hasBounds, bounds);
        _objects.Add(entry);
        Mutated();
        return entry;
    }

    /// <summary>Add a light object around an existing (already parented) light root.</summary>
    public LightObject AddLight(GameObject root)
    {
        var entry = new LightObject("l" + (_nextId++), root);
        _objects.Add(entry);
        Mutated();
        return entry;
    }

    /// <summary>
    /// Single rename funnel — model entries and lights alike. Lights joining this path
    /// also become manual-named, so auto-naming never undoes a deliberate rename.
    /// </summary>
    public void Rename(SceneObject obj, string newName)
    {
        // Null objects and blank or whitespace names are ignored without notification.
        if (obj == null || string.IsNullOrWhiteSpace(newName)) return;
        if (TraceRenames && obj.DisplayName != newName)
            Debug.Log($"[RenameTrace] '{obj.DisplayName}' -> '{newName}'\n{Environment.StackTrace}");
        obj.DisplayName = newName;
        if (obj.Root != null) obj.Root.name = newName;
        // Only lights track auto-naming; other kinds just take the new name.
        if (obj is LightObject lightObj) lightObj.IsAutoNamed = false;
        Mutated();
    }

    /// <summary>Add a group folder around an existing (already parented) root.</summary>
    public GroupObject AddGroup(string displayName, GameObject root)
    {
        var group = new GroupObject("g" + (_nextId++), displayName, root);
        _objects.Add(group);
        Mutated();
        return group;
    }

    /// <summary>Nearest enclosing group folder of a member, walking up the parent
    /// chain — or null when ungrouped.</summary>
    public GroupObject ParentGroupOf(SceneObject obj)
    {
        if (obj == null || obj.Root == null) return null;
        // The walk starts at the parent, so a group is never its own group. With nested folders
        // the innermost one is returned.
        for (var t = obj.Root.transform.parent; t != null; t = t.parent)
        {
            if (FindObject(t.gameObject) is GroupObject group) return group;
        }
        return null;
    }

    public GroupObject FindGroupById(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        for (var i = 0; i < _groups.Count; i++)
            if (_groups[i].Id == id) return _groups[i];
        return null;
    }

    /// <summary>Add a prefab instance around an existing (already parented) root.</summary>
    public PrefabEntry AddPrefab(string displayName, GameObject root, string prefabAssetId)
    {
        var entry = new PrefabEntry("p" + (_nextId++), displayName, root, prefabAssetId);
        _objects.Add(entry);
        Mutated();
        return entry;
    }

    /// <summary>Find the entry that owns the given root GameObject.</summary>
    public ModelEntry FindByRoot(GameObject root)
    {
        if (root == null) return null;
        for (var i = 0; i < _models.Count; i++)
            if (_models[i].Root == root) return _models[i];
        return null;
    }

    public SceneObject FindObject(GameObject root)
    {
        if (root == null) return null;
        for (var i = 0; i < _objects.Count; i++)
            if (_objects[i].Root == root) return _objects[i];
        return null;
    }

    public bool Remove(GameObject root)
    {
        // Removes at most one object, the last one whose root matches. When nothing matches it
        // returns false and raises no notification.
        for (var i = _objects.Count - 1; i >= 0; i--)
        {
            if (_objects[i].Root != root) continue;
            _objects.RemoveAt(i);
            Mutated();
            return true;
        }
        return false;
    }

    public void Clear()
    {
        // Clearing an empty document raises no Changed event.
        if (_objects.Count == 0) return;
        _objects.Clear();
        Mutated();
    }

    /// <summary>Generic insert — used by undo to re-add an object to the list.</summary>
    public void AddObject(SceneObject obj)
    {
        // Objects already present are ignored, so re-adding during undo neither duplicates an
        // entry nor notifies.
        if (obj != null && !_objects.Contains(obj)) { _objects.Add(obj); Mutated(); }
    }

    /// <summary>Generic remove — used by undo and by command-driven deletion.</summary>
    public bool RemoveObject(SceneObject obj)
    {
        if (obj != null && _objects.Remove(obj)) { Mutated(); return true; }
        return false;
    }

    // Back-compat shims (models only).
    public void AddEntry(ModelEntry entry) => AddObject(entry);
    public bool RemoveEntry(ModelEntry entry) => RemoveObject(entry);

    /// <summary>When set, every rename is logged with a stack trace.</summary>
    public static bool TraceRenames = true;

}
