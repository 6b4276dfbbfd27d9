/*
 * Runs one project query at a time, writes its result to a data store, requests missing thumbnails
 * and raises ResultReady. Starting a query cancels the previous one, whose caller then sees the
 * cancellation exception. Thumbnail requests use a separate token created in Init, so cancelling a
 * query leaves them running.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;

public class ProjectsViewQueryController : IServiceEntry
{
    private CancellationTokenSource _queryCts;
    private CancellationTokenSource _thumbsCts;

    private ProjectsQueryService _projectsQueryService;
    private ProjectsRepository _projectsRepository;
    private ProjectThumbnailService _thumbnailService;

    public event Action<ProjectQueryResult> ResultReady;

    public void Init()
    {
        _projectsQueryService = ServiceLocator.Resolve<ProjectsQueryService>();
        _projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
        _thumbnailService = ServiceLocator.Resolve<ProjectThumbnailService>();
        _thumbsCts?.Cancel();
        _thumbsCts?.Dispose();
        _thumbsCts = new CancellationTokenSource();
    }

    public void Cancel()
    {
        _queryCts?.Cancel();
        _queryCts?.Dispose();
        _queryCts = null;
    }

    public bool LastQueryFailed { get; private set; }

    public async UniTask<ProjectQueryResult> QueryToStore(
        ProjectsDataStore store,
        ProjectsQueryRequest request,
        int timeoutMs
    )
    {
        LastQueryFailed = false;

        Cancel();
        // The token also cancels itself after timeoutMs, so a slow query ends as an
        // OperationCanceledException thrown to the caller.
        _queryCts = new CancellationTokenSource(timeoutMs);

        try
        {
            var result = await _projectsQueryService.Query(
                request.Query,
                request.AllowCache,
                _queryCts.Token
            );

            store?.SetResult(result);

            // Thumbnails are requested only when Init has run and the request asks for them.
            if (request.EnsureThumbnails && result.ProjectIds != null && _thumbsCts != null)
            {
                var token = _thumbsCts.Token;
                for (int i = 0; i < result.ProjectIds.Length; i++)
                {
                    var id = result.ProjectIds[i];
                    if (
                        _projectsRepository.TryGet(id, out var p)
                        && p != null
                        && p.NeedsThumbnail
                        && !string.IsNullOrWhiteSpace(p.ThumbnailUrl)
                    )
                    {
                        _thumbnailService.EnsureThumbnail(id, p.ThumbnailUrl, true, token);
                    }
                }
            }

            ResultReady?.Invoke(result);
            return result;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Other failures are logged and return an empty result with total 0, with
            // LastQueryFailed set. ResultReady is not raised, and if the query itself failed the
            // store is left unchanged.
            UnityEngine.Debug.LogError(e);
            LastQueryFailed = true;
            return new ProjectQueryResult(Array.Empty<string>(), 0);
        }
    }
}
