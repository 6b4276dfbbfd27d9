/*
 * Loads a list of project ids, groups the projects by main tag, and lays the groups out as a 3D
 * graph of group marks that can be joined by lines. Init resolves the services, subscribes to tab
 * changes and to the graph data store, and starts LoadGraphProjects. That method publishes the ids
 * to the store, and OnGraphDataUpdated handles the store's DataUpdated event: it clears the old
 * graph, rebuilds the marks, sets their targets, reveals them and centres the camera. Requests to
 * focus a project are kept in AppState (ProjectIDToLaunch plus isCurrentProjectFocusProcessed) and
 * are retried when the graph tab opens or the graph is rebuilt. Three cancellation sources bound
 * the async work, and OnDestroy cancels all of them.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DORVILIN.Relay.Bootstrap;
using UnityEngine;

public class ProjectsHubManager : MonoBehaviour
{
    /// <summary>
    /// _searchForNewMarkRadius is the radius of the sphere on which group marks are placed, and
    /// _minDepMarkSpawnDistance is the gap kept between them. _maxDistanceForLineConnection caps
    /// line length. Where used, each is clamped to at least 0.01.
    /// </summary>
    [Header("Graph Layout")]
    [SerializeField] private GraphLinksMode _linksMode = GraphLinksMode.Lines_SingleConnection;
    [SerializeField] private float _searchForNewMarkRadius = 10f;
    [SerializeField] private float _maxDistanceForLineConnection = 100f;
    [SerializeField] private float _minDepMarkSpawnDistance = 5f;

    [Header("Graph Loading")]
    [SerializeField] private int _graphPageSize = 10;
    [SerializeField] private int _graphQueryTimeoutMs = 20000;
    [SerializeField] private int _repositoryMinCapForGraph = 256;

    [Header("Graph Reveal Animation")]
    [SerializeField] private float _revealDuration = 0.28f;
    [SerializeField] private float _revealStartScale = 0.92f;

    [Header("Outliner Root")]
    [SerializeField] private Transform _marksRoot;

    [SerializeField] private GroupMark _groupMarkPrefab;
    [SerializeField] private LineRenderer _linePrefab;
    /// <summary>
    /// When false, only page 0 is read. When true, paging goes on until a page comes back empty or
    /// the page counter passes 10000.
    /// </summary>
    [SerializeField] private bool _graphLoadAllPages;
    [SerializeField] private ProjectSortType _graphSort = ProjectSortType.Popularity;

    public Transform MarksRoot => _marksRoot;
    /// <summary>
    /// Reset to false when each load starts and set to true only after a graph has been built from
    /// store data.
    /// </summary>
    public bool isProjectsLoadingSuccesful { get; private set; }

    /// <summary>
    /// True for both Lines_ modes. In the two NoLines modes, BuildGraph returns after creating the
    /// marks.
    /// </summary>
    private bool ShouldDrawLines
    {
        get
        {
            return _linksMode == GraphLinksMode.Lines_All ||
                   _linksMode == GraphLinksMode.Lines_SingleConnection;
        }
    }
    /// <summary>
    /// CreateGroupMark adds every mark to both lists, and ClearForReset empties both. _groupMarks
    /// drives LateUpdate and centring, while _depMarks drives spacing and linking.
    /// </summary>
    private readonly List<GroupMark> _groupMarks = new();
    private readonly List<GroupMark> _depMarks = new();

    /// <summary>
    /// With a value of 1, the groups are updated on every LateUpdate and the counter goes back to 0
    /// each time.
    /// </summary>
    private const int TICKS_PER_GROUP_UPDATE = 1;
    private int _tickCounter;
    private bool _shouldUpdateGroups = true;
    private bool _areAllProjectsLoaded;
    private bool _isDestroyed;
    private bool _isInitialized;
    private bool _initialCameraFocused;
    private bool _isGraphBuilt;

    /// <summary>
    /// _dataByMainTag is rebuilt on each data update. _projectIdToMark is filled through
    /// RegisterProjectMark and cleared on reset. _pinnedGraphIds records every id this manager
    /// pinned so they can be unpinned on reload or destroy.
    /// </summary>
    private readonly Dictionary<string, List<ProjectDescription>> _dataByMainTag = new();
    private readonly Dictionary<string, ProjectMark> _projectIdToMark = new();
    private readonly List<string> _pinnedGraphIds = new();

    private SceneLinksHolder _sceneLinksHolder;
    private ScreenSpaceOutlineRenderer _outlineService;
    private RelayFrontend _relayFrontend;
    private AppState _appState;
    private HubTabsController _hubTabsController;
    private GroupColorsStore _visualizer;
    private Camera _mainCamera;
    private GraphProjectsDataStore _graphDataStore;
    private ProjectsRepository _projectsRepository;
    private ProjectsQueryService _projectsQueryService;
    private ProjectThumbnailService _thumbnailService;

    /// <summary>
    /// One source per async flow. Replacing a source first cancels and disposes the previous one,
    /// so only the latest run of each flow stays live.
    /// </summary>
    private System.Threading.CancellationTokenSource _graphLoadCts;
    private System.Threading.CancellationTokenSource _thumbsCts;
    private System.Threading.CancellationTokenSource _focusEnsureCts;
    private Tween _revealTween;

    /// <summary>
    /// The _isInitialized guard makes any second call a no-op, so events are never subscribed
    /// twice.
    /// </summary>
    public void Init()
    {
        if (_isInitialized)
            return;

        _isInitialized = true;

        _sceneLinksHolder = ServiceLocator.Resolve<SceneLinksHolder>();
        _appState = ServiceLocator.Resolve<AppState>();
        _outlineService = _sceneLinksHolder.outlineService;
        _relayFrontend = _sceneLinksHolder.relayFrontend;
        _visualizer = _sceneLinksHolder.groupColorsStore;
        _projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
        _projectsQueryService = ServiceLocator.Resolve<ProjectsQueryService>();
        _thumbnailService = ServiceLocator.Resolve<ProjectThumbnailService>();
        _graphDataStore = ServiceLocator.Resolve<GraphProjectsDataStore>();
        _hubTabsController = _sceneLinksHolder.hubTabsController;
        _mainCamera = Camera.main;

        // Creates a root when none is assigned, so Instantiate and SetMarksRootActive always have
        // a parent to use.
        if (_marksRoot == null)
        {
            var root = new GameObject("Graph_MarksRoot");
            _marksRoot = root.transform;
        }

        // Without a tab controller, the graph is treated as always selected.
        bool graphSelected = _hubTabsController == null || _hubTabsController.CurrentTab == TabSelected.Graph;
        SetMarksRootActive(graphSelected);
        _shouldUpdateGroups = graphSelected;

        // Capacity is only ever raised. For example, a capacity of 100 with a minimum of 256
        // becomes 256, while 500 stays 500.
        _projectsRepository.SetMaxProjectsInMemory(Mathf.Max(_projectsRepository.MaxProjectsInMemory, _repositoryMinCapForGraph));

        _thumbsCts?.Cancel();
        _thumbsCts?.Dispose();
        _thumbsCts = new System.Threading.CancellationTokenSource();

        // Calling the handler at once applies the current tab's visibility and any pending focus
        // without waiting for a tab change.
        if (_hubTabsController != null)
        {
            _hubTabsController.OnTabSelected += OnTabSelected;
            OnTabSelected(_hubTabsController.CurrentTab);
        }

        // Subscribing before the load starts ensures the published result triggers a build.
        _graphDataStore.DataUpdated += OnGraphDataUpdated;

        LoadGraphProjects().Forget();
    }

    /// <summary>
    /// Skips SetActive when the state already matches.
    /// </summary>
    private void SetMarksRootActive(bool active)
    {
        if (_marksRoot == null)
            return;

        var go = _marksRoot.gameObject;
        if (go.activeSelf == active)
            return;

        go.SetActive(active);
    }

    /// <summary>
    /// Leaving the graph tab stops group updates and hides the marks. Entering it replays the
    /// reveal on an already built graph, centres the camera if that has not happened yet, and
    /// retries any unprocessed external focus request.
    /// </summary>
    private void OnTabSelected(TabSelected tabSelected)
    {
        bool isGraph = tabSelected == TabSelected.Graph;
        _shouldUpdateGroups = isGraph;
        SetMarksRootActive(isGraph);

        if (!isGraph)
            return;

        if (_isGraphBuilt)
        {
            if (!_initialCameraFocused)
                FocusGraphCenterOnce();

            PlayRevealAnimation();
        }

        if (_appState != null && !string.IsNullOrWhiteSpace(_appState.ProjectIDToLaunch) && !_appState.isCurrentProjectFocusProcessed)
            FocusProjectExternalNextFrame(_appState.ProjectIDToLaunch).Forget();
    }

    /// <summary>
    /// Runs after other updates each frame and calls UpdateGroup on each non-null group mark.
    /// </summary>
    private void LateUpdate()
    {
        if (_isDestroyed)
            return;

        if (!_shouldUpdateGroups)
            return;

        _tickCounter++;
        if (_tickCounter < TICKS_PER_GROUP_UPDATE)
            return;

        _tickCounter = 0;

        int groupCount = _groupMarks.Count;
        for (int i = 0; i < groupCount; i++)
        {
            var mark = _groupMarks[i];
            if (mark != null)
                mark.UpdateGroup(TICKS_PER_GROUP_UPDATE);
        }
    }

    /// <summary>
    /// Gathers unique project ids page by page, pins them, prepends a pending launch project,
    /// prefetches thumbnails, and hands the ids to the graph data store.
    /// </summary>
    private async UniTaskVoid LoadGraphProjects()
    {
        if (_isDestroyed)
            return;

        // Cancels any earlier load. The new source cancels itself after _graphQueryTimeoutMs,
        // which bounds every await below.
        _graphLoadCts?.Cancel();
        _graphLoadCts?.Dispose();
        _graphLoadCts = new System.Threading.CancellationTokenSource(_graphQueryTimeoutMs);
        var token = _graphLoadCts.Token;

        isProjectsLoadingSuccesful = false;
        _areAllProjectsLoaded = false;

        // Unpins the previous graph's ids before re-pinning, so ids dropped from the new result do
        // not stay pinned.
        _projectsRepository.UnpinMany(_pinnedGraphIds);
        _pinnedGraphIds.Clear();

        try
        {
            var allIds = new List<string>(256);
            // The comparison ignores case, so "Abc" and "abc" count once and the first spelling
            // seen is kept.
            var dedupe = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            int page = 0;
            do
            {
                token.ThrowIfCancellationRequested();

                // With a page size of 10 and load-all off, one query fetches page 0 with limit 10
                // and the loop ends. A page size of 0 still queries with limit 1, and because the
                // count then reaches 0 after the first id, only one id is kept.
                var query = new ProjectQuery(
                    searchText: "",
                    sortType: _graphSort,
                    limit: Mathf.Max(1, _graphPageSize),
                    page: page,
                    kind: ProjectKind.Projects
                );

                ProjectQueryResult result = await _projectsQueryService.Query(query, allowCache: true, token);
                token.ThrowIfCancellationRequested();

                var ids = result.ProjectIds;
                // A null or empty page ends paging.
                if (ids == null || ids.Length == 0)
                    break;

                for (int i = 0; i < ids.Length; i++)
                {
                    var id = ids[i];
                    if (string.IsNullOrWhiteSpace(id))
                        continue;

                    if (!dedupe.Add(id))
                        continue;

                    allIds.Add(id);
                    _projectsRepository.Pin(id);
                    _pinnedGraphIds.Add(id);

                    // This break leaves only the inner loop; the check after it ends the outer
                    // loop when only one page is wanted.
                    if (!_graphLoadAllPages && allIds.Count >= _graphPageSize)
                        break;
                }

                if (!_graphLoadAllPages)
                    break;

                page++;
            }
            while (page <= 10000);

            // A project waiting to be launched is fetched and put first, so it is in the graph
            // even when it is not on the loaded pages. Any failure here, including cancellation or
            // timeout, is caught and logged, and the ids gathered so far are still published.
            var pending = NormalizeProjectId(_appState != null ? _appState.ProjectIDToLaunch : "");
            if (!string.IsNullOrWhiteSpace(pending) && !dedupe.Contains(pending))
            {
                try
                {
                    await _projectsQueryService.EnsureProjectById(pending, token, forceRefresh: true);
                    token.ThrowIfCancellationRequested();

                    dedupe.Add(pending);
                    allIds.Insert(0, pending);

                    _projectsRepository.Pin(pending);
                    if (!_pinnedGraphIds.Contains(pending))
                        _pinnedGraphIds.Add(pending);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }

            // Thumbnail requests start before the result is published.
            PrefetchGraphThumbnails(allIds);
            _graphDataStore.SetResult(new ProjectQueryResult(allIds.ToArray(), allIds.Count));
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            _graphDataStore.ClearData();
        }
    }

    /// <summary>
    /// Requests thumbnails only for ids that are found in the repository, still need a thumbnail
    /// and have a URL. The calls are not awaited, and they share _thumbsCts, which OnDestroy
    /// cancels.
    /// </summary>
    private void PrefetchGraphThumbnails(IReadOnlyList<string> ids)
    {
        if (_thumbnailService == null || ids == null || ids.Count == 0 || _thumbsCts == null)
            return;

        var token = _thumbsCts.Token;

        for (int i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            if (string.IsNullOrWhiteSpace(id))
                continue;

            if (!_projectsRepository.TryGet(id, out var desc) || desc == null)
                continue;

            if (!desc.NeedsThumbnail)
                continue;

            if (string.IsNullOrWhiteSpace(desc.ThumbnailUrl))
                continue;

            _thumbnailService.EnsureThumbnail(id, desc.ThumbnailUrl, useDiskCache: true, token);
        }
    }

    /// <summary>
    /// The order matters. The old marks are destroyed and the lists cleared before new marks are
    /// placed, so spacing ignores stale marks. The data is grouped before BuildGraph because
    /// CreateGroupMark reads _dataByMainTag[tag].
    /// </summary>
    private void OnGraphDataUpdated(GraphProjectsDataStore store)
    {
        if (_isDestroyed)
            return;

        ClearForReset();
        SortDataFromRepository(store.ProjectIds);
        BuildGraph();

        // Only orbit mode uses sparse directions; every other mode, including both line modes,
        // uses outward targets from the centre.
        if (_linksMode == GraphLinksMode.NoLines_OrbitAroundGroup)
            ApplySparseTargets();
        else
            ApplyOutwardTargets();

        _areAllProjectsLoaded = true;
        isProjectsLoadingSuccesful = true;
        _isGraphBuilt = true;

        // The graph is built even when hidden, and the reveal and centring then wait for
        // OnTabSelected.
        bool graphSelected = _hubTabsController == null || _hubTabsController.CurrentTab == TabSelected.Graph;
        SetMarksRootActive(graphSelected);

        if (graphSelected)
        {
            PlayRevealAnimation();
            FocusGraphCenterOnce();
        }

        if (_appState != null && !string.IsNullOrWhiteSpace(_appState.ProjectIDToLaunch) && !_appState.isCurrentProjectFocusProcessed)
            FocusProjectExternalNextFrame(_appState.ProjectIDToLaunch).Forget();
    }

    /// <summary>
    /// Waits until the last post-late-update of the frame, so this frame's updates run before the
    /// focus. A pending target in ProjectTargetService, when one can be resolved, takes priority
    /// over the given id.
    /// </summary>
    private async UniTaskVoid FocusProjectExternalNextFrame(string projectId)
    {
        await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
        if (_isDestroyed)
            return;

        if (ServiceLocator.TryResolve(out ProjectTargetService targets) && targets.HasPendingTarget())
            targets.TryApplyPendingTarget();
        else
            FocusProjectExternal(projectId);
    }

    public void FocusProject(string projectIdOrUrl)
    {
        TryFocusProjectInGraph(projectIdOrUrl);
    }

    public void FocusProjectExternal(string projectIdOrUrl)
    {
        TryFocusProjectExternal(projectIdOrUrl);
    }

    /// <summary>
    /// Returns true only when the graph tab is current, the graph is built and a mark is registered
    /// under the normalised id. It does not touch AppState.
    /// </summary>
    public bool TryFocusProjectInGraph(string projectIdOrUrl)
    {
        var normalized = NormalizeProjectId(projectIdOrUrl);
        if (string.IsNullOrWhiteSpace(normalized))
            return false;

        if (_hubTabsController != null && _hubTabsController.CurrentTab != TabSelected.Graph)
            return false;

        if (!_areAllProjectsLoaded || !_isGraphBuilt)
            return false;

        if (_projectIdToMark.TryGetValue(normalized, out var mark) && mark != null)
        {
            mark.Select(isDirectSelect: false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Records the request in AppState before any check, so it survives a tab switch or a rebuild.
    /// The request is cleared only after a mark has been selected.
    /// </summary>
    public bool TryFocusProjectExternal(string projectIdOrUrl)
    {
        var normalized = NormalizeProjectId(projectIdOrUrl);
        if (string.IsNullOrWhiteSpace(normalized))
            return false;

        if (_appState != null)
        {
            _appState.ProjectIDToLaunch = normalized;
            _appState.isCurrentProjectFocusProcessed = false;
        }

        // Returns false after asking for the graph tab. The stored request is picked up by
        // OnTabSelected once the graph tab becomes current.
        if (_hubTabsController != null && _hubTabsController.CurrentTab != TabSelected.Graph)
        {
            RequestGraphTabSelection();
            return false;
        }

        if (!_areAllProjectsLoaded || !_isGraphBuilt)
            return false;

        bool focused = TryFocusProjectInGraph(normalized);
        if (focused)
        {
            if (_appState != null)
            {
                _appState.isCurrentProjectFocusProcessed = true;
                _appState.ProjectIDToLaunch = "";
            }

            return true;
        }

        EnsureProjectVisibleInGraphAndFocus(normalized).Forget();
        return false;
    }

    /// <summary>
    /// Fetches the project with a 7-second timeout, pins it, adds it to the front of the store's
    /// ids, and tries to select its mark after the frame ends.
    /// </summary>
    private async UniTaskVoid EnsureProjectVisibleInGraphAndFocus(string projectId)
    {
        if (_isDestroyed || string.IsNullOrWhiteSpace(projectId))
            return;

        _focusEnsureCts?.Cancel();
        _focusEnsureCts?.Dispose();
        _focusEnsureCts = new System.Threading.CancellationTokenSource(7000);
        var token = _focusEnsureCts.Token;

        try
        {
            await _projectsQueryService.EnsureProjectById(projectId, token, forceRefresh: true);
            token.ThrowIfCancellationRequested();

            _projectsRepository.Pin(projectId);

            if (!_pinnedGraphIds.Contains(projectId))
                _pinnedGraphIds.Add(projectId);

            bool changed = _graphDataStore.EnsureContains(projectId, preferFront: true);
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
            if (_isDestroyed)
                return;

            if (_projectIdToMark.TryGetValue(projectId, out var mark) && mark != null)
            {
                mark.Select(isDirectSelect: false);

                if (_appState != null)
                {
                    _appState.isCurrentProjectFocusProcessed = true;
                    _appState.ProjectIDToLaunch = "";
                }
            }
            else
            {
                if (!changed && _appState != null)
                {
                    _appState.isCurrentProjectFocusProcessed = false;
                    _appState.ProjectIDToLaunch = projectId;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            if (_appState != null)
            {
                _appState.isCurrentProjectFocusProcessed = false;
                _appState.ProjectIDToLaunch = projectId;
            }
        }
    }

    private void RequestGraphTabSelection()
    {
        if (_hubTabsController == null)
            return;

        if (_hubTabsController.CurrentTab == TabSelected.Graph)
            return;

        _hubTabsController.SelectGraphTab();
    }

    /// <summary>
    /// Aims the camera at the mean position of the group marks; for example, marks at (10,0,0) and
    /// (0,10,0) give (5,5,0). The flag is set only when a mark exists, and ClearForReset clears it,
    /// so each rebuild centres once.
    /// </summary>
    private void FocusGraphCenterOnce()
    {
        if (_initialCameraFocused)
            return;

        if (_hubTabsController != null && _hubTabsController.CurrentTab != TabSelected.Graph)
            return;

        var navigator = ServiceLocator.Resolve<Navigator>();
        if (navigator == null)
            return;

        Vector3 center = Vector3.zero;
        int count = 0;

        for (int i = 0; i < _groupMarks.Count; i++)
        {
            if (_groupMarks[i] == null)
                continue;

            center += _groupMarks[i].Position;
            count++;
        }

        if (count == 0)
            return;

        var root = center / count;
        navigator.SetGraphRoot(root);
        navigator.FocusOnWorldPoint(root);
        _initialCameraFocused = true;
    }

    /// <summary>
    /// Kills any running tween first so two tweens never drive the scale at once, then eases the
    /// root from the start scale to 1 with OutCubic.
    /// </summary>
    private void PlayRevealAnimation()
    {
        if (_marksRoot == null)
            return;

        if (_hubTabsController != null && _hubTabsController.CurrentTab != TabSelected.Graph)
            return;

        _revealTween?.Kill();
        _marksRoot.localScale = Vector3.one * _revealStartScale;

        _revealTween = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_marksRoot.DOScale(1f, Mathf.Max(0.01f, _revealDuration)).SetEase(Ease.OutCubic))
            .Play();
    }

    public enum GraphLinksMode
    {
        Lines_All,
        Lines_SingleConnection,
        NoLines_OutwardTargets,
        NoLines_OrbitAroundGroup
    }

    /// <summary>
    /// Creates one group mark per tag in dictionary key order. graphDict serves as an adjacency
    /// list that stops the same pair from being linked twice.
    /// </summary>
    private void BuildGraph()
    {
        var graphDict = new Dictionary<GroupMark, List<GroupMark>>();

        foreach (var tag in _dataByMainTag.Keys)
            CreateGroupMark(graphDict, tag);

        if (!ShouldDrawLines)
            return;

        // Tries every ordered pair. Self pairs and reverse duplicates are rejected by
        // DrawLinesBetweenGroups, and pairs beyond the max distance are skipped, so the result
        // need not be connected.
        if (_linksMode == GraphLinksMode.Lines_All)
        {
            for (int i = 0; i < _depMarks.Count; i++)
            {
                for (int j = 0; j < _depMarks.Count; j++)
                    DrawLinesBetweenGroups(graphDict, _depMarks[i], _depMarks[j]);
            }

            return;
        }

        if (_linksMode == GraphLinksMode.Lines_SingleConnection)
            DrawMinimumSpanningTreeLines(graphDict);
    }

    /// <summary>
    /// Kruskal's algorithm: candidate pairs are sorted by distance, and the disjoint set accepts
    /// only pairs that join two separate components, giving at most validCount - 1 lines.
    /// </summary>
    private void DrawMinimumSpanningTreeLines(Dictionary<GroupMark, List<GroupMark>> graphDict)
    {
        int n = _depMarks.Count;
        if (n <= 1)
            return;

        // Maps each mark to its index in _depMarks. The disjoint set is sized n, and the slots of
        // null entries are never used.
        var indexByMark = new Dictionary<GroupMark, int>(n);
        for (int i = 0; i < n; i++)
        {
            var mark = _depMarks[i];
            if (mark == null)
                continue;

            if (!indexByMark.ContainsKey(mark))
                indexByMark.Add(mark, i);
        }

        int validCount = indexByMark.Count;
        if (validCount <= 1)
            return;

        // Capacity n(n-1)/2, at least 8; for example, 5 marks give 10 pairs.
        var candidates = new List<LinkCandidate>(Mathf.Max(8, (validCount * (validCount - 1)) / 2));

        for (int i = 0; i < n; i++)
        {
            var a = _depMarks[i];
            if (a == null)
                continue;

            for (int j = i + 1; j < n; j++)
            {
                var b = _depMarks[j];
                if (b == null)
                    continue;

                // Marks closer than 0.0001 get no candidate, so they cannot be joined and the
                // required count may not be reached.
                var d = (a.Position - b.Position).magnitude;
                if (d <= 0.0001f)
                    continue;

                candidates.Add(new LinkCandidate
                {
                    A = a,
                    B = b,
                    Dist = d
                });
            }
        }

        if (candidates.Count == 0)
            return;

        candidates.Sort((x, y) => x.Dist.CompareTo(y.Dist));

        int required = Mathf.Max(0, validCount - 1);
        if (required == 0)
            return;

        var dsu = new DisjointSet(n);
        int addedCount = 0;

        float max = Mathf.Max(0.01f, _maxDistanceForLineConnection);

        // First pass: shortest pairs within the max distance. Since the list is sorted, the first
        // pair over the limit ends the pass.
        for (int i = 0; i < candidates.Count && addedCount < required; i++)
        {
            var c = candidates[i];
            if (c.A == null || c.B == null)
                continue;

            if (c.Dist > max)
                break;

            int a = indexByMark[c.A];
            int b = indexByMark[c.B];

            if (!dsu.Union(a, b))
                continue;

            DrawLinesBetweenGroups(graphDict, c.A, c.B);
            addedCount++;
        }

        // Second pass ignores the limit to join leftover components. For example, with A and B 4
        // apart, C 150 from both and a max of 100, the first pass links A and B and stops at 150;
        // here A–B is skipped as already joined and A–C is drawn.
        if (addedCount < required)
        {
            for (int i = 0; i < candidates.Count && addedCount < required; i++)
            {
                var c = candidates[i];
                if (c.A == null || c.B == null)
                    continue;

                int a = indexByMark[c.A];
                int b = indexByMark[c.B];

                if (!dsu.Union(a, b))
                    continue;

                DrawLinesBetweenGroups(graphDict, c.A, c.B, ignoreMaxDistance: true);
                addedCount++;
            }
        }
    }
    /// <summary>
    /// Sets the navigator root to the mean of the marks and passes the same centre to each mark's
    /// outward targets.
    /// </summary>
    private void ApplyOutwardTargets()
    {
        if (_groupMarks.Count == 0)
            return;

        Vector3 center = Vector3.zero;
        int count = 0;

        for (int i = 0; i < _groupMarks.Count; i++)
        {
            if (_groupMarks[i] == null)
                continue;

            center += _groupMarks[i].Position;
            count++;
        }

        if (count == 0)
            return;

        center /= count;

        var navigator = ServiceLocator.Resolve<Navigator>();
        if (navigator != null)
            navigator.SetGraphRoot(center);

        for (int i = 0; i < _groupMarks.Count; i++)
        {
            var mark = _groupMarks[i];
            if (mark == null)
                continue;

            mark.SetOutwardUnfoldTargets(center);
        }
    }

    /// <summary>
    /// Gives each mark a unit direction away from the centre. A mark at the centre falls back to
    /// its own position from the origin, or else a random unit vector, so it is never a zero
    /// vector.
    /// </summary>
    private void ApplySparseTargets()
    {
        if (_groupMarks.Count == 0)
            return;

        Vector3 center = Vector3.zero;
        int count = 0;

        for (int i = 0; i < _groupMarks.Count; i++)
        {
            if (_groupMarks[i] == null)
                continue;

            center += _groupMarks[i].Position;
            count++;
        }

        if (count == 0)
            return;

        center /= count;

        var navigator = ServiceLocator.Resolve<Navigator>();
        if (navigator != null)
            navigator.SetGraphRoot(center);

        for (int i = 0; i < _groupMarks.Count; i++)
        {
            var mark = _groupMarks[i];
            if (mark == null)
                continue;

            var dir = mark.Position - center;
            if (dir.sqrMagnitude < 0.0001f)
                dir = mark.Position.sqrMagnitude > 0.0001f ? mark.Position : UnityEngine.Random.onUnitSphere;

            mark.SetSparseUnfoldTargets(dir.normalized);
        }
    }

    /// <summary>
    /// Groups descriptions by MainTag and sends a blank tag to "Other". Ids missing from the
    /// repository are dropped, and the order within each tag follows projectIds.
    /// </summary>
    private void SortDataFromRepository(IReadOnlyList<string> projectIds)
    {
        _dataByMainTag.Clear();

        if (projectIds == null || projectIds.Count == 0)
            return;

        for (int i = 0; i < projectIds.Count; i++)
        {
            var id = projectIds[i];
            if (string.IsNullOrWhiteSpace(id))
                continue;

            if (!_projectsRepository.TryGet(id, out var desc) || desc == null)
                continue;

            string tag = string.IsNullOrWhiteSpace(desc.MainTag) ? "Other" : desc.MainTag;

            if (!_dataByMainTag.TryGetValue(tag, out var list))
            {
                list = new List<ProjectDescription>();
                _dataByMainTag.Add(tag, list);
            }

            list.Add(desc);
        }
    }

    /// <summary>
    /// GetFreePosition checks _depMarks, so each new mark is spaced from the ones already created.
    /// Registering in graphDict lets the mark take part in linking.
    /// </summary>
    private void CreateGroupMark(Dictionary<GroupMark, List<GroupMark>> graphDict, string tag)
    {
        var pos = GetFreePosition();
        var groupMark = Instantiate(_groupMarkPrefab, pos, Quaternion.identity, _marksRoot);
        groupMark.name = "GroupMark_" + tag;

        groupMark.Init(_outlineService, null, _mainCamera, _dataByMainTag[tag], _visualizer.GetColor(tag));

        graphDict[groupMark] = new List<GroupMark>();
        _depMarks.Add(groupMark);

        _groupMarks.Add(groupMark);
    }

    /// <summary>
    /// Rejects null, self and unknown marks as well as pairs already linked, then records the link
    /// in both directions and spawns a line coloured by each end's tag.
    /// </summary>
    private void DrawLinesBetweenGroups(
        Dictionary<GroupMark, List<GroupMark>> graphDict,
        GroupMark start,
        GroupMark end,
        bool ignoreMaxDistance = false)
    {
        if (start == null || end == null || start == end)
            return;

        if (!graphDict.ContainsKey(start) || !graphDict.ContainsKey(end))
            return;

        if (graphDict[start].Contains(end))
            return;

        var distance = Vector3.Distance(start.Position, end.Position);
        if (!ignoreMaxDistance && distance > _maxDistanceForLineConnection)
            return;

        graphDict[start].Add(end);
        graphDict[end].Add(start);

        var lr = Instantiate(_linePrefab, start.Position, Quaternion.identity, _marksRoot);
        lr.gameObject.AddComponent<PerspectiveLineRenderer>().Init(0.15f, 0.01f, 0.35f, _mainCamera);

        start.DrawLines(end, lr, _visualizer.GetColor(start.departmentTag), _visualizer.GetColor(end.departmentTag));
    }

    /// <summary>
    /// A later registration for the same id replaces the earlier mark.
    /// </summary>
    public void RegisterProjectMark(string projectId, ProjectMark mark)
    {
        if (string.IsNullOrWhiteSpace(projectId) || mark == null)
            return;

        if (!_projectIdToMark.ContainsKey(projectId))
        {
            _projectIdToMark.Add(projectId, mark);
            return;
        }

        _projectIdToMark[projectId] = mark;
    }

    /// <summary>
    /// Reservoir sampling in a single pass: the k-th eligible mark replaces the choice with
    /// probability 1/k. With 3 eligible marks, the first is kept with (1/2)(2/3) = 1/3.
    /// </summary>
    public bool TryGetRandomProjectMark(ProjectMark excludeA, ProjectMark excludeB, ProjectMark excludeC, out ProjectMark picked)
    {
        picked = null;

        if (_projectIdToMark.Count == 0)
            return false;

        int candidates = 0;
        ProjectMark chosen = null;

        foreach (var kv in _projectIdToMark)
        {
            var m = kv.Value;
            if (m == null)
                continue;

            if (!m.gameObject.activeInHierarchy)
                continue;

            if (m == excludeA || m == excludeB || m == excludeC)
                continue;

            candidates++;

            if (UnityEngine.Random.Range(0, candidates) == 0)
                chosen = m;
        }

        picked = chosen;
        return picked != null;
    }

    /// <summary>
    /// Samples points on the sphere's surface up to 500 times. If none passes IsValid, the last
    /// sample is returned anyway.
    /// </summary>
    private Vector3 GetFreePosition()
    {
        Vector3 pos;
        int tries = 0;
        float radius = Mathf.Max(0.01f, _searchForNewMarkRadius);

        do
        {
            pos = UnityEngine.Random.onUnitSphere * radius;
            tries++;
        }
        while (!IsValid(pos) && tries < 500);

        return pos;
    }

    /// <summary>
    /// Compares squared distances with the squared minimum to avoid square roots.
    /// </summary>
    private bool IsValid(Vector3 pos)
    {
        float min = Mathf.Max(0.01f, _minDepMarkSpawnDistance);
        float minSqr = min * min;

        for (int i = 0; i < _depMarks.Count; i++)
        {
            var mark = _depMarks[i];
            if (mark == null)
                continue;

            if ((mark.Position - pos).sqrMagnitude < minSqr)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Destroys every child of the root, marks and lines alike, walking backwards by index. The
    /// lists are cleared so nothing below touches marks that are being destroyed.
    /// </summary>
    private void ClearForReset()
    {
        _dataByMainTag.Clear();
        _projectIdToMark.Clear();

        _areAllProjectsLoaded = false;
        _initialCameraFocused = false;
        _isGraphBuilt = false;

        if (_marksRoot != null)
        {
            for (int i = _marksRoot.childCount - 1; i >= 0; i--)
                Destroy(_marksRoot.GetChild(i).gameObject);
        }

        _depMarks.Clear();
        _groupMarks.Clear();
    }

    /// <summary>
    /// The flag stops pending async continuations; each source is then cancelled and disposed, the
    /// pins are released and the event handlers are removed.
    /// </summary>
    private void OnDestroy()
    {
        _isDestroyed = true;

        _revealTween?.Kill();

        _graphLoadCts?.Cancel();
        _graphLoadCts?.Dispose();
        _graphLoadCts = null;

        _thumbsCts?.Cancel();
        _thumbsCts?.Dispose();
        _thumbsCts = null;

        _focusEnsureCts?.Cancel();
        _focusEnsureCts?.Dispose();
        _focusEnsureCts = null;

        if (_projectsRepository != null)
            _projectsRepository.UnpinMany(_pinnedGraphIds);

        if (_hubTabsController != null)
            _hubTabsController.OnTabSelected -= OnTabSelected;

        if (_graphDataStore != null)
            _graphDataStore.DataUpdated -= OnGraphDataUpdated;
    }

    /// <summary>
    /// Keeps the text after the last slash: " projects/abc123 " becomes "abc123". With a trailing
    /// slash, as in "projects/abc123/", the trimmed string is returned unchanged.
    /// </summary>
    private string NormalizeProjectId(string projectIdOrUrl)
    {
        if (string.IsNullOrWhiteSpace(projectIdOrUrl))
            return "";

        var s = projectIdOrUrl.Trim();
        var idx = s.LastIndexOf('/');
        if (idx >= 0 && idx < s.Length - 1)
            s = s.Substring(idx + 1);

        return s.Trim();
    }

    private struct LinkCandidate
    {
        public GroupMark A;
        public GroupMark B;
        public float Dist;
    }

    /// <summary>
    /// Union-find with union by rank and path halving. Rank grows only when two equal-rank roots
    /// merge, so it stays near log2 n.
    /// </summary>
    private sealed class DisjointSet
    {
        private readonly int[] _p;
        private readonly byte[] _r;

        public DisjointSet(int n)
        {
            _p = new int[n];
            _r = new byte[n];

            for (int i = 0; i < n; i++)
                _p[i] = i;
        }

        /// <summary>
        /// Path halving points each visited node at its grandparent, which shortens later searches.
        /// </summary>
        public int Find(int x)
        {
            while (_p[x] != x)
            {
                _p[x] = _p[_p[x]];
                x = _p[x];
            }

            return x;
        }

        /// <summary>
        /// Returns false when both are already in one set; DrawMinimumSpanningTreeLines relies on
        /// this to skip pairs that would close a cycle.
        /// </summary>
        public bool Union(int a, int b)
        {
            int ra = Find(a);
            int rb = Find(b);
            if (ra == rb)
                return false;

            byte rra = _r[ra];
            byte rrb = _r[rb];

            if (rra < rrb)
                _p[ra] = rb;
            else if (rra > rrb)
                _p[rb] = ra;
            else
            {
                _p[rb] = ra;
                _r[ra] = (byte)(rra + 1);
            }

            return true;
        }
    }
}
