using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class ProjectsLoadingBackend : IProjectsBackend
{
    public readonly struct PagedProjects
    {
        public readonly WebModels.Project[] Projects;
        public readonly int TotalCount;

        public PagedProjects(WebModels.Project[] projects, int totalCount)
        {
            Projects = projects ?? Array.Empty<WebModels.Project>();
            TotalCount = Math.Max(0, totalCount);
        }
    }

    private readonly TimeSpan _totalCountTtl = TimeSpan.FromMinutes(10);
    private int _cachedTotalCount;
    private DateTime _cachedTotalCountUtc;
    private bool _countInFlight;
    private int _cachedModelsCount;

    /// <summary>
    /// True when the total count may be refreshed for this load: not on WebGL and not while a search query is active.
    /// </summary>
    public static bool ShouldRefreshTotalCountForRuntime(string search, bool isWebGLRuntime)
    {
        return !isWebGLRuntime && string.IsNullOrWhiteSpace(search);
    }

    /// <summary>
    /// Projects catalog (<c>/project/*</c>) merged with display models (<c>/model/*</c>) for the grid.
    /// </summary>
    public async UniTask<PagedProjects> GetProjectsPage(ProjectQuery q, bool includeLikes, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        int page1 = Math.Max(1, q.Page + 1);
        int limit = Math.Max(1, q.Limit);
        string search = (q.SearchText ?? "").Trim();
        bool fetchProjects = q.Kind != ProjectKind.Models;
        bool fetchModels = q.Kind != ProjectKind.Projects;

        UniTask<WebModels.Project[]> projectsSliceTask = fetchProjects
            ? FetchProjectsPage(search, page1, limit, includeLikes, q.SortType, token)
            : UniTask.FromResult(Array.Empty<WebModels.Project>());
        UniTask<WebModels.Project[]> modelsTask = fetchModels
            ? FetchModelsPage(search, page1, limit, includeLikes, q.SortType, token)
            : UniTask.FromResult(Array.Empty<WebModels.Project>());

        var (projectsSlice, models) = await UniTask.WhenAll(projectsSliceTask, modelsTask);

        token.ThrowIfCancellationRequested();
        WebModels.Project[] merged = MergeProjectAndModelRows(projectsSlice, models, q.SortType);
        int total = 0;
        if (ShouldRefreshTotalCountForRuntime(search, IsWebGLRuntime()))
        {
            bool hasFreshCache = _cachedTotalCount + _cachedModelsCount > 0 && DateTime.UtcNow - _cachedTotalCountUtc <= _totalCountTtl;
            if (!hasFreshCache)
            {
                TryRefreshTotalCount(token).Forget();
            }
            total = TotalForKind(q.Kind);
        }
        return new PagedProjects(merged, total);
    }

    private static async UniTask<WebModels.Project[]> FetchProjectsPage(
        string search,
        int page1,
        int limit,
        bool includeLikes,
        ProjectSortType sort,
        CancellationToken token)
    {
        if (!string.IsNullOrWhiteSpace(search))
        {
            return await RoomServiceWrapper.SearchProjects(search, page1, limit, (int)sort, token) ?? Array.Empty<WebModels.Project>();
        }
        try
        {
            return await RoomServiceWrapper.GetAvailableProjectsPaged(page1, limit, includeLikes, (int)sort, token) ?? Array.Empty<WebModels.Project>();
        }
        catch
        {
            return await RoomServiceWrapper.GetAvailableProjectsPaged(page1, limit, includeLikes, token) ?? Array.Empty<WebModels.Project>();
        }
    }

    private static async UniTask<WebModels.Project[]> FetchModelsPage(
        string search,
        int page1,
        int limit,
        bool includeLikes,
        ProjectSortType sort,
        CancellationToken token)
    {
        try
        {
            WebModels.Project[] rows;
            if (!string.IsNullOrWhiteSpace(search))
                rows = await RoomServiceWrapper.SearchModels(search, page1, limit, (int)sort, token);
            else
                rows = await RoomServiceWrapper.GetAvailableModelsPaged(page1, limit, includeLikes, (int)sort, token);
            return rows ?? Array.Empty<WebModels.Project>();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[ProjectsLoadingBackend] Model/* page failed: {ex.Message}");
            return Array.Empty<WebModels.Project>();
        }
    }

    internal static WebModels.Project[] MergeProjectAndModelRows(
        WebModels.Project[] projects,
        WebModels.Project[] models,
        ProjectSortType? sort = null)
    {
        var reducedOutput = new List<WebModels.Project>();
        var byId = new Dictionary<string, WebModels.Project>(StringComparer.OrdinalIgnoreCase);

        if (projects != null)
        {
            foreach (var p in projects)
            {
                if (p == null || string.IsNullOrWhiteSpace(p.projectId)) continue;
                if (byId.ContainsKey(p.projectId)) continue;
                byId[p.projectId] = p;
                reducedOutput.Add(p);
            }
        }

        if (models != null)
        {
            foreach (var m in models)
            {
                if (m == null || string.IsNullOrWhiteSpace(m.projectId)) continue;
                if (byId.TryGetValue(m.projectId, out var p))
                {
                    p.model = m.model;
                    p.preview = m.preview;
                }
                else
                {
                    byId[m.projectId] = m;
                    reducedOutput.Add(m);
                }
            }
        }

        if (sort != null && projects != null && projects.Length > 0 && models != null && models.Length > 0)
        {
            if(sort == ProjectSortType.Likes)
                return reducedOutput.OrderByDescending(p => p.likesCount).ToArray();
            else
                return reducedOutput.OrderByDescending(p => p.viewsCount).ToArray();
        }

        return reducedOutput.ToArray();
    }
    private static bool IsWebGLRuntime()
    {
    #if UNITY_WEBGL && !UNITY_EDITOR
        return true;
    #else
        return false;
    #endif
    }

    private async UniTaskVoid TryRefreshTotalCount(CancellationToken token)
    {
        if (_countInFlight)
            return;

        _countInFlight = true;
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            cts.CancelAfter(5000);
            var (catalogCount, modelsCount) = await UniTask.WhenAll(
                CountOrZero(RoomServiceWrapper.GetProjectsCount(cts.Token)),
                CountOrZero(RoomServiceWrapper.GetModelsCount(cts.Token)));

            if (catalogCount > 0 || modelsCount > 0)
            {
                _cachedTotalCount = catalogCount;
                _cachedModelsCount = modelsCount;
                _cachedTotalCountUtc = DateTime.UtcNow;
            }
        }
        catch { }
        finally
        {
            _countInFlight = false;
        }
    }

    private static async UniTask<int> CountOrZero(UniTask<int> count)
    {
        try
        {
            var value = await count;
            return Math.Max(0, value);
        }
        catch
        {
            return 0;
        }
    }

    private int TotalForKind(ProjectKind kind)
    {
        switch (kind)
        {
            case ProjectKind.Projects:
                return _cachedTotalCount;
            case ProjectKind.Models:
                return _cachedModelsCount;
            default:
                return _cachedTotalCount + _cachedModelsCount;
        }
    }

    public async UniTask<WebModels.Project> GetProjectById(string projectId, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (string.IsNullOrWhiteSpace(projectId)) return null;

        var (project, model) = await UniTask.WhenAll(
            FetchProjectRow(projectId, token),
            FetchModelRow(projectId, token));

        token.ThrowIfCancellationRequested();
        if (project == null)
            return model;

        if (model != null)
        {
            project.model = model.model;
            project.preview = model.preview;
        }

        return project;
    }

    private static async UniTask<WebModels.Project> FetchProjectRow(string projectId, CancellationToken token)
    {
        try
        {
            return await RoomServiceWrapper.GetRoomInfoByProjectId(projectId, token);
        }
        catch(Exception ex)
        {
            Debug.LogWarning(ex);
            return null;
        }
    }

    private static async UniTask<WebModels.Project> FetchModelRow(string projectId, CancellationToken token)
    {
        try
        {
            var row = await RoomServiceWrapper.GetModelByProjectId(projectId, token);
            return row != null && !string.IsNullOrWhiteSpace(row.projectId) && row.model != null
                ? row
                : null;
        }
        catch
        {
            return null;
        }
    }

    public async UniTask<WebModels.Project[]> GetProjectsByIds(IReadOnlyList<string> projectIds, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (projectIds == null || projectIds.Count == 0)
            return Array.Empty<WebModels.Project>();

        var ids = new List<string>(projectIds.Count);
        for (int i = 0; i < projectIds.Count; i++)
        {
            var id = projectIds[i];
            if (!string.IsNullOrWhiteSpace(id))
                ids.Add(id.Trim());
        }

        if (ids.Count == 0)
            return Array.Empty<WebModels.Project>();

        const int maxParallel = 6;
        var sem = new SemaphoreSlim(maxParallel, maxParallel);
        var results = new List<WebModels.Project>(ids.Count);
        var tasks = new List<UniTask>();

        async UniTask FetchOne(string id)
        {
            await sem.WaitAsync(token);
            try
            {
                var row = await GetProjectById(id, token);
                if (row != null)
                    results.Add(row);
            }
            catch { }
            finally
            {
                sem.Release();
            }
        }

        for (int i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            tasks.Add(FetchOne(id));
            if (tasks.Count >= maxParallel || i == ids.Count - 1)
            {
                await UniTask.WhenAll(tasks);
                tasks.Clear();
            }
        }

        return results.Where(p => p != null && !string.IsNullOrWhiteSpace(p.projectId)).ToArray();
    }
}
