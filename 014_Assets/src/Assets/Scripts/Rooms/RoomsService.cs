/*
 * Keeps a cached list of open rooms and refreshes it on demand, or from a per-frame loop once the
 * interval has passed, announcing each new list through RoomsUpdated. Init resolves the project
 * query, repository and thumbnail services and starts the loop, which is tied to this component's
 * lifetime; RefreshNow does nothing before Init. Each refresh prunes stale rooms, fetches the open
 * ones, publishes them, loads the referenced projects and requests thumbnails for those that need
 * one. One in-progress flag keeps loop, button and direct refreshes from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using WebModels;

public class RoomsService : MonoBehaviour, IServiceEntry
{
    [Header("Refresh Settings")]
    [SerializeField]
    private float _refreshIntervalSeconds = 10f;

    [SerializeField]
    private int _requestTimeoutMs = 10000;

    [SerializeField]
    private int _removeOlderThanSeconds = 5;

    [field: SerializeField]
    public bool AutoRefreshEnabled { get; private set; } = false;

    /// <summary>
    /// Seconds counted by the loop since the last refresh started. Init and SetAutoRefresh set it
    /// to the interval so the next check passes at once, and it does not advance while a refresh
    /// runs.
    /// </summary>
    private float _elapsedSinceLastRefresh;
    private bool _refreshInProgress;

    private RoomModel[] _cachedRooms = Array.Empty<RoomModel>();

    private ProjectsQueryService _projectsQueryService;
    private ProjectsRepository _projectsRepository;
    private ProjectThumbnailService _thumbnailService;

    public event Action<RoomModel[]> RoomsUpdated;

    public bool IsRefreshing => _refreshInProgress;

    public float TimeUntilNextRefresh => Mathf.Max(0f, _refreshIntervalSeconds - _elapsedSinceLastRefresh);

    public bool CanRefreshNow => !_refreshInProgress && _elapsedSinceLastRefresh >= _refreshIntervalSeconds;

    public RoomModel[] CurrentRooms => _cachedRooms;
    private CancellationTokenSource _autoLoopCts;
    private bool _initialized;

    public void Init()
    {
        _projectsQueryService = ServiceLocator.Resolve<ProjectsQueryService>();
        _projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
        _thumbnailService = ServiceLocator.Resolve<ProjectThumbnailService>();

        _elapsedSinceLastRefresh = _refreshIntervalSeconds;
        _refreshInProgress = false;
        _initialized = true;

        // Calling Init again cancels the previous loop before a new one starts, so only one loop
        // ticks.
        _autoLoopCts?.Cancel();
        _autoLoopCts?.Dispose();
        _autoLoopCts = CancellationTokenSource.CreateLinkedTokenSource(
            this.GetCancellationTokenOnDestroy()
        );

        AutoRefreshLoop(_autoLoopCts.Token).Forget();
    }

    public void SetAutoRefresh(bool enabled)
    {
        AutoRefreshEnabled = enabled;
        _elapsedSinceLastRefresh = _refreshIntervalSeconds;
    }

    public async UniTask<bool> RefreshNow()
    {
        if (!_initialized)
            return false;

        if (_refreshInProgress)
            return false;

        _refreshInProgress = true;
        // The timer restarts when the refresh starts, and the loop stops counting while it runs.
        // So with a 10 s interval, the next automatic refresh comes 10 s after this one finishes.
        _elapsedSinceLastRefresh = 0f;

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
        // A zero or negative timeout leaves destroying this component as the only cancellation.
        if (_requestTimeoutMs > 0)
            cts.CancelAfter(_requestTimeoutMs);

        try
        {
            await PerformRefresh(cts.Token);
            return true;
        }
        catch (OperationCanceledException)
        {
            // A timeout or destruction ends up here and is reported as false without logging.
            return false;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return false;
        }
        finally
        {
            _refreshInProgress = false;
        }
    }

    private async UniTask AutoRefreshLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // Run once per frame.
            await UniTask.Yield(PlayerLoopTiming.Update, token);

            if (_refreshInProgress)
                continue;

            _elapsedSinceLastRefresh += Time.unscaledDeltaTime;

            if (!AutoRefreshEnabled)
                continue;

            // With no positive interval, a refresh starts on every frame in which none is running.
            if (_refreshIntervalSeconds <= 0f)
            {
                RefreshNow().Forget();
                continue;
            }

            if (_elapsedSinceLastRefresh < _refreshIntervalSeconds)
                continue;

            RefreshNow().Forget();
        }
    }

    private async UniTask PerformRefresh(CancellationToken token)
    {
        await RoomServiceWrapper.RemoveOldOpenRooms(_removeOlderThanSeconds, token);

        var rooms = await RoomServiceWrapper.GetAllOpenRooms(token);
        token.ThrowIfCancellationRequested();

        _cachedRooms = rooms ?? Array.Empty<RoomModel>();
        // Listeners get the room list before project data and thumbnails are loaded.
        RoomsUpdated?.Invoke(_cachedRooms);

        var projectIds = ExtractProjectIds(_cachedRooms);
        if (projectIds.Count == 0)
            return;

        await _projectsQueryService.EnsureProjectsByIds(projectIds, token);

        for (int i = 0; i < projectIds.Count; i++)
        {
            var id = projectIds[i];
            if (
                _projectsRepository.TryGet(id, out var p)
                && p != null
                && p.NeedsThumbnail
                && !string.IsNullOrWhiteSpace(p.ThumbnailUrl)
            )
            {
                // Thumbnail requests are not awaited, so the refresh can finish before they do.
                _thumbnailService.EnsureThumbnail(p.ProjectID, p.ThumbnailUrl, true, token);
            }
        }
    }

    public void RefreshButtonClick()
    {
        RefreshNow().Forget();
    }

    /// <summary>
    /// Collects non-blank project ids, dropping repeats but keeping first-seen order. Rooms with
    /// ids a, b, a and null give [a, b].
    /// </summary>
    private List<string> ExtractProjectIds(RoomModel[] rooms)
    {
        var result = new List<string>();
        if (rooms == null || rooms.Length == 0)
            return result;

        var set = new HashSet<string>();

        for (int i = 0; i < rooms.Length; i++)
        {
            var id = rooms[i]?.projectId;
            if (string.IsNullOrWhiteSpace(id))
                continue;

            if (set.Add(id))
                result.Add(id);
        }

        return result;
    }

    private void OnDestroy()
    {
        _autoLoopCts?.Cancel();
        _autoLoopCts?.Dispose();
        _autoLoopCts = null;
    }
}
