/*
 * Decides, without any network access, whether remote content must be downloaded and/or unpacked.
 * It writes ArchiveLocalPath, UnpackedRoomPath, NeedDownload and NeedUnpack into the shared
 * context for later stages. Local content skips all checks. For remote content it looks in an
 * archive-cache folder under persistentDataPath: first for a valid unpacked folder, then for a
 * cached zip whose size matches RemoteFileSize and that opens with entries, deleting invalid
 * leftovers. Failures become an EnterPipelineException with CacheCorrupted, and cancellation is
 * rethrown after the status is marked Canceled.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace DORVILIN.Relay.Bootstrap
{
    /// <summary>
    /// Service that analyzes whether remote content should be downloaded and/or unpacked.
    /// Responsibilities:
    /// - Build archive paths
    /// - Compare remote file size with local cache
    /// - Determine NeedDownload / NeedUnpack flags
    /// - Never performs any network requests
    /// - Never throws on normal flow; returns Success otherwise
    /// </summary>
    public class CacheCheckerService : ServiceOperation
    {
        public override void Cancel()
        {
            base.Cancel();
        }

        public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken externalToken)
        {
            Status = ServiceStatus.Running;
            Progress01 = 0f;
            ProgressMessage = "Checking cache";

            // A linked source lets both Cancel and the pipeline token stop this stage.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
            var token = _cts.Token;

            try
            {
                // Non-remote content is used in place: the root becomes the unpacked path, and
                // nothing is downloaded or unpacked.
                if (!ctx.IsRemoteContent)
                {
                    ctx.UnpackedRoomPath = ctx.RemoteUrlRoot;
                    ctx.NeedDownload = false;
                    ctx.NeedUnpack = false;
                    Progress01 = 1f;
                    ProgressMessage = "Cache analyzed";
                    Status = ServiceStatus.Completed;
                    await UniTask.CompletedTask;
                    return;
                }

                // If content name is empty, resolve it in the same way as in StartSolo()
                if (string.IsNullOrEmpty(ctx.ContentName))
                {
                    // For example, a root ending in Pack.zip gives Pack, so the cache uses
                    // archive-cache/Pack.zip and archive-cache/Pack.
                    ctx.ContentName = Path.GetFileNameWithoutExtension(ctx.RemoteUrlRoot);
                }

                // Build paths
                string contentDir = Path.Combine(Application.persistentDataPath, "archive-cache");
                ctx.ArchiveLocalPath = Path.Combine(contentDir, ctx.ContentName + ".zip");
                ctx.UnpackedRoomPath = Path.Combine(contentDir, ctx.ContentName);

                // Creates the cache folder if it is missing and does nothing if it exists.
                Directory.CreateDirectory(contentDir);

                // Default flags
                ctx.NeedDownload = ctx.IsRemoteContent && ctx.IsContentInArchive;
                // Starting flags: both are true only for zipped remote content, and a remote root
                // that is not an archive needs neither.
                ctx.NeedUnpack = ctx.IsContentInArchive;

                // A valid unpacked folder takes priority over the zip and ends the stage with
                // nothing left to do.
                if (Directory.Exists(ctx.UnpackedRoomPath))
                {
                    if (IsUnpackedFolderValid(ctx.UnpackedRoomPath))
                    {
                        SetContextFullyReady(ctx);
                        return;
                    }
                    else
                    {
                        // Folder exists but looks corrupted -> remove it
                        Directory.Delete(ctx.UnpackedRoomPath, recursive: true);
                    }
                }

                // If unpacked folder is missing or invalid → check ZIP next
                if (File.Exists(ctx.ArchiveLocalPath))
                {
                    // A cached zip is reused only if its length equals RemoteFileSize and it opens
                    // with at least one entry; otherwise it is deleted.
                    var fileInfo = new FileInfo(ctx.ArchiveLocalPath);
                    long localSize = fileInfo.Length;

                    // Step 1 — compare sizes
                    if (IsZipSizeCorrect(ctx, localSize))
                    {
                        // Step 2 — validate ZIP
                        if (IsZipValid(ctx.ArchiveLocalPath))
                        {
                            // Good → only unpack required
                            SetContextNeedUnpack(ctx);
                            return;
                        }
                        else
                        {
                            // Corrupt → delete and force re-download
                            File.Delete(ctx.ArchiveLocalPath);
                        }
                    }
                    else
                    {
                        // Wrong size → delete ZIP (incomplete or corrupted previously)
                        File.Delete(ctx.ArchiveLocalPath);
                    }
                }

                // Reached when no usable cache was found. The flags are set again to the same
                // defaults.
                ctx.NeedDownload = ctx.IsRemoteContent && ctx.IsContentInArchive;
                ctx.NeedUnpack = ctx.IsContentInArchive;

                Progress01 = 1f;
                ProgressMessage = "Cache analyzed";
                Status = ServiceStatus.Completed;
                await UniTask.CompletedTask;
            }
            catch (OperationCanceledException)
            {
                // Marked Canceled and rethrown so RunPipeline's cancel handling runs.
                Status = ServiceStatus.Canceled;
                ErrorType = EnterErrorType.Unknown;
                ErrorMessage = "Cache checking cancelled.";
                Debug.LogError(ErrorMessage);
                throw;
            }
            catch (Exception ex)
            {
                // Any I/O or other error is reported as CacheCorrupted through
                // EnterPipelineException.
                Status = ServiceStatus.Failed;
                ErrorType = EnterErrorType.CacheCorrupted;
                ErrorMessage = "Cache checking failed: " + ex.Message;
                Debug.LogError(ex);
                throw new EnterPipelineException(ErrorType, ErrorMessage);
            }
        }

        /// <summary>
        /// A RemoteFileSize of zero or less always fails, so an unknown size gets the cached zip
        /// deleted and downloaded again. Otherwise 1000 local bytes against 1000 remote passes, and
        /// 999 fails.
        /// </summary>
        private static bool IsZipSizeCorrect(EnterPipelineContext ctx, long localSize)
        {
            // If the remote size is unknown, we cannot verify correctness → treat as invalid
            if (ctx.RemoteFileSize <= 0)
                return false;

            return localSize == ctx.RemoteFileSize;
        }

        /// <summary>
        /// Ends the stage when the cached zip is usable. NeedUnpack follows IsContentInArchive.
        /// </summary>
        void SetContextNeedUnpack(EnterPipelineContext ctx)
        {
            ctx.NeedDownload = false;
            ctx.NeedUnpack = ctx.IsContentInArchive;
            Progress01 = 1f;
            ProgressMessage = "Found valid cached ZIP";
            Status = ServiceStatus.Completed;
        }
        void SetContextFullyReady(EnterPipelineContext ctx)
        {
            ctx.NeedDownload = false;
            ctx.NeedUnpack = false;
            Progress01 = 1f;
            ProgressMessage = "Found valid unpacked cache";
            Status = ServiceStatus.Completed;
        }

        /// <summary>
        /// Opening reads the archive's directory. An archive that cannot be read, or has zero
        /// entries, counts as invalid.
        /// </summary>
        private bool IsZipValid(string zipPath)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(zipPath))
                {
                    return archive.Entries.Count > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Valid means an immediate subfolder named Windows, Android or MacOS holds at least six
        /// files and folders combined. If several match, the last one listed is checked. Any
        /// exception counts as invalid.
        /// </summary>
        private bool IsUnpackedFolderValid(string folderPath)
        {
            try
            {
                // Check existing of folder
                if (!Directory.Exists(folderPath))
                    return false;

                // Check that the folder contains a platform folder
                var entries = Directory.GetDirectories(folderPath);

                bool hasPlatformFolder = false;
                string platformFolder = null;
                string[] platforms = new string[] { "Windows", "Android", "MacOS" };
                foreach(var directory in entries)
                {
                    // Splitting on both separators takes the last path segment on any platform.
                    if (platforms.Contains(directory.Split('/', '\\').Last()))
                    {
                        hasPlatformFolder = true;
                        platformFolder = directory;
                    }
                }
                if (!hasPlatformFolder)
                    return false;
                
                // Example: three files and two folders total five, so the folder is rejected and
                // RunAsync deletes it.
                if(Directory.GetDirectories(platformFolder).Length + Directory.GetFiles(platformFolder).Length < 6)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
