/*
 * Extracts the downloaded archive at ctx.ArchiveLocalPath into ctx.UnpackedRoomPath and checks the
 * result. If the content is not archived or needs no unpacking, the stage marks itself completed
 * at full progress and returns. Otherwise it empties any existing target folder, extracts with
 * overwrite and validates the tree. A failed check and any other exception both surface as an
 * EnterPipelineException with UnpackFailed. Cancellation is rethrown as OperationCanceledException
 * with Status Canceled.
 */
using Cysharp.Threading.Tasks;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace DORVILIN.Relay.Bootstrap
{
    /// <summary>
    /// EnterPipeline stage: extracts a downloaded room zip into the local package
    /// library.
    /// </summary>
    public class PackageUnpackerService : ServiceOperation
    {
        public override void Cancel()
        {
            base.Cancel();
        }

        public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken externalToken)
        {
            if (!ctx.IsContentInArchive || !ctx.NeedUnpack)
            {
                SkipUnpacking();
                return;
            }

            Status = ServiceStatus.Running;
            Progress01 = 0f;
            ProgressMessage = "Unpacking";
            _cts = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
            CancellationToken token = _cts.Token;

            try
            {
                // Wiping first keeps files from an earlier extraction out of the new tree. The
                // token is observed only during the short wait inside ClearDirectory, not while
                // extracting.
                if (Directory.Exists(ctx.UnpackedRoomPath))
                {
                    await ClearDirectory(ctx, token);
                }

                ZipFile.ExtractToDirectory(ctx.ArchiveLocalPath, ctx.UnpackedRoomPath, overwriteFiles: true);

                if (!IsUnpackedFolderValid(ctx.UnpackedRoomPath))
                {
                    HandleInvalidUnpacked();
                }

                Progress01 = 1f;
                ProgressMessage = "Unpack complete";
                Status = ServiceStatus.Completed;
            }
            catch (EnterPipelineException)
            {
                // Reached from HandleInvalidUnpacked, whose ErrorType and message are already set,
                // so only Status changes here.
                Status = ServiceStatus.Failed;
                throw;
            }
            catch (OperationCanceledException)
            {
                Status = ServiceStatus.Canceled;
                ErrorType = EnterErrorType.UnpackFailed;
                ErrorMessage = "Unpacking cancelled.";
                Debug.LogError(ErrorMessage);
                throw;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                Status = ServiceStatus.Failed;
                ErrorType = EnterErrorType.UnpackFailed;
                ErrorMessage = $"Unpacking failed: {ex.Message}";
                // Any other failure, such as a missing or corrupt archive, is wrapped so the
                // pipeline sees a single exception type.
                throw new EnterPipelineException(ErrorType, ErrorMessage);
            }
        }

        private void HandleInvalidUnpacked()
        {
            ErrorType = EnterErrorType.UnpackFailed;
            ErrorMessage = "Unpacked folder seems invalid.";
            Debug.LogError(ErrorMessage);
            throw new EnterPipelineException(ErrorType, ErrorMessage);
        }

        private static async Task ClearDirectory(EnterPipelineContext ctx, CancellationToken token)
        {
            // Deletes the whole folder and recreates it empty, then waits 100 ms. Cancelling
            // during that wait throws OperationCanceledException into RunAsync.
            Directory.Delete(ctx.UnpackedRoomPath, recursive: true);
            Directory.CreateDirectory(ctx.UnpackedRoomPath);
            await UniTask.Delay(100, cancellationToken: token);
        }

        private void SkipUnpacking()
        {
            Status = ServiceStatus.Completed;
            Progress01 = 1f;
            ProgressMessage = "Skip unpacking";
        }

        private bool IsUnpackedFolderValid(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                    return false;

                string[] dirs = Directory.GetDirectories(folderPath);
                bool foundResourceFolder = false;
                string resourceFolder = null;
                foreach (string folder in dirs)
                {
                    // Compares the last path segment, split on either separator, so "room/Android"
                    // matches. If several platform folders exist, the last one listed wins.
                    if (new[] { "Windows", "Android", "MacOS" }.Contains(folder.Split('/', '\\').Last()))
                    {
                        foundResourceFolder = true;
                        resourceFolder = folder;
                    }
                }
                if (!foundResourceFolder)
                    return false;

                // Requires at least six entries directly inside the platform folder, counting
                // subfolders and files alike. For example, 2 folders plus 3 files gives 5 and
                // fails.
                if (Directory.GetDirectories(resourceFolder).Length + Directory.GetFiles(resourceFolder).Length < 6)
                    return false;

                return true;
            }
            catch
            {
                // Any IO error during inspection counts as an invalid folder instead of escaping.
                return false;
            }
        }
    }
}
