using Cysharp.Threading.Tasks;
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace DORVILIN.Relay.Bootstrap
{
    /// <summary>
    /// Enter-pipeline stage: downloads the remote bundle zip to a sibling <c>.part</c>
    /// file and moves it into place on success. Failure throws an
    /// EnterPipelineException(DownloadFailed).
    /// </summary>
    public class PackageDownloaderService : ServiceOperation
    {
        // Total attempts for the whole download.
        private const int MaxAttempts = 3;

        // How long a request may sit with not a single byte arriving before it is
        // abandoned and retried.
        private const float StallSeconds = 30f;

        public override void Cancel()
        {
            base.Cancel();
        }

        /// <summary>
        /// Runs only when all three flags hold. Otherwise it makes up to MaxAttempts tries,
        /// resuming from the .part file where it can, then checks the size and moves the file into
        /// place.
        /// </summary>
        public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken externalToken)
        {
            // Skip path: no download needed, content is not remote, or it is not an archive
            if (!ctx.NeedDownload || !ctx.IsRemoteContent || !ctx.IsContentInArchive)
            {
                NoDownloadNeeded();
                return;
            }

            Status = ServiceStatus.Running;
            Progress01 = 0f;
            ProgressMessage = "Downloading bundle";
            // Linked so that either the caller's token or Cancel() stops the download.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
            CancellationToken token = _cts.Token;

            string finalPath = ctx.ArchiveLocalPath;
            // The final path only ever receives a file that passed the size check; partial data
            // stays in the .part file.
            string partPath = finalPath + ".part";

            try
            {
                Debug.Log(ctx.RemoteUrlRoot);
                // Ensure parent directory exists
                Directory.CreateDirectory(Path.GetDirectoryName(finalPath));

                // Flips to false for good once a server ignores Range; from then on every attempt
                // starts from byte zero.
                bool canResume = true;
                string lastError = null;

                for (int attempt = 1; attempt <= MaxAttempts; attempt++)
                {
                    token.ThrowIfCancellationRequested();

                    // Bytes already on disk to resume from. This is 0 when resuming is off or
                    // there is no .part file.
                    long existing = canResume && File.Exists(partPath)
                        ? new FileInfo(partPath).Length : 0L;
                    if (!canResume && File.Exists(partPath))
                    {
                        SafeDelete(partPath);
                        existing = 0L;
                    }

                    // The .part already holds at least the whole file; nothing is left to fetch.
                    if (ctx.RemoteFileSize > 0 && existing >= ctx.RemoteFileSize)
                        break;

                    // Transport failures come back as data. Only cancellation escapes from this
                    // call as an exception.
                    var result = await AttemptAsync(ctx, partPath, existing, attempt, token);
                    if (result.Completed)
                    {
                        lastError = null;
                        break;
                    }

                    if (result.ServerIgnoredRange)
                    {
                        // A 200 where a 206 was asked for means appending the body would
                        // corrupt the file. Keep trying, but from byte zero.
                        canResume = false;
                        SafeDelete(partPath);
                    }

                    lastError = result.Error;
                    Debug.LogWarning($"[PackageDownloader] attempt {attempt}/{MaxAttempts} failed: {lastError}");

                    // No delay follows the last attempt; it throws straight away.
                    if (attempt == MaxAttempts)
                    {
                        ErrorType = EnterErrorType.DownloadFailed;
                        ErrorMessage = $"Download failed: {lastError}";
                        Debug.LogError(ErrorMessage);
                        throw new EnterPipelineException(ErrorType, ErrorMessage);
                    }

                    // Give a choked connection a beat to recover before the next try.
                    await UniTask.Delay(1000, cancellationToken: token);
                }

                // When RemoteFileSize is 0 (unknown), this non-zero length is the only check on
                // the result.
                long actual = File.Exists(partPath) ? new FileInfo(partPath).Length : 0L;
                if (actual <= 0)
                {
                    ErrorType = EnterErrorType.DownloadFailed;
                    ErrorMessage = "Download failed: nothing was written.";
                    Debug.LogError(ErrorMessage);
                    throw new EnterPipelineException(ErrorType, ErrorMessage);
                }

                // Verify against the reported remote size. Without this a dropped
                // connection mid-file leaves a truncated .part that still exists, so
                // the unpacker would try to read an incomplete zip and fail far from
                // the real cause.
                if (ctx.RemoteFileSize > 0 && actual != ctx.RemoteFileSize)
                {
                    // Deleted so the next run starts from zero instead of resuming from bad data.
                    // An oversized .part from the early break above also ends here: got 1200,
                    // expected 1000.
                    SafeDelete(partPath);
                    ErrorType = EnterErrorType.DownloadFailed;
                    ErrorMessage = $"Download failed: got {actual} bytes, expected {ctx.RemoteFileSize}.";
                    Debug.LogError(ErrorMessage);
                    throw new EnterPipelineException(ErrorType, ErrorMessage);
                }

                // Move .part -> final location (after finishing download)
                SafeDelete(finalPath);
                // SafeDelete swallows failures. If the old file is still there, File.Move throws,
                // and the general catch reports it.
                File.Move(partPath, finalPath);

                Progress01 = 1f;
                ProgressMessage = "Download complete";
                Status = ServiceStatus.Completed;
            }
            catch (EnterPipelineException)
            {
                Status = ServiceStatus.Failed;
                throw;
            }
            catch (OperationCanceledException)
            {
                Status = ServiceStatus.Canceled;
                ErrorType = EnterErrorType.DownloadFailed;
                ErrorMessage = "Download cancelled.";
                Debug.LogError(ErrorMessage);
                throw;
            }
            catch (Exception ex)
            {
                // Rethrown unchanged rather than wrapped, so callers see the original exception
                // type.
                Status = ServiceStatus.Failed;
                ErrorType = EnterErrorType.DownloadFailed;
                ErrorMessage = $"Download failed: {ex.Message}";
                Debug.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// One HTTP attempt. Resolves rather than throws for transport trouble so the
        /// retry loop owns every decision and every log of it.
        /// </summary>
        private async UniTask<AttemptResult> AttemptAsync(EnterPipelineContext ctx, string partPath, long existing, int attempt, CancellationToken token)
        {
            // RemoteUrlRoot is fetched as-is and taken to be the full archive url. The using
            // disposes the request on every exit path.
            using var www = UnityWebRequest.Get(ctx.RemoteUrlRoot);
            www.SetRequestHeader("User-Agent", "UnityClient");

            // Example: 4096 bytes on disk gives "bytes=4096-", and the handler appends after those
            // 4096 bytes.
            bool ranged = existing > 0;
            if (ranged)
            {
                www.SetRequestHeader("Range", $"bytes={existing}-");
                Debug.Log($"[PackageDownloader] attempt {attempt}: resuming at {existing} bytes");
            }

            var handler = new DownloadHandlerFile(partPath, append: ranged)
            {
                // Keep the .part file on a cancelled or failed transfer, or there is
                // nothing to resume from.
                removeFileOnAbort = false
            };
            www.downloadHandler = handler;

            var operation = www.SendWebRequest();

            // downloadedBytes counts only this attempt's bytes; existing is added to get the
            // position in the whole file.
            ulong lastBytes = 0;
            float lastProgressTime = Time.realtimeSinceStartup;

            while (!operation.isDone)
            {
                if (token.IsCancellationRequested)
                {
                    // Aborted before throwing so the request stops writing into the .part file.
                    www.Abort();
                    throw new OperationCanceledException();
                }

                ulong now = www.downloadedBytes;
                // Any byte resets the stall timer. Only StallSeconds with no change at all aborts
                // the attempt; a slow but moving transfer is never cut off.
                if (now != lastBytes)
                {
                    lastBytes = now;
                    lastProgressTime = Time.realtimeSinceStartup;
                }
                else if (Time.realtimeSinceStartup - lastProgressTime > StallSeconds)
                {
                    www.Abort();
                    return new AttemptResult {
                        Error = $"no data for {StallSeconds:0}s (stalled at {existing + (long)now} bytes)"
                    };
                }

                // Example: existing 500, now 250, size 1000 gives 0.75. With an unknown size it
                // falls back to the request's own progress, which covers this attempt only.
                Progress01 = ctx.RemoteFileSize > 0
                    ? Mathf.Clamp01((existing + (long)now) / (float)ctx.RemoteFileSize)
                    : www.downloadProgress;
                ProgressMessage = "Downloading bundle";
                // Polled once per frame. A cancel during the yield throws here, and the using
                // still disposes the request.
                await UniTask.Yield(cancellationToken: token);
            }

            if (www.result != UnityWebRequest.Result.Success)
                return new AttemptResult { Error = string.IsNullOrEmpty(www.error) ? www.result.ToString() : www.error };

            // Only a 206 confirms that the body continues the existing bytes. Any other success
            // code means the response holds the whole file.
            if (ranged && www.responseCode != 206)
            {
                return new AttemptResult
                {
                    ServerIgnoredRange = true,
                    Error = $"server ignored the Range request (HTTP {www.responseCode})"
                };
            }

            return new AttemptResult { Completed = true };
        }

        /// <summary>
        /// Best effort. A missing file is a no-op, and failures are logged and swallowed.
        /// </summary>
        private static void SafeDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[PackageDownloader] could not delete {path}: {ex.Message}");
            }
        }

        /// <summary>
        /// The skip path still reports Completed with full progress, so the stage reads as done.
        /// </summary>
        private void NoDownloadNeeded()
        {
            Status = ServiceStatus.Completed;
            Progress01 = 1f;
            ProgressMessage = "Skip downloading";
        }

        // Outcome of a single HTTP attempt. Keeps transport trouble as data rather
        // than an exception so the retry loop in RunAsync owns the decision.
        private struct AttemptResult
        {
            public bool Completed;
            public bool ServerIgnoredRange;
            public string Error;
        }
    }
}
