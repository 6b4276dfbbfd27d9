/*
 * Keeps project descriptions in memory by id and caps their number with a least-recently-used list
 * in which pinned ids are skipped for eviction. Reads through TryGet or GetOrCreate, upserts and
 * thumbnail updates move an id to the front of _lru, and EnforceCap removes from the back until
 * the count fits or only pinned ids remain. _byId, _lru and _lruNodes must change together, which
 * Touch and EnforceCap do. Evicted descriptions have their events cleared and ProjectEvicted is
 * raised for each one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProjectsRepository : IServiceEntry
{
    private readonly Dictionary<string, ProjectDescription> _byId = new Dictionary<string, ProjectDescription>();

    /// <summary>
    /// Front is most recently used, back is the next eviction candidate; _lruNodes finds an id's
    /// node without walking the list.
    /// </summary>
    private readonly LinkedList<string> _lru = new LinkedList<string>();
    private readonly Dictionary<string, LinkedListNode<string>> _lruNodes = new Dictionary<string, LinkedListNode<string>>();
    private readonly HashSet<string> _pinned = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>
    /// Starts at 40; SetMaxProjectsInMemory never lets it go below 10.
    /// </summary>
    private int _maxProjectsInMemory = 40;

    public int MaxProjectsInMemory => _maxProjectsInMemory;

    public event Action<string> ProjectUpserted;
    public event Action<string> ProjectEvicted;

 
    public int GetCurrentProjectsCount() => _byId.Count;

    public void SetMaxProjectsInMemory(int max)
    {
        // Example: a requested cap of 5 becomes 10; lowering the cap evicts right away.
        _maxProjectsInMemory = Math.Max(10, max);
        EnforceCap();
    }

    /// <summary>
    /// Pins a project id so it will not be evicted by the LRU cap.
    /// Safe to call for ids that are not yet in the repository.
    /// </summary>
    public void Pin(string projectId)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return;

        _pinned.Add(projectId);
        // Touch adds the id to the LRU list even when no description exists yet; no cap check runs
        // here.
        Touch(projectId);
    }

    public void Unpin(string projectId)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return;

        // No cap check runs here, so a repository over its cap shrinks only on the next insert or
        // on UnpinMany.
        _pinned.Remove(projectId);
    }

    public void UnpinMany(IReadOnlyList<string> ids)
    {
        if (ids == null)
            return;

        for (var i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            if (!string.IsNullOrWhiteSpace(id))
                _pinned.Remove(id);
        }

        EnforceCap();
    }

    public bool Contains(string projectId)
    {
        return !string.IsNullOrWhiteSpace(projectId) && _byId.ContainsKey(projectId);
    }

    /// <summary>
    /// This is the live key collection, so changing the repository while enumerating it throws.
    /// </summary>
    public IReadOnlyCollection<string> GetAllIds() => _byId.Keys;

    public bool TryGet(string projectId, out ProjectDescription project)
    {
        if (string.IsNullOrWhiteSpace(projectId))
        {
            project = null;
            return false;
        }

        if (_byId.TryGetValue(projectId, out project))
        {
            Touch(projectId);
            return true;
        }

        return false;
    }

    public ProjectDescription GetOrCreate(string projectId)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return null;

        // A stored null value is replaced the same way as a missing id.
        if (!_byId.TryGetValue(projectId, out var existing) || existing == null)
        {
            existing = new ProjectDescription { ProjectID = projectId };
            _byId[projectId] = existing;
            Touch(projectId);
            ProjectUpserted?.Invoke(projectId);
            // The new entry sits at the front, so it can be evicted only when every id behind it
            // is pinned.
            EnforceCap();
            return existing;
        }

        Touch(projectId);
        return existing;
    }

    public ProjectDescription UpsertFromWeb(WebModels.Project webModel, Func<WebModels.Project, string> mainTagResolver = null)
    {
        if (webModel == null || string.IsNullOrWhiteSpace(webModel.projectId))
            return null;

        // For a new id ProjectUpserted fires twice: once from GetOrCreate and once after the data
        // is applied.
        var project = GetOrCreate(webModel.projectId);
        project.ApplyWebModel(webModel);
        if (mainTagResolver != null)
        {
            var mainTag = mainTagResolver(webModel);
            // A blank resolver result leaves any earlier main tag in place.
            if (!string.IsNullOrWhiteSpace(mainTag))
                project.SetMainTag(mainTag);
        }
        ProjectUpserted?.Invoke(webModel.projectId);
        Touch(webModel.projectId);
        EnforceCap();
        return project;
    }

    public void SetThumbnail(string projectId, Sprite sprite)
    {
        if (!TryGet(projectId, out var project) || project == null)
            return;

        project.SetThumbnail(sprite);
        Touch(projectId);
    }

    public void Clear()
    {
        // Clear raises no ProjectEvicted events.
        foreach (var pair in _byId)
            pair.Value?.ClearEvents();

        _byId.Clear();
        _lru.Clear();
        _lruNodes.Clear();
        _pinned.Clear();
    }

    private void Touch(string projectId)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return;

        if (_lruNodes.TryGetValue(projectId, out var node) && node != null)
        {
            _lru.Remove(node);
            _lru.AddFirst(node);
            return;
        }

        var newNode = _lru.AddFirst(projectId);
        _lruNodes[projectId] = newNode;
    }

    private void EnforceCap()
    {
        while (_byId.Count > _maxProjectsInMemory && _lru.Last != null)
        {
            var node = _lru.Last;
            // Walks forward from the back past pinned ids to the oldest unpinned one.
            while (node != null && _pinned.Contains(node.Value))
                node = node.Previous;

            if (node == null)
                break;

            var projectId = node.Value;
            _lru.Remove(node);
            _lruNodes.Remove(projectId);

            // Ids that are only in the LRU list, such as ones pinned before loading and later
            // unpinned, are dropped from the list without lowering the count, and the loop
            // continues.
            if (_byId.TryGetValue(projectId, out var project))
            {
                string thumb = project != null && project.Thumbnail != null ? "lost" : "none";
                Debug.Log($"[Thumbs] evicted {projectId} (picture {thumb}), projects in memory {_byId.Count}/{_maxProjectsInMemory}");
                project?.ClearEvents();
                _byId.Remove(projectId);
                ProjectEvicted?.Invoke(projectId);
            }
        }
    }
}
