/*
 * Chooses the content path the relay will load and hands it to the relay frontend with the size,
 * location flags and content name. For archived content it picks a platform folder inside the
 * unpacked room, matched case-insensitively. If none matches, it falls back to the first folder
 * that is not macOS archive metadata and reports the path as local and unpacked. Other content
 * passes the remote URL root with the context's own flags. The stage runs synchronously and either
 * completes or throws EnterPipelineException with the failure recorded.
 */
using Cysharp.Threading.Tasks;
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace DORVILIN.Relay.Bootstrap
{
    /// <summary>
    /// EnterPipeline stage: resolves the content root that the relay will use
    /// (unpacked platform folder + trailing slash, or the remote url) and hands it
    /// to the relay frontend. The connection itself is started by
    /// <see cref="RelayFrontendAdapterService"/>.
    /// </summary>
    public class RelayPreparationService : ServiceOperation
    {
        private const string MacOsxResourceFolder = "__MACOSX";

        public override void Cancel()
        {
            base.Cancel();
        }

        public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken externalToken)
        {
            // A missing frontend throws with Status Failed before any other work.
            if (ctx.RelayFrontend == null)
            {
                HandleNoRelayFrontendFound();
            }
            Status = ServiceStatus.Running;
            Progress01 = 0f;
            ProgressMessage = "Preparing relay content";
            
            bool isRemote = ctx.IsRemoteContent;
            bool isInArchive = ctx.IsContentInArchive;

            string pathBeforeFetch;
            if (ctx.IsContentInArchive)
            {
                // No try block surrounds this, so a missing UnpackedRoomPath lets the directory
                // exception escape as-is rather than as an EnterPipelineException, and Status
                // stays Running.
                string[] subFolders = Directory.GetDirectories(ctx.UnpackedRoomPath);
                if (subFolders.Length == 0)
                {
                    ErrorType = EnterErrorType.UnpackFailed;
                    ErrorMessage = "No unpacked platform folder found.";
                    Status = ServiceStatus.Failed;
                    Debug.LogError(ErrorMessage);
                    throw new EnterPipelineException(ErrorType, ErrorMessage);
                }

                string wanted = ctx.GetPlatformSubfolder();
                string chosen = null;
                foreach (string folder in subFolders)
                {
                    // Trimming trailing separators first keeps Path.GetFileName from returning an
                    // empty name for a path like "room/Android/".
                    if (string.Equals(Path.GetFileName(folder.TrimEnd('/', '\\')), wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        chosen = folder;
                        break;
                    }
                }

                // Fall back to the first folder that is not macOS archive metadata
                // if this room has no build for this platform.
                if (chosen == null)
                {
                    // Example: with folders __MACOSX and Windows and wanted Android, Windows is
                    // picked and a warning is logged. With __MACOSX alone nothing is chosen and
                    // the error below fires.
                    foreach (string folder in subFolders)
                    {
                        if (!string.Equals(
                            Path.GetFileName(folder.TrimEnd('/', '\\')),
                            MacOsxResourceFolder,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            chosen = folder;
                            break;
                        }
                    }

                    // The warning is logged even when no fallback was found, showing an empty
                    // folder name.
                    Debug.LogWarning(
                        $"[RelayPreparation] this room has no \"{wanted}\" build; " +
                        $"falling back to \"{Path.GetFileName(chosen?.TrimEnd('/', '\\'))}\".");
                }

                if (chosen == null)
                {
                    ErrorType = EnterErrorType.UnpackFailed;
                    ErrorMessage = $"This room has no build for {wanted}.";
                    Status = ServiceStatus.Failed;
                    Debug.LogError(ErrorMessage);
                    throw new EnterPipelineException(ErrorType, ErrorMessage);
                }

                // Example: "rooms/x/Windows" becomes "rooms/x/Windows/", while a path already
                // ending in either separator is kept.
                pathBeforeFetch = EnsureTrailingSlash(chosen);
                // Unpacked content is a local folder by here.
                isRemote = false;
                isInArchive = false;
            }
            else
            {
                pathBeforeFetch = ctx.RemoteUrlRoot;
            }
            
            // Both flags pass through unchanged for non-archived content; for archived content
            // they were cleared above.
            ctx.RelayFrontend.ConfigureContentForPipeline(pathBeforeFetch, ctx.RemoteFileSize, isRemote, isInArchive, ctx.ContentName);

            Progress01 = 1f;
            ProgressMessage = "Relay content prepared";
            Status = ServiceStatus.Completed;

            // Nothing is awaited here; this line only satisfies the async signature.
            await UniTask.CompletedTask;
        }

        private void HandleNoRelayFrontendFound()
        {
            ErrorType = EnterErrorType.Unknown;
            ErrorMessage = "RelayFrontend reference is null.";
            Status = ServiceStatus.Failed;
            Debug.LogError(ErrorMessage);
            throw new EnterPipelineException(ErrorType, ErrorMessage);
        }

        /// <summary>
        /// Appends a "/" unless the path already ends with a separator of either kind.
        /// </summary>
        private string EnsureTrailingSlash(string path)
        {
            if (!path.EndsWith("/") && !path.EndsWith("\\"))
                path += "/";
            return path;
        }
    }
}
