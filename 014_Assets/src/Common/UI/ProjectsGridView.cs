/*
 * Shows a scrollable grid of project cards that fetches results page by page as the user scrolls,
 * filtered by a search string, a sort order and a project kind. Each change of search, sort or
 * kind, and the first showing, starts a new query session: paging state is reset and the grid is
 * cleared. Then either a cached id list for the same query signature is replayed, or the first
 * page is requested through the query controller into the data store. Page loads append only
 * unseen ids as cards, retry with growing delays, and keep loading while the content is too short
 * to scroll. Scrolling and layout changes schedule a throttled pass that turns card thumbnails on
 * or off by their distance from the viewport, and the shared session counter lets late async
 * results be dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using PelreVik;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ProjectsGridView : MonoBehaviour
{
    [Header("Grid")]
    [SerializeField] private ProjectsGridController _grid;
    // Drives the page size from the screen: grid columns x rows.
    [SerializeField] private ProjectsGridResponsiveLayout _layout;

    [Header("Scroll (required for infinite scroll)")]
    [SerializeField] private ScrollRect _scrollRect;

    [Header("Loading UI")]
    [SerializeField] private CanvasGroup _loadingPanel;

    [Header("Legacy Pagination (unused now)")]
    [SerializeField] private Transform _pagesRoot;
    [SerializeField] private ProjectPageButtonUI _pageButtonPrefab;

    [Header("Search")]
    [SerializeField] private TMP_InputField _searchInput;
    [SerializeField] private Button _searchButton;
    [SerializeField] private Button _clearSearchButton;

    [Header("Sorting")]
    [SerializeField] private LocalizedRowButtonsChoicePicker _sortChoice;

    [Header("Sorting Localization")]
    [SerializeField] private LocalizedString _sortViewsLabel;
    [SerializeField] private LocalizedString _sortLikesLabel;

    [Tooltip("The smallest page; the real size is columns x rows of the screen (see ProjectsGridResponsiveLayout).")]
    [SerializeField, Min(1)] private int _projectsPerPage = 10;

    /// <summary>
    /// Normalized vertical scroll position (1 is the top, 0 the bottom) at or below which the next
    /// page is requested; 0.02 means within the last 2% of the scrollable range.
    /// </summary>
    [SerializeField, Range(0.001f, 0.2f)] private float _loadMoreThreshold = 0.02f;
    /// <summary>
    /// ShowLoading clamps this to at least 0.01 s, and at 0.02 s or less the panel appears at once
    /// with no fade.
    /// </summary>
    [SerializeField, Min(0.01f)] private float _loadingFadeDuration = 0.12f;

    /// <summary>
    /// Highlighted one at a time by a looping sequence; null entries are skipped, and an array with
    /// no usable image runs no animation.
    /// </summary>
    [SerializeField] private Image[] _loadingImages = new Image[3];
    [SerializeField] private Color _loadingNormalColor = Color.white;
    [SerializeField] private Color _loadingSelectedColor = Color.white;
    [SerializeField, Min(0.01f)] private float _loadingNormalScale = 1f;
    [SerializeField, Min(0.01f)] private float _loadingSelectedScale = 1.2f;
    [SerializeField, Min(0.01f)] private float _loadingStepDuration = 0.25f;

    [Header("Thumbnail Culling")]
    [SerializeField, Min(0f)] private float _thumbCullPaddingPx = 250f;

    [Tooltip("Smallest gap between two thumbnail visibility passes while the grid scrolls (a throttle: the first pass runs at once, later ones at most this often). Values under 60 are treated as 60.")]
    [SerializeField, Range(0, 200)] private int _thumbCullDebounceMs = 60;

    [Header("Sorting Keys")]
    [SerializeField] private string _sortViewsKey = "Views";
    [SerializeField] private string _sortLikesKey = "Likes";
    [SerializeField] private string _sortDateKey = "Date";

    [Header("Query")]
    [SerializeField] private int _queryTimeoutMs = 8000;

    [Header("Caching")]
    [SerializeField, Min(5f)] private float _datasetCacheTtlSeconds = 300f;

    [Header("Kind filter")]
    [Tooltip("The World / Model switch. All = worlds + uploaded 3D models in one list, or either side alone.")]
    [SerializeField] private ProjectKindFilter _kindToggles;
    /// <summary>
    /// Read from the toggles in Init and kept in step by OnKindChanged; it is part of every query
    /// and cache signature.
    /// </summary>
    [SerializeField] private ProjectKind _kindFilter;

    /// <summary>
    /// Cache key for a result list. The search is trimmed and lowercased, so "Tree " and "tree"
    /// share an entry, and the limit is at least 1. Because the page size is part of the key, a
    /// layout with a different column and row count misses entries cached under the old size.
    /// </summary>
    private struct QuerySig : IEquatable<QuerySig>
    {
        public readonly string Search;
        public readonly ProjectSortType Sort;
        public readonly int Limit;
        public readonly ProjectKind Kind;

        public QuerySig(string search, ProjectSortType sort, int limit, ProjectKind kind)
        {
            Search = (search ?? "").Trim().ToLowerInvariant();
            Sort = sort;
            Limit = Mathf.Max(1, limit);
            Kind = kind;
        }

        public bool Equals(QuerySig other) => Search == other.Search && Sort == other.Sort && Limit == other.Limit && Kind == other.Kind;
        public override bool Equals(object obj) => obj is QuerySig s && Equals(s);
        /// <summary>
        /// Folds all four fields with the 17/31 pattern, matching Equals field for field; unchecked
        /// lets the multiplication wrap on overflow.
        /// </summary>
        public override int GetHashCode() => unchecked((((17 * 31) + (Search != null ? Search.GetHashCode() : 0)) * 31 + (int)Sort) * 31 + Limit) * 31 + (int)Kind;
    }

    /// <summary>
    /// Snapshot of one query's paging state; NextPage and AllLoaded let a replayed list resume
    /// loading where it stopped.
    /// </summary>
    private struct CachedDataset
    {
        public List<string> Ids;
        public int TotalCount;
        public int NextPage;
        public bool AllLoaded;
        public DateTime Utc;
    }

    /// <summary>
    /// Static, so cached lists outlive disable and re-enable and are shared by every instance of
    /// this class.
    /// </summary>
    private static readonly Dictionary<QuerySig, CachedDataset> _datasetCache = new Dictionary<QuerySig, CachedDataset>();

    private ProjectsViewQueryController _queryController;
    private ProjectsRepository _projectsRepository;
    private ProjectsDataStore _dataStore;

    private const string ViewId = "ProjectsGridView";
    /// <summary>
    /// Ids in arrival order; always updated together with _loadedSet, which rejects duplicates with
    /// ordinal comparison.
    /// </summary>
    private readonly List<string> _loadedIds = new List<string>();
    private readonly HashSet<string> _loadedSet = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Each card created for the current query; the cull pass drops entries whose card object has
    /// been destroyed.
    /// </summary>
    private readonly List<ProjectCardUIGrid> _visibleThumbCards = new List<ProjectCardUIGrid>();

    private bool _isInited;
    private bool _isLoading;
    private bool _allLoaded;
    /// <summary>
    /// Incremented by each StartNewQuery; async loads capture it and, once it has moved on, discard
    /// their results and leave the loading flags alone.
    /// </summary>
    private int _querySession;
    /// <summary>
    /// Zero-based index of the next page to request.
    /// </summary>
    private int _nextPage;
    private int _totalCount;
    private int _pageSize;
    private string _currentSearch = "";
    private ProjectSortType _currentSort;
    /// <summary>
    /// Cap on consecutive retries; with the delay growing 1 s per attempt, six retries wait
    /// 1+2+3+4+5+6 = 21 s in total.
    /// </summary>
    private const int MaxLoadRetries = 6;
    private int _loadRetries;

    private string _viewsText;
    private string _likesText;
    private Tween _loadingTween;
    private Sequence _loadingImagesSequence;

    private CancellationTokenSource _thumbCullCts;
    private ProjectThumbnailService _thumbnailService;

    /// <summary>
    /// Starts at negative infinity so the first ScheduleThumbCull runs its pass immediately.
    /// </summary>
    private float _lastCullAt = float.NegativeInfinity;
    /// <summary>
    /// True while a delayed pass is pending; further schedule requests are ignored until it runs or
    /// is cancelled.
    /// </summary>
    private bool _cullQueued;

    /// <summary>
    /// Scroll visibility seen in the previous LateUpdate, used to react only when the grid becomes
    /// visible; it starts false, so the first visible frame counts as a change.
    /// </summary>
    private bool _wasVisible;
    /// <summary>
    /// Last kept/total string, so the cull log line is written only when the count changes.
    /// </summary>
    private string _lastCullSummary;

    /// <summary>
    /// Resolves the services once and seeds the page size with the inspector minimum; the _isInited
    /// guard makes repeated calls from OnEnable do nothing.
    /// </summary>
    public void Init()
    {
        if (_isInited) return;

        _queryController = ServiceLocator.Resolve<ProjectsViewQueryController>();
        _projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
        _thumbnailService = ServiceLocator.Resolve<ProjectThumbnailService>();
        _dataStore = ServiceLocator.Resolve<ProjectsDataStore>();
        _pageSize = _projectsPerPage;

        if (_kindToggles != null)
            _kindFilter = _kindToggles.Kind;

        if (_sortChoice != null)
            _sortChoice.Init(null);

        _isInited = true;
    }

    private void OnEnable()
    {
        if (!_isInited) Init();

        // Paging is driven by scrolling, so the page-button strip stays hidden.
        if (_pagesRoot != null) _pagesRoot.gameObject.SetActive(false);

        // Starts the loading panel hidden and not blocking input, whatever state an earlier enable
        // left it in.
        if (_loadingPanel != null)
        {
            _loadingPanel.alpha = 0f;
            _loadingPanel.interactable = false;
            _loadingPanel.blocksRaycasts = false;
            _loadingPanel.gameObject.SetActive(false);
        }

        ResetLoadingImagesVisuals();

        if (_searchButton != null) _searchButton.onClick.AddListener(OnSearchClicked);
        if (_clearSearchButton != null) _clearSearchButton.onClick.AddListener(OnClearClicked);
        if (_searchInput != null)
        {
            _searchInput.onSubmit.AddListener(OnSearchSubmitted);
            _searchInput.onValueChanged.AddListener(OnSearchInputChanged);
        }

        if (_sortChoice != null) _sortChoice.OnChoiceSelected += OnSortChanged;
        if (_kindToggles != null) _kindToggles.Changed += OnKindChanged;
        if (_layout != null) _layout.LayoutChanged += OnGridLayoutChanged;
        if (_scrollRect != null) _scrollRect.onValueChanged.AddListener(OnScrollChanged);

        if (_sortViewsLabel != null) _sortViewsLabel.StringChanged += OnViewsLabelChanged;
        if (_sortLikesLabel != null) _sortLikesLabel.StringChanged += OnLikesLabelChanged;

        // Fallback labels until the localized strings report; RefreshString may replace them
        // through the StringChanged handlers subscribed above.
        _viewsText = "Views";
        _likesText = "Likes";

        if (_sortViewsLabel != null) _sortViewsLabel.RefreshString();
        if (_sortLikesLabel != null) _sortLikesLabel.RefreshString();

        UpdateSearchButtons();
        SyncSortPickerSelection();

        // Fire-and-forget: the first query starts a frame later, after the backend check.
        EnterViewStart().Forget();
    }

    private void OnDisable()
    {
        // Before Init nothing has been subscribed, so there is nothing to undo.
        if (!_isInited) return;

        _loadingTween?.Kill();
        _loadingTween = null;
        StopLoadingImagesAnimation();

        // Cancelling the pending delayed cull ends it quietly; its finally block clears
        // _cullQueued.
        _thumbCullCts?.Cancel();
        _thumbCullCts?.Dispose();
        _thumbCullCts = null;

        _queryController?.Cancel();

        if (_searchButton != null) _searchButton.onClick.RemoveAllListeners();
        if (_clearSearchButton != null) _clearSearchButton.onClick.RemoveAllListeners();
        if (_searchInput != null) { _searchInput.onSubmit.RemoveAllListeners(); _searchInput.onValueChanged.RemoveAllListeners(); }
        if (_sortChoice != null) _sortChoice.OnChoiceSelected -= OnSortChanged;
        if (_kindToggles != null) _kindToggles.Changed -= OnKindChanged;
        if (_layout != null) _layout.LayoutChanged -= OnGridLayoutChanged;
        if (_scrollRect != null) _scrollRect.onValueChanged.RemoveAllListeners();
        if (_sortViewsLabel != null) _sortViewsLabel.StringChanged -= OnViewsLabelChanged;
        if (_sortLikesLabel != null) _sortLikesLabel.StringChanged -= OnLikesLabelChanged;
    }

    private void OnViewsLabelChanged(string value) => _viewsText = value;
    private void OnLikesLabelChanged(string value) => _likesText = value;

    private void OnSearchInputChanged(string _) => UpdateSearchButtons();

    /// <summary>
    /// Search needs at least 3 non-blank characters, Clear needs any; for example "  ab " trims to
    /// length 2, so Search is disabled and Clear is enabled.
    /// </summary>
    private void UpdateSearchButtons()
    {
        if (_searchInput == null || _searchButton == null || _clearSearchButton == null)
            return;

        var len = _searchInput.text?.Trim().Length ?? 0;
        _searchButton.interactable = len >= 3;
        _clearSearchButton.interactable = len > 0;
    }

    private void OnSearchClicked()
    {
        ApplySearch(_searchInput != null ? _searchInput.text : "");
    }

    /// <summary>
    /// Enter applies the same 3-character minimum; a shorter submission is ignored rather than
    /// clearing the current search.
    /// </summary>
    private void OnSearchSubmitted(string text)
    {
        if (text != null && text.Trim().Length >= 3)
            ApplySearch(text);
    }

    private void OnClearClicked()
    {
        // SetTextWithoutNotify does not raise onValueChanged, so the buttons are refreshed
        // explicitly below.
        if (_searchInput != null)
            _searchInput.SetTextWithoutNotify("");

        _currentSearch = "";
        UpdateSearchButtons();
        StartNewQuery(userInitiated: true);
    }

    /// <summary>
    /// Text shorter than 3 characters after trimming becomes an empty search, which removes the
    /// text filter.
    /// </summary>
    private void ApplySearch(string text)
    {
        var t = text?.Trim() ?? "";
        _currentSearch = t.Length >= 3 ? t : "";
        StartNewQuery(userInitiated: true);
    }

    private void SyncSortPickerSelection()
    {
        if (_sortChoice == null) return;
        // Only two keys are shown: any sort other than Likes selects the views key, and a blank
        // key leaves the picker unchanged.
        var key = _currentSort == ProjectSortType.Likes ? _sortLikesKey : _sortViewsKey;
        if (string.IsNullOrWhiteSpace(key)) return;
        _sortChoice.SetValueWithoutNotify(key);
    }

    private void OnSortChanged(string key)
    {
        var searchType = ParseSortKey(key);
        // Picking the sort that is already active does not reset the list.
        if (searchType == _currentSort) return;
        _currentSort = searchType;
        StartNewQuery(userInitiated: true);
    }

    private void OnKindChanged(ProjectKind kind)
    {
        if (kind == _kindFilter) return;
        _kindFilter = kind;
        StartNewQuery(userInitiated: true);
    }

    /// <summary>
    /// A new column or row count changes card rects, so the layout is rebuilt before culling and
    /// the fill check measure sizes; the page size itself is recalculated only at the next query.
    /// </summary>
    private void OnGridLayoutChanged()
    {
        if (!_isInited || !isActiveAndEnabled) return;
        RebuildGridLayout();
        ScheduleThumbCull();

        if (!_isLoading && !_allLoaded)
            TryAutoLoadIfNotScrollable();
    }

    /// <summary>
    /// Any key containing "like" in any case, such as "Likes", maps to Likes; every other key maps
    /// to Views.
    /// </summary>
    private ProjectSortType ParseSortKey(string key)
    {
        return key.IndexOf("like", StringComparison.OrdinalIgnoreCase) >= 0
            ? ProjectSortType.Likes
            : ProjectSortType.Views; // default to Views (safe)
    }

    /// <summary>
    /// Waits one frame, shows the spinner, then waits for the backend for up to 20 s. The query
    /// starts even if that wait timed out, and enablement is rechecked after each await because the
    /// object may have been disabled meanwhile.
    /// </summary>
    private async UniTaskVoid EnterViewStart()
    {
        await UniTask.Yield();
        if (!isActiveAndEnabled) return;

        ShowLoading(true);
        await WaitForBackendReady(20f);
        if (!isActiveAndEnabled) return;

        StartNewQuery(userInitiated: false);
    }

    /// <summary>
    /// Counts unscaled frame time, so a zero time scale does not stall the timeout; the limit is at
    /// least 0.1 s, and on timeout the method simply returns.
    /// </summary>
    private async UniTask WaitForBackendReady(float timeoutSeconds)
    {
        var t = 0f;
        while (!RoomServiceWrapper.IsInitialized && t < Mathf.Max(0.1f, timeoutSeconds))
        {
            t += Time.unscaledDeltaTime;
            await UniTask.Yield(PlayerLoopTiming.Update);
        }
    }

    /// <summary>
    /// The order matters: cancel the running query, bump the session so late awaits discard their
    /// results, and reset paging. Clearing _isLoading lets the new load start even while the old
    /// task is still unwinding. Then the page size is recomputed, the grid is cleared and scrolled
    /// to the top, and the cache is tried before any fetch.
    /// </summary>
    private void StartNewQuery(bool userInitiated)
    {
        FrameStallLogger.Record(() => $"GridStartNewQuery user={userInitiated} search='{_currentSearch}' sort={_currentSort}");

        _queryController?.Cancel();

        _querySession++;
        _isLoading = false;
        _allLoaded = false;
        _nextPage = 0;
        _totalCount = 0;
        _loadRetries = 0;

        // Without a layout the page size is the inspector value; otherwise the layout returns it,
        // given that value.
        _pageSize = _layout != null ? _layout.RecommendedPageSize(_projectsPerPage) : _projectsPerPage;

        _loadedIds.Clear();
        _loadedSet.Clear();
        _visibleThumbCards.Clear();

        if (_grid != null) _grid.ClearGrid();
        if (_scrollRect != null) _scrollRect.verticalNormalizedPosition = 1f;

        // On a cache hit no request is sent, but loading may still continue if the replayed cards
        // do not fill the viewport.
        if (TryApplyCache())
        {
            ShowLoading(false);
            ScheduleThumbCull();
            if (!_allLoaded) TryAutoLoadIfNotScrollable();
            return;
        }

        LoadNextPage().Forget();
    }

    /// <summary>
    /// Rejects a missing, expired or empty entry, then rebuilds the ordered and de-duplicated lists
    /// from the cached ids, skipping blanks, and restores the paging state. It returns false if
    /// every id was blank; LoadNextPage then restarts at page 0 because nothing is loaded.
    /// </summary>
    private bool TryApplyCache()
    {
        if (_grid == null) return false;

        var sig = new QuerySig(_currentSearch, _currentSort, _pageSize, _kindFilter);
        if (!_datasetCache.TryGetValue(sig, out var c)) return false;

        // With a TTL of 300, an entry written 301 s ago is rejected.
        if ((DateTime.UtcNow - c.Utc).TotalSeconds > Mathf.Max(5f, _datasetCacheTtlSeconds))
            return false;

        if (c.Ids == null || c.Ids.Count == 0) return false;

        _loadedIds.Clear();
        _loadedSet.Clear();
        _visibleThumbCards.Clear();

        for (var i = 0; i < c.Ids.Count; i++)
        {
            var id = c.Ids[i];
            if (string.IsNullOrWhiteSpace(id)) continue;
            if (_loadedSet.Add(id)) _loadedIds.Add(id);
        }

        _totalCount = Mathf.Max(0, c.TotalCount);
        _nextPage = Mathf.Max(0, c.NextPage);
        _allLoaded = c.AllLoaded;

        _grid.ClearGrid();
        AppendCards(_loadedIds);

        return _loadedIds.Count > 0;
    }

    /// <summary>
    /// Each scroll movement can request the next page when near the bottom and idle, and always
    /// asks for a throttled cull.
    /// </summary>
    private void OnScrollChanged(Vector2 _)
    {
        if (!_isInited || _scrollRect == null) return;

        if (!_isLoading && !_allLoaded && IsNearBottom())
            LoadNextPage().Forget();

        ScheduleThumbCull();
    }

    private bool IsNearBottom()
    {
        // A grid without vertical scrolling never counts as near the bottom, so it relies on
        // TryAutoLoadIfNotScrollable to keep filling.
        if (_scrollRect == null || !_scrollRect.vertical) return false;
        return _scrollRect.verticalNormalizedPosition <= _loadMoreThreshold;
    }

    private async UniTaskVoid LoadNextPage()
    {
        // The _isLoading guard keeps scroll events, the fill check and retries from starting
        // overlapping loads.
        if (_isLoading || _allLoaded || _queryController == null) return;

        var session = _querySession;

        // With nothing loaded, paging restarts at 0; this covers a first page that came back empty
        // and advanced _nextPage to 1 before its retry.
        if (_nextPage > 0 && _loadedIds.Count == 0) _nextPage = 0;

        var page = _nextPage;
        var retry = false;

        _isLoading = true;
        FrameStallLogger.Record(() => $"GridLoadStart page={page} loaded={_loadedIds.Count}");
        ShowLoading(true);

        // Timing is recorded only for unfiltered lists; the endpoint key uses a 1-based page
        // number, page + 1.
        var debugTime = DebugRequestTime.IsEnabled && string.IsNullOrWhiteSpace(_currentSearch);
        var dbgKey = debugTime
            ? RoomServiceWrapper.BuildAvailableProjectsPagedEndpoint(page + 1, _pageSize, true, (int)_currentSort)
            : null;

        try
        {
            var query = new ProjectQuery(_currentSearch, _currentSort, _pageSize, page, _kindFilter);
            var request = new ProjectsQueryRequest(ViewId, query, ensureThumbnails: true, allowCache: true);

            var result = await _queryController.QueryToStore(_dataStore, request, _queryTimeoutMs);
            FrameStallLogger.Record(() => $"GridQueryReturned page={page} ids={result.ProjectIds?.Length ?? 0} total={result.TotalCount}");

            // A newer session owns the grid now, so these ids are discarded; the finally block
            // below also skips its cleanup.
            if (session != _querySession) return;

            var ids = result.ProjectIds ?? Array.Empty<string>();
            // The reported total never decreases within a session.
            _totalCount = Mathf.Max(_totalCount, result.TotalCount);

            var newlyAdded = new List<string>(ids.Length);
            for (var i = 0; i < ids.Length; i++)
            {
                var id = ids[i];
                if (string.IsNullOrWhiteSpace(id)) continue;
                if (_loadedSet.Add(id)) { _loadedIds.Add(id); newlyAdded.Add(id); }
            }

            if (newlyAdded.Count > 0) AppendCards(newlyAdded);

            var queryFailed = _queryController != null && _queryController.LastQueryFailed;
            // The page advances only on a successful query that returned ids, or on page 0 even if
            // empty; a failed query repeats the same page on retry.
            if (!queryFailed && (ids.Length > 0 || page == 0))
                _nextPage++;

            var firstEmpty = page == 0 && ids.Length == 0 && _loadedIds.Count == 0;
            // Retry when a failed query returned nothing, or when the first page was empty and
            // retries remain; any other outcome resets the retry counter.
            if ((queryFailed && ids.Length == 0) || (firstEmpty && _loadRetries < MaxLoadRetries))
            {
                retry = true;
            }
            else
            {
                _loadRetries = 0;
            }

            // Completion rules. With page size 12 and total 30: after pages 0 and 1 there are 24 <
            // 30 loaded, and page 2 brings 6 more, reaching 30, so loading is done. Without a
            // total, an empty successful page or a short page (fewer than 12 ids) also ends
            // loading.
            if (_totalCount > 0 && _loadedIds.Count >= _totalCount) _allLoaded = true;
            else if (ids.Length == 0 && !queryFailed && !retry) _allLoaded = true;
            else if (!retry && ids.Length < _pageSize) _allLoaded = true;

            // The snapshot is refreshed after every page, so reopening the same query resumes from
            // here.
            CacheCurrentDataset(page, ids.Length);

            // Waits until late in the frame before the fill check and the cull measure the
            // appended cards.
            await UniTask.Yield(PlayerLoopTiming.LastUpdate);

            if (debugTime && !string.IsNullOrWhiteSpace(dbgKey))
                DebugRequestTime.MarkShown(dbgKey, newlyAdded.Count);

            if (!_allLoaded) TryAutoLoadIfNotScrollable();

            ScheduleThumbCull();
        }
        catch (OperationCanceledException)
        {
            // A cancellation within the current session is retried; one caused by StartNewQuery
            // has already changed the session, so it is not.
            retry = session == _querySession;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            retry = session == _querySession;
        }
        finally
        {
            // Only the owning session clears the flags and spinner, so a newer session's loading
            // state is left untouched.
            if (session == _querySession)
            {
                _isLoading = false;
                ShowLoading(false);
            }
        }

        // Started after finally has cleared _isLoading; otherwise RetryLoad's final check would
        // always return early.
        if (retry) RetryLoad(session).Forget();
    }

    /// <summary>
    /// The delay grows linearly, 1 s times the attempt number (1 s, then 2 s, up to 6 s), and runs
    /// on real time. After MaxLoadRetries attempts it stops silently. The this == null check uses
    /// Unity's overloaded equality to stop if the component was destroyed.
    /// </summary>
    private async UniTaskVoid RetryLoad(int session)
    {
        if (_loadRetries >= MaxLoadRetries) return;
        _loadRetries++;

        await UniTask.Delay(TimeSpan.FromMilliseconds(1000 * _loadRetries),
                            DelayType.Realtime, PlayerLoopTiming.Update);

        if (this == null || session != _querySession || _isLoading || _allLoaded) return;
        LoadNextPage().Forget();
    }

    private void CacheCurrentDataset(int page, int lastIdsLen)
    {
        // Nothing is stored for an empty list, or for an empty first page that reported no total.
        if (_loadedIds.Count == 0) return;
        if (page == 0 && lastIdsLen == 0 && _totalCount <= 0) return;

        var sig = new QuerySig(_currentSearch, _currentSort, _pageSize, _kindFilter);
        // The id list is copied, so later appends in this session do not change the cached entry.
        _datasetCache[sig] = new CachedDataset
        {
            Ids = new List<string>(_loadedIds),
            TotalCount = _totalCount,
            NextPage = _nextPage,
            AllLoaded = _allLoaded,
            Utc = DateTime.UtcNow
        };
    }

    /// <summary>
    /// When content height is within 20 units of the viewport, the user cannot scroll to trigger a
    /// load. Each load calls this again, so pages chain until the content overflows or everything
    /// is loaded. Viewports under 50 units tall, for example not yet laid out, and empty lists are
    /// skipped.
    /// </summary>
    private void TryAutoLoadIfNotScrollable()
    {
        if (_scrollRect == null || _scrollRect.content == null) return;

        var viewport = _scrollRect.viewport != null
            ? _scrollRect.viewport
            : _scrollRect.GetComponent<RectTransform>();

        if (viewport == null) return;
        if (_loadedIds.Count == 0 || viewport.rect.height < 50f) return;

        if (_scrollRect.content.rect.height <= viewport.rect.height + 20f
            && !_isLoading && !_allLoaded)
        {
            LoadNextPage().Forget();
        }
    }

    private void AppendCards(IReadOnlyList<string> ids)
    {
        // Each id is resolved through the repository, and ids that yield no project get no card.
        if (_grid == null || ids == null || ids.Count == 0 || _projectsRepository == null) return;

        FrameStallLogger.Record(() => $"GridAppendCardsStart count={ids.Count}");

        for (var i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            if (string.IsNullOrWhiteSpace(id)) continue;

            var project = _projectsRepository.GetOrCreate(id);
            if (project == null) continue;

            var captured = project;
            // The click callback captures this iteration's project, so each card reports its own
            // project.
            var card = _grid.CreateCard(captured, () => OnProjectClicked(captured));
            if (card != null) _visibleThumbCards.Add(card);

            // Missing thumbnails are requested with the disk cache and no cancellation, so the
            // request continues after the view is disabled.
            if (captured.NeedsThumbnail && !string.IsNullOrWhiteSpace(captured.ThumbnailUrl))
                _thumbnailService?.EnsureThumbnail(captured.ProjectID, captured.ThumbnailUrl,
                                                   useDiskCache: true, CancellationToken.None);
        }

        FrameStallLogger.Record(() => $"GridForceCanvasBefore count={ids.Count}");
        // One forced rebuild after the whole batch, rather than one per card.
        RebuildGridLayout();
        FrameStallLogger.Record(() => $"GridAppendCardsDone count={ids.Count}");
    }

    private void OnProjectClicked(ProjectDescription project)
    {
        if (project == null) return;
        // Either service may be absent; each step is skipped on its own.
        ServiceLocator.Resolve<HubTabsController>()?.SelectProject(project);
        ServiceLocator.Resolve<ProjectTargetService>()?.SetTarget(project.ProjectID);
    }

    /// <summary>
    /// The panel never blocks input. Showing it kills any running fade and forces a canvas update,
    /// then fades in from 0 when the duration exceeds 0.02 s; hiding is immediate, with no
    /// fade-out.
    /// </summary>
    private void ShowLoading(bool show)
    {
        if (_loadingPanel == null) return;

        _loadingTween?.Kill();
        _loadingTween = null;

        var duration = Mathf.Max(0.01f, _loadingFadeDuration);

        if (show)
        {
            FrameStallLogger.Record("GridShowLoadingOn");
            _loadingPanel.gameObject.SetActive(true);
            _loadingPanel.interactable = false;
            _loadingPanel.blocksRaycasts = false;
            _loadingPanel.alpha = 1f;
            Canvas.ForceUpdateCanvases();
            FrameStallLogger.Record("GridShowLoadingCanvasUpdated");

            if (duration > 0.02f)
            {
                _loadingPanel.alpha = 0f;
                _loadingTween = _loadingPanel.DOFade(1f, duration).Play();
            }

            StartLoadingImagesAnimation();
        }
        else
        {
            FrameStallLogger.Record("GridShowLoadingOff");
            StopLoadingImagesAnimation();
            _loadingPanel.alpha = 0f;
            _loadingPanel.gameObject.SetActive(false);
        }
    }

    private void StartLoadingImagesAnimation()
    {
        StopLoadingImagesAnimation();
        ResetLoadingImagesVisuals();

        if (_loadingImages == null || _loadingImages.Length == 0) return;

        var valid = new List<Image>(_loadingImages.Length);
        for (var i = 0; i < _loadingImages.Length; i++)
            if (_loadingImages[i] != null) valid.Add(_loadingImages[i]);

        if (valid.Count == 0) return;

        // SetUpdate(true) runs the sequence on unscaled time, and SetLoops(-1) repeats it until
        // killed.
        _loadingImagesSequence = DOTween.Sequence().SetUpdate(true).SetLoops(-1);

        // With 3 images and a 0.25 s step, image 0 lights at 0 s, image 1 at 0.25 s, image 2 at
        // 0.5 s, and the loop restarts at 0.75 s.
        for (var i = 0; i < valid.Count; i++)
        {
            var selectedIndex = i;
            _loadingImagesSequence.AppendCallback(() => ApplyLoadingImagesState(valid, selectedIndex));
            _loadingImagesSequence.AppendInterval(Mathf.Max(0.01f, _loadingStepDuration));
        }

        _loadingImagesSequence.Play();
    }

    private void StopLoadingImagesAnimation()
    {
        _loadingImagesSequence?.Kill();
        _loadingImagesSequence = null;
        ResetLoadingImagesVisuals();
    }

    /// <summary>
    /// Kills each image's own tweens before resetting them, so a half-finished color or scale tween
    /// cannot overwrite the normal state.
    /// </summary>
    private void ResetLoadingImagesVisuals()
    {
        if (_loadingImages == null) return;

        for (var i = 0; i < _loadingImages.Length; i++)
        {
            var image = _loadingImages[i];
            if (image == null) continue;

            image.DOKill(false);
            image.color = _loadingNormalColor;
            image.rectTransform.localScale = Vector3.one * _loadingNormalScale;
        }
    }

    private void ApplyLoadingImagesState(IReadOnlyList<Image> images, int selectedIndex)
    {
        if (images == null) return;

        // Transitions take 80% of a step, for example 0.2 s for a 0.25 s step, so each finishes
        // before the next image is highlighted.
        var tweenDuration = Mathf.Max(0.01f, _loadingStepDuration * 0.8f);

        for (var i = 0; i < images.Count; i++)
        {
            var image = images[i];
            if (image == null) continue;

            image.DOKill(false);

            var isSelected = i == selectedIndex;
            var targetColor = isSelected ? _loadingSelectedColor : _loadingNormalColor;
            var targetScale = isSelected ? _loadingSelectedScale : _loadingNormalScale;

            image.DOColor(targetColor, tweenDuration).SetUpdate(true).Play();
            image.rectTransform.DOScale(targetScale, tweenDuration).SetUpdate(true).Play();
        }
    }

    /// <summary>
    /// Forces an immediate layout so content and card rects are current before anything measures
    /// them.
    /// </summary>
    private void RebuildGridLayout()
    {
        var content = _scrollRect != null ? _scrollRect.content : null;
        if (content != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
    }

    private void LateUpdate()
    {
        // This catches the grid becoming visible through a parent being shown, which raises no
        // OnEnable on this component.
        var visible = _scrollRect != null && _scrollRect.gameObject.activeInHierarchy;

        if (visible == _wasVisible) return;
        _wasVisible = visible;
        if (!visible) return;

        RebuildGridLayout();

        // An empty, idle grid that becomes visible starts a fresh query; otherwise only thumbnails
        // are re-evaluated.
        if (_loadedIds.Count == 0 && !_isLoading)
        {
            StartNewQuery(userInitiated: false);
            return;
        }

        ScheduleThumbCull();
    }

    /// <summary>
    /// A throttle: with a 0.06 s interval and the last pass at t = 1.00, a request at t = 1.02
    /// queues a pass for 0.04 s later, and requests in between are ignored.
    /// </summary>
    private void ScheduleThumbCull()
    {
        FrameStallLogger.Record("GridScheduleThumbCull");
        if (_cullQueued) return;

        var wait = _lastCullAt + CullInterval - Time.unscaledTime;
        if (wait <= 0f)
        {
            _lastCullAt = Time.unscaledTime;
            CullThumbnailsForOffscreenCards();
            return;
        }

        _cullQueued = true;

        _thumbCullCts?.Cancel();
        _thumbCullCts?.Dispose();
        _thumbCullCts = new CancellationTokenSource();
        ThumbCullDelayed(wait, _thumbCullCts.Token).Forget();
    }

    /// <summary>
    /// Whole milliseconds, at least 60: a setting of 0 or 30 gives 0.06 s, and 200 gives 0.2 s.
    /// </summary>
    private float CullInterval => Mathf.Max(60, _thumbCullDebounceMs) / 1000f;

    private async UniTaskVoid ThumbCullDelayed(float seconds, CancellationToken token)
    {
        try
        {
            await UniTask.Delay(TimeSpan.FromSeconds(seconds),
                                DelayType.Realtime, PlayerLoopTiming.Update, token);
            // A token cancelled while the delay was finishing still skips the pass; the finally
            // block clears the flag either way.
            token.ThrowIfCancellationRequested();
            _lastCullAt = Time.unscaledTime;
            CullThumbnailsForOffscreenCards();
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            _cullQueued = false;
        }
    }

    // Thumbnails are kept alive for every card in the visible rect (plus a configurable
    // padding), and any card that has scrolled completely outside that rect gets unloaded
    // regardless of padding. This keeps "nearby" cards pre-loaded while the user scrolls
    // by a few rows, and guarantees off-screen textures are freed.
    private void CullThumbnailsForOffscreenCards()
    {
        if (_grid == null || _scrollRect == null) return;
        if (!_scrollRect.gameObject.activeInHierarchy) return;

        var viewport = _scrollRect.viewport != null
            ? _scrollRect.viewport
            : _scrollRect.GetComponent<RectTransform>();
        if (viewport == null) return;

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 gives
        // the minimum and index 2 the maximum on both axes.
        var viewportCorners = new Vector3[4];
        viewport.GetWorldCorners(viewportCorners);
        var viewLeft = viewportCorners[0].x;
        var viewBottom = viewportCorners[0].y;
        var viewRight = viewportCorners[2].x;
        var viewTop = viewportCorners[2].y;

        // For example, an 800-unit viewport with 250 padding uses 800, keeping cards within one
        // screen above or below.
        var padding = Mathf.Max(_thumbCullPaddingPx, viewTop - viewBottom);

        if (_visibleThumbCards.Count == 0) return;

        FrameStallLogger.Record(() => $"GridCullThumbsStart cards={_visibleThumbCards.Count}");

        var cardCorners = new Vector3[4];
        var kept = 0;
        // Iterates backward so RemoveAt does not shift the entries not yet visited.
        for (var i = _visibleThumbCards.Count - 1; i >= 0; i--)
        {
            var card = _visibleThumbCards[i];
            if (card == null)
            {
                _visibleThumbCards.RemoveAt(i);
                continue;
            }

            // A card without a RectTransform cannot be measured and keeps its current thumbnail
            // state.
            if (card.transform is not RectTransform rect) continue;

            rect.GetWorldCorners(cardCorners);
            var cardLeft = cardCorners[0].x;
            var cardBottom = cardCorners[0].y;
            var cardRight = cardCorners[2].x;
            var cardTop = cardCorners[2].y;
            // The card is kept if it overlaps the viewport widened by the padding on all four
            // sides.
            var keep = cardTop >= viewBottom - padding
                       && cardBottom <= viewTop + padding
                       && cardRight >= viewLeft - padding
                       && cardLeft <= viewRight + padding;

            card.SetThumbnailEnabled(keep);
            if (keep) kept++;
        }

        var summary = kept + "/" + _visibleThumbCards.Count;
        if (summary != _lastCullSummary)
        {
            _lastCullSummary = summary;
            Debug.Log("[Thumbs] cull: pictures on for " + summary + " cards, viewport x "
                      + viewLeft.ToString("0") + ".." + viewRight.ToString("0") + " y "
                      + viewBottom.ToString("0") + ".." + viewTop.ToString("0")
                      + ", padding " + padding.ToString("0"));
        }

        FrameStallLogger.Record(() => $"GridCullThumbsDone cards={_visibleThumbCards.Count}");
    }

    /// <summary>
    /// Picks uniformly among the loaded ids, excluding excludeId compared case-insensitively, and
    /// scrolls to the pick. It returns null when nothing else is loaded.
    /// </summary>
    public ProjectDescription PickRandomLoaded(string excludeId)
    {
        if (_projectsRepository == null || _loadedIds.Count == 0) return null;

        var candidates = new List<string>(_loadedIds.Count);
        for (var i = 0; i < _loadedIds.Count; i++)
        {
            var id = _loadedIds[i];
            if (string.IsNullOrWhiteSpace(id)) continue;
            if (string.Equals(id, excludeId, StringComparison.OrdinalIgnoreCase)) continue;
            candidates.Add(id);
        }

        if (candidates.Count == 0) return null;

        // The int overload of Random.Range excludes its upper bound, so every index from 0 to
        // Count - 1 can be picked.
        var pick = _projectsRepository.GetOrCreate(candidates[UnityEngine.Random.Range(0, candidates.Count)]);
        if (pick != null)
            ScrollToProject(pick.ProjectID);

        return pick;
    }

    /// <summary>
    /// Works in content-local units, treating the negated anchored y of the card as its distance
    /// from the content top. It returns when the card is already fully in view; otherwise it places
    /// the card 20 units below the top. Example: content 2000 and viewport 800 give a scrollable
    /// range of 1200, and a card at y = -620 gives target 600, so the position becomes 1 - 600/1200
    /// = 0.5.
    /// </summary>
    public void ScrollToProject(string projectId)
    {
        if (_scrollRect == null || _scrollRect.content == null) return;
        if (!_scrollRect.gameObject.activeInHierarchy) return;

        // If no card rect is found for the id, the scroll position is left unchanged.
        if (!ProjectCardUIGrid.TryGetCardRect(projectId, out var cardRect)) return;

        var viewport = _scrollRect.viewport != null
            ? _scrollRect.viewport
            : _scrollRect.GetComponent<RectTransform>();
        var content = _scrollRect.content;

        RebuildGridLayout();

        var scrollable = content.rect.height - viewport.rect.height;
        // Content no taller than the viewport cannot scroll, and this return also avoids dividing
        // by zero below.
        if (scrollable <= 0f) return;

        var cardTop = -cardRect.anchoredPosition.y;
        var cardBottom = cardTop + cardRect.rect.height;
        var firstVisible = (1f - _scrollRect.verticalNormalizedPosition) * scrollable;

        if (cardTop >= firstVisible && cardBottom <= firstVisible + viewport.rect.height) return;

        var target = Mathf.Clamp(cardTop - 20f, 0f, scrollable);
        _scrollRect.verticalNormalizedPosition = 1f - target / scrollable;
    }
}
