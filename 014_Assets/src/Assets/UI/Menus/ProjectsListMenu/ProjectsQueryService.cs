/*
 * Runs paged project queries against the loading backend, stores every returned row in the shared
 * repository, and caches each page's id list with its total count for a set time. Init must run
 * before any query, because it resolves the repository, backend and tag colors service from the
 * service locator. A query is keyed by trimmed lowercase search, sort, limit, page and kind. A
 * fresh cache hit skips the backend page call but still reloads ids that the repository lost or
 * holds only as untitled placeholders. Single-id and id-list lookups use the same repository
 * check, and every stored row gets a main tag chosen from its tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

public readonly struct ProjectsQueryRequest
{
    public readonly string ViewId;
    public readonly ProjectQuery Query;
    public readonly bool EnsureThumbnails;
    public readonly bool AllowCache;

    /// <summary>
    /// Thumbnails and cache use both default to true, so a request built from only a view id and a
    /// query allows both.
    /// </summary>
    public ProjectsQueryRequest(string viewId, ProjectQuery query, bool ensureThumbnails = true, bool allowCache = true)
    {
        ViewId = viewId;
        Query = query;
        EnsureThumbnails = ensureThumbnails;
        AllowCache = allowCache;
    }
}

public class ProjectsQueryService : IServiceEntry
{
    public event Action<ProjectQuery, ProjectQueryResult> QueryCompleted;
    private ProjectsRepository _projectsRepository;
    private ProjectsLoadingBackend _projectsBackend;

    /// <summary>
    /// Entries are never removed here; an expired entry stays until the same key is stored again,
    /// because the age is checked only on read.
    /// </summary>
    private readonly Dictionary<QueryKey, CachedQuery> _queryCache = new Dictionary<QueryKey, CachedQuery>();
    /// <summary>
    /// Defaults to 180 seconds; SetQueryCacheTtlSeconds clamps negative values to zero, and zero
    /// turns off both reading and writing the cache.
    /// </summary>
    private TimeSpan _queryCacheTtl = TimeSpan.FromSeconds(180f);
    private TagColorsService _tagColors;
    /// <summary>
    /// Used by ResolveMainTag only while the tag colors service reports no main tags; the set is
    /// case-sensitive, so "Other" matches only with that exact casing.
    /// </summary>
    private static readonly HashSet<string> FallbackMainTags = new HashSet<string>(StringComparer.Ordinal)
    {
        "cgi & vfx",
        "game design",
        "game development",
        "motion design",
        "Other"
    };

    public void Init()
    {
        _projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
        _projectsBackend = ServiceLocator.Resolve<ProjectsLoadingBackend>();
        _tagColors = ServiceLocator.Resolve<TagColorsService>();
    }

    public void SetQueryCacheTtlSeconds(float seconds)
    {
        _queryCacheTtl = TimeSpan.FromSeconds(Math.Max(0f, seconds));
    }

    /// <summary>
    /// Normalizes a query so equivalent requests share one entry: " Cats " and "cats" give the same
    /// Search, a limit of 0 becomes 1 and a page of -1 becomes 0.
    /// </summary>
    private struct QueryKey : IEquatable<QueryKey>
    {
        public readonly string Search;
        public readonly ProjectSortType Sort;
        public readonly int Limit;
        public readonly int Page;
        public readonly ProjectKind Kind;

        public QueryKey(ProjectQuery q)
        {
            Search = (q.SearchText ?? "").Trim().ToLowerInvariant();
            Sort = q.SortType;
            Limit = Math.Max(1, q.Limit);
            Page = Math.Max(0, q.Page);
            Kind = q.Kind;
        }

        public bool Equals(QueryKey other) =>
            Search == other.Search
            && Sort == other.Sort
            && Limit == other.Limit
            && Page == other.Page
            && Kind == other.Kind;

        public override bool Equals(object obj) => obj is QueryKey other && Equals(other);

        public override int GetHashCode()
        {
            // The 17/31 combine can overflow, and unchecked lets it wrap instead of throwing in a
            // checked build.
            unchecked
            {
                int h = 17;
                h = h * 31 + (Search != null ? Search.GetHashCode() : 0);
                h = h * 31 + (int)Sort;
                h = h * 31 + Limit;
                h = h * 31 + Page;
                h = h * 31 + (int)Kind;
                return h;
            }
        }
    }

    private struct CachedQuery
    {
        public ProjectQueryResult Result;
        public DateTime UtcTime;
    }

    public async UniTask<ProjectQueryResult> Query(ProjectQuery projectQuery, bool allowCache, CancellationToken token)
    {
        var key = new QueryKey(projectQuery);
        if (allowCache
            && _queryCacheTtl > TimeSpan.Zero
            && _queryCache.TryGetValue(key, out var cached)
            && DateTime.UtcNow - cached.UtcTime <= _queryCacheTtl)
        {
            // The cached result holds only ids, so rows evicted from the repository since it was
            // stored are fetched again before listeners read them.
            await EnsureProjectsByIds(cached.Result.ProjectIds, token);
            // Hits raise QueryCompleted as misses do, so listeners cannot tell a cached page from
            // a fresh one.
            QueryCompleted?.Invoke(projectQuery, cached.Result);
            return cached.Result;
        }

        token.ThrowIfCancellationRequested();

        // Likes are always requested for pages loaded here.
        var pagedProjects = await _projectsBackend.GetProjectsPage(projectQuery, true, token);
        token.ThrowIfCancellationRequested();
        var rows = pagedProjects.Projects ?? Array.Empty<WebModels.Project>();

        foreach (var webProject in rows)
        {
            if (webProject == null || string.IsNullOrWhiteSpace(webProject.projectId))
                continue;

            // Rows without an id are skipped; every other row is written to the repository so each
            // returned id can be resolved to a description.
            _projectsRepository.UpsertFromWeb(webProject, ResolveMainTag);
        }

        // The id list keeps the backend's row order, which is the order the result presents.
        var ids = rows
            .Where(p => p != null && !string.IsNullOrWhiteSpace(p.projectId))
            .Select(p => p.projectId)
            .ToArray();

        var totalCount = pagedProjects.TotalCount;
        var queryResult = new ProjectQueryResult(ids, totalCount);
        // With a zero TTL nothing is stored, and any older entry for this key is left unchanged.
        if (_queryCacheTtl > TimeSpan.Zero)
        {
            _queryCache[key] = new CachedQuery
            {
                Result = queryResult,
                UtcTime = DateTime.UtcNow
            };
        }

        QueryCompleted?.Invoke(projectQuery, queryResult);
        return queryResult;
    }

    /// <summary>
    /// Only ids that are absent, or present without an English or Russian title such as GetOrCreate
    /// placeholders, are loaded. TryGet also marks each present id as recently used in the
    /// repository.
    /// </summary>
    public async UniTask EnsureProjectsByIds(IReadOnlyList<string> ids, CancellationToken token)
    {
        if (ids == null || ids.Count == 0)
            return;

        var missing = new List<string>();
        for (int i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            if (string.IsNullOrWhiteSpace(id))
                continue;

            if (_projectsRepository.TryGet(id, out var existing) && existing != null
                && (!string.IsNullOrWhiteSpace(existing.ProjectTitleEn)
                    || !string.IsNullOrWhiteSpace(existing.ProjectTitleRu)))
                continue;

            missing.Add(id);
        }

        if (missing.Count == 0)
            return;

        // Rows that fail or come back empty are dropped by the backend, so some ids can stay
        // missing without any error here.
        var rows = await _projectsBackend.GetProjectsByIds(missing, token);
        token.ThrowIfCancellationRequested();

        for (int i = 0; i < rows.Length; i++)
        {
            var webProject = rows[i];
            if (webProject == null || string.IsNullOrWhiteSpace(webProject.projectId))
                continue;

            _projectsRepository.UpsertFromWeb(webProject, ResolveMainTag);
        }
    }

    /// <summary>
    /// A titled description is returned as is unless forceRefresh is set. When the backend finds
    /// nothing, a placeholder from GetOrCreate is returned, so any non-blank id yields a non-null
    /// description.
    /// </summary>
    public async UniTask<ProjectDescription> EnsureProjectById(string projectId, CancellationToken token, bool forceRefresh = false)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return null;

        if (!forceRefresh
            && _projectsRepository.TryGet(projectId, out var existing)
            && existing != null
            && (!string.IsNullOrWhiteSpace(existing.ProjectTitleEn)
                || !string.IsNullOrWhiteSpace(existing.ProjectTitleRu)))
        {
            return existing;
        }

        var webProject = await _projectsBackend.GetProjectById(projectId, token);
        token.ThrowIfCancellationRequested();
        if (webProject != null)
            return _projectsRepository.UpsertFromWeb(webProject, ResolveMainTag);

        return _projectsRepository.GetOrCreate(projectId);
    }

    /// <summary>
    /// Returns the first tag, in list order, that counts as main, trimmed. Once the colors service
    /// knows any main tags it alone decides and the fallback set is ignored. Example: tags "  game
    /// design " and "Other" with no service main tags give "game design".
    /// </summary>
    private string ResolveMainTag(WebModels.Project project)
    {
        if (project == null || project.tags == null)
            return null;

        bool mainTagsReady = _tagColors != null && _tagColors.HasAnyMainTags;

        for (int i = 0; i < project.tags.Count; i++)
        {
            var tag = project.tags[i];
            if (tag == null || string.IsNullOrWhiteSpace(tag.name))
                continue;

            var name = tag.name.Trim();

            if (mainTagsReady)
            {
                if (_tagColors.IsMainTag(name))
                    return name;
                continue;
            }

            if (FallbackMainTags.Contains(name))
                return name;
        }

        return null;
    }
}
