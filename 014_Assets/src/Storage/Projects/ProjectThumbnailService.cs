/*
 * Loads project thumbnails from a disk cache or the web and hands each finished sprite to
 * ProjectsRepository.SetThumbnail. EnsureThumbnail records each request as the project's latest,
 * under a per-project version number, and puts it on a first-in-first-out queue. PumpQueue starts
 * queued requests while fewer than _maxConcurrentRequests are running, and each LoadAndApply calls
 * PumpQueue again when it ends. A request replaced by a newer one is skipped if still queued, and
 * its result is dropped if it was already running. Init must run first, since it sets the
 * concurrency limit and creates the cache folder.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class ProjectThumbnailService : IServiceEntry
{
    private string _pictureCachePath;

    private const int NativeMaxConcurrent = 6;
    private const int WebGLMaxConcurrent = 2;
    private const int WebGLMaxTextureSize = 768;

    private ProjectsRepository _projectsRepository;

    /// <summary>
    /// Latest version issued per project, starting at 1; entries stay after requests finish, so
    /// numbers keep rising.
    /// </summary>
    private readonly Dictionary<string, int> _requestVersionByProject
        = new Dictionary<string, int>();

    /// <summary>
    /// The newest request per project, whether still queued or running; removed only when that same
    /// request finishes.
    /// </summary>
    private readonly Dictionary<string, ThumbnailRequest> _inFlightRequests
        = new Dictionary<string, ThumbnailRequest>();

    /// <summary>
    /// May still hold superseded requests; PumpQueue discards them when they reach the front.
    /// </summary>
    private readonly Queue<ThumbnailRequest> _pendingRequests
        = new Queue<ThumbnailRequest>();

    private readonly CancellationTokenSource _lifetimeCts = new CancellationTokenSource();

    private int _activeRequestCount;
    private int _maxConcurrentRequests;
    private string _fullCachePath;

    /// <summary>
    /// One call to EnsureThumbnail; PumpQueue and LoadAndApply compare these by reference, so two
    /// requests for the same URL are still different objects.
    /// </summary>
    private sealed class ThumbnailRequest
    {
        public readonly string ProjectId;
        public readonly string Url;
        public readonly bool UseDiskCache;
        public readonly int Version;
        public readonly System.Threading.CancellationToken Token;
        public readonly float QueuedAt = UnityEngine.Time.realtimeSinceStartup;
        public float StartedAt;

        public ThumbnailRequest(string projectId, string url, bool useDiskCache, int version, System.Threading.CancellationToken token)
        {
            ProjectId = projectId;
            Url = url;
            UseDiskCache = useDiskCache;
            Version = version;
            Token = token;
        }
    }

    /// <summary>
    /// Before this runs, _maxConcurrentRequests is 0 and PumpQueue starts nothing. The cache path
    /// is joined by string concatenation, not Path.Combine, so any separator must be part of the
    /// configured value.
    /// </summary>
    public void Init()
    {
        _projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
        _pictureCachePath = ServiceLocator.Resolve<GameGeneralConfig>().pictureCachePath;
        _maxConcurrentRequests = GetMaxConcurrentRequests();

        _fullCachePath = Application.persistentDataPath + _pictureCachePath;
        if (!Directory.Exists(_fullCachePath))
            Directory.CreateDirectory(_fullCachePath);
    }

    // Queues a download of the project's thumbnail (disk cache first when asked); a newer request for the project supersedes older ones.
    public void EnsureThumbnail(string projectId, string url, bool useDiskCache, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(projectId) || string.IsNullOrWhiteSpace(url) || _lifetimeCts.IsCancellationRequested)
            return;

        // The same URL already queued or running with a live token needs nothing more. A different
        // URL, or a cancelled token, gets a new request that replaces the current one.
        if (_inFlightRequests.TryGetValue(projectId, out var current) && current.Url == url && !current.Token.IsCancellationRequested)
            return;

        // For example, the first call for a project reads 0 and issues version 1. A second call
        // with another URL issues 2, and request 1 is then skipped in the queue or discarded after
        // loading.
        _requestVersionByProject.TryGetValue(projectId, out var version);
        var request = new ThumbnailRequest(projectId, url, useDiskCache, ++version, token);
        _requestVersionByProject[projectId] = version;
        _inFlightRequests[projectId] = request;
        _pendingRequests.Enqueue(request);
        PumpQueue();
    }

    private void PumpQueue()
    {
        // Skipped requests don't count against the limit, so the loop keeps dequeuing until a live
        // one starts or the queue empties.
        while (_activeRequestCount < _maxConcurrentRequests && _pendingRequests.Count > 0)
        {
            var request = _pendingRequests.Dequeue();
            if (!_inFlightRequests.TryGetValue(request.ProjectId, out var currentRequest) ||
                currentRequest != request)
            {
                continue;
            }

            _activeRequestCount++;
            request.StartedAt = UnityEngine.Time.realtimeSinceStartup;
            FrameStallLogger.Record(() => $"ThumbStart id={request.ProjectId} active={_activeRequestCount}");
            LoadAndApply(request).Forget();
        }
    }

    /// <summary>
    /// The version is checked before any work and again before applying, because a newer
    /// EnsureThumbnail call may arrive during any await.
    /// </summary>
    private async UniTask LoadAndApply(ThumbnailRequest request)
    {
        var projectId = request.ProjectId;
        var url = request.Url;
        var useDiskCache = request.UseDiskCache;
        var version = request.Version;
        var token = request.Token;

        string filePath = null;

        try
        {
            if (IsSuperseded(projectId, version))
                return;

            Sprite sprite = null;

            if (useDiskCache)
            {
                var fileName = SafeFileNameFromUrl(url);
                filePath = Path.Combine(_fullCachePath, fileName);

                if (File.Exists(filePath))
                {
                    sprite = await LoadSpriteFromFile(filePath, token);
                }
            }

            // A missing or unreadable cache file falls back to the web; filePath is set only when
            // useDiskCache is true, and that is also the only case in which the save runs.
            if (sprite == null)
            {
                sprite = await LoadSpriteFromWeb(url, token);

                if (sprite != null && useDiskCache)
                {
                    await SaveSpriteTextureToDisk(sprite, filePath, token);
                }
            }

            // A failed download still reaches SetThumbnail with a null sprite, unless the token
            // was cancelled or a newer request exists.
            if (token.IsCancellationRequested || IsSuperseded(projectId, version))
                return;

            FrameStallLogger.Record(() => $"ThumbApplyBefore id={projectId}");
            _projectsRepository?.SetThumbnail(projectId, sprite);
            FrameStallLogger.Record(() => $"ThumbApplyAfter id={projectId}");
        }
        catch (OperationCanceledException)
        {
            // Нормальная отмена, когда карточка уже не нужна.
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"Thumbnail load failed for projectId={projectId}: {ex}");
        }
        finally
        {
            // Removes the in-flight entry only if this request is still the project's latest, so a
            // newer queued request keeps its entry. The slot is released and the queue pumped even
            // after an exception or cancellation.
            if (_inFlightRequests.TryGetValue(projectId, out var currentRequest) &&
                currentRequest == request &&
                _requestVersionByProject.TryGetValue(projectId, out var latestVersion) &&
                latestVersion == version)
            {
                _inFlightRequests.Remove(projectId);
            }

            _activeRequestCount--;
            FrameStallLogger.Record(() => $"ThumbDone id={projectId} active={_activeRequestCount} pending={_pendingRequests.Count}");
            PumpQueue();
        }
    }

    private async UniTask<Sprite> LoadSpriteFromWeb(string url, CancellationToken token)
    {
        // Gives up after 20 seconds; cancelling the token throws OperationCanceledException, which
        // LoadAndApply catches.
        using var req = UnityWebRequestTexture.GetTexture(url);
        req.timeout = 20;
        req.SetRequestHeader("User-Agent", "UnityClient");

        await req.SendWebRequest().WithCancellation(token);
        FrameStallLogger.Record(() => $"ThumbDownloaded web result={req.result}");

        if (req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning($"Thumbnail download failed: {req.error} | {url}");
            return null;
        }

        var tex = DownloadHandlerTexture.GetContent(req);
        FrameStallLogger.Record(() => $"ThumbDecoded web size={(tex != null ? tex.width : 0)}x{(tex != null ? tex.height : 0)}");

        return tex != null ? SpriteFromTexture(tex) : null;
    }

    private async UniTask<Sprite> LoadSpriteFromFile(string filePath, CancellationToken token)
    {
        var fileUrl = filePath;
        fileUrl = "file://" + fileUrl;

        using var req = UnityWebRequestTexture.GetTexture(fileUrl);
        req.SetRequestHeader("User-Agent", "UnityClient");

        await req.SendWebRequest().WithCancellation(token);

        if (req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning($"Thumbnail cache read failed: {req.error}");
            return null;
        }

        var tex = DownloadHandlerTexture.GetContent(req);
        FrameStallLogger.Record(() => $"ThumbDecoded file size={(tex != null ? tex.width : 0)}x{(tex != null ? tex.height : 0)}");
        return tex != null ? SpriteFromTexture(tex) : null;
    }

    /// <summary>
    /// The cache file holds JPEG bytes whatever extension its name carries. On cancellation or
    /// error the partly written file is deleted, so a later File.Exists check won't find a
    /// truncated image; failures are logged, not thrown.
    /// </summary>
    private async UniTask SaveSpriteTextureToDisk(Sprite sprite, string filePath, CancellationToken token)
    {
        try
        {
            if (sprite?.texture == null)
                return;

            var bytes = sprite.texture.EncodeToJPG();
            if (bytes == null || bytes.Length == 0)
                return;

            // Асинхронная запись без лишнего блокирования главного потока.
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, useAsync: true))
            {
                await fs.WriteAsync(bytes, 0, bytes.Length, token);
            }
        }
        catch (OperationCanceledException)
        {
            TryDeleteFile(filePath);
        }
        catch (Exception ex)
        {
            TryDeleteFile(filePath);
            Debug.LogWarning($"Thumbnail cache write failed: {ex}");
        }
    }

    /// <summary>
    /// Pixels per unit scale with texture height, so every sprite is 850 / 96 ≈ 8.85 units tall
    /// whatever its resolution; for example, a 425-pixel-high texture gets 48 pixels per unit.
    /// </summary>
    private Sprite SpriteFromTexture(Texture2D texture)
    {
        return Sprite.Create(
            texture,
            new Rect(0, 0, texture.width, texture.height),
            new Vector2(0.5f, 0.5f),
            texture.height / 850f * 96f,
            0,
            SpriteMeshType.FullRect);
    }

    private int GetMaxConcurrentRequests()
    {
        return NativeMaxConcurrent;
    }

    /// <summary>
    /// Builds ProjectLibrary.Hash of the URL's UTF-8 bytes, an underscore, then the last path
    /// segment with invalid file-name characters turned into '_' and ".jpg" added when it has no
    /// dot. A segment "cover" becomes "&lt;hash&gt;_cover.jpg". An empty last segment, as when the
    /// URL ends in '/', or any exception yields a random GUID name that differs on each call.
    /// </summary>
    private string SafeFileNameFromUrl(string url)
    {
        try
        {
            var split = url.Split('/', StringSplitOptions.None);
            var fileName = split[split.Length - 1];

            if (string.IsNullOrWhiteSpace(fileName))
                fileName = Guid.NewGuid().ToString("N") + ".jpg";

            foreach (var c in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c, '_');

            if (!fileName.Contains("."))
                fileName += ".jpg";

            return ProjectLibrary.Hash(System.Text.Encoding.UTF8.GetBytes(url)) + "_" + fileName;
        }
        catch
        {
            return Guid.NewGuid().ToString("N") + ".jpg";
        }
    }

    private void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // Ничего критичного.
        }
    }

    /// <summary>
    /// True only when a different version is recorded; a project with no recorded version is never
    /// superseded.
    /// </summary>
    private bool IsSuperseded(string projectId, int version)
    {
        return _requestVersionByProject.TryGetValue(projectId, out var latestVersion)
               && latestVersion != version;
    }
}
