/*
 * Turns a six-character join code into room data by querying the room service. It then writes the
 * project id, room name, relay code, platform download URL and file size into the context for the
 * following stages. Runs that are not joining by code complete immediately. Failures surface as
 * EnterPipelineException with Status Failed, and cancellation surfaces as
 * OperationCanceledException with Status Canceled.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using WebModels;

namespace DORVILIN.Relay.Bootstrap
{
    /// <summary>
    /// Service responsible for resolving join-code into room metadata.
    /// Converts a 6-character join code into actual Relay connection data:
    /// - downloadUrl (now):
    /// -- Http link to archive or
    /// -- Http link to raw folder with project 
    /// - joinCode (in rm else)
    /// </summary>
    public class JoinCodeResolverService : ServiceOperation
    {
        public override void Cancel()
        {
            base.Cancel();
        }

        public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken externalToken)
        {
            // The skip path completes without creating a token source.
            if (!ctx.IsJoinByCode || ctx.Request == null) {
                HandleJoinCodeAlreadyResolved();
                return;
            }

            Status = ServiceStatus.Running;
            Progress01 = 0f;
            ProgressMessage = "Resolving room by join code";

            _cts = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
            var token = _cts.Token;

            try
            {
                // This service already called when (isJoinByCode && Request != null)
                string joinCode = ctx.Request.joinCode;

                // Only the length is checked: null, empty or any length other than six fails with
                // JoinCodeNotFound. The throw is caught below, which sets Failed and rethrows.
                if (string.IsNullOrEmpty(joinCode) || joinCode.Length != 6)
                {
                    ErrorType = EnterErrorType.JoinCodeNotFound;
                    ErrorMessage = "Join code format invalid.";
                    Debug.LogError(ErrorMessage);
                    throw new EnterPipelineException(ErrorType, ErrorMessage);
                }

                // An extra linked source scoped to this request, disposed when the method exits.
                using var localCts = CancellationTokenSource.CreateLinkedTokenSource(token);

                RoomModel[] openRooms = await RoomServiceWrapper.GetOpenRoomInfoByCode(
                    joinCode,
                    localCts.Token
                );

                // The handler always throws, so the indexing below runs only when at least one
                // room exists. When several match, the first is used.
                if (openRooms == null || openRooms.Length == 0)
                {
                    HandleNoJoincodeFoundOpened();
                }

                RoomModel info = openRooms[0];

                DownloadRoomUrl downloadInfo = info.GetDownloadURLForCurrentPlatform();
                // A missing entry or empty URL for this platform also throws, so SetContext always
                // receives a non-empty URL.
                if (downloadInfo == null || string.IsNullOrEmpty(downloadInfo.downloadURL))
                {
                    HandleNoUrlFoundForPlatform();
                }

                SetContext(ctx, info, downloadInfo);

                Progress01 = 1f;
                ProgressMessage = "Join code resolved";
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
                ErrorType = EnterErrorType.Unknown;
                ErrorMessage = "Join-code resolving cancelled.";
                throw;
            }
            catch (Exception ex)
            {
                Status = ServiceStatus.Failed;
                ErrorType = EnterErrorType.JoinCodeNotFound;
                ErrorMessage = "Join-code resolving failed: " + ex.Message;
                Debug.LogError(ex);
                throw new EnterPipelineException(ErrorType, ErrorMessage);
            }
        }

        /// <summary>
        /// Overwrites the context's join fields with the room service's values, replacing those
        /// StartJoin copied from the request.
        /// </summary>
        void SetContext(EnterPipelineContext ctx, RoomModel info, DownloadRoomUrl downloadInfo)
        {
            ctx.ProjectId = info.projectId;
            ctx.RoomName = info.roomName;
            ctx.JoinCode = info.relayCode;
            ctx.RemoteUrlRoot = downloadInfo.downloadURL;
            ctx.RemoteFileSize = downloadInfo.fileSize;
        }

        void HandleNoUrlFoundForPlatform()
        {
            ErrorType = EnterErrorType.NoDownloadUrl;
            ErrorMessage = "No download URL for this platform.";
            Debug.LogError(ErrorMessage);
            throw new EnterPipelineException(ErrorType, ErrorMessage);
        }

        void HandleNoJoincodeFoundOpened()
        {
            ErrorType = EnterErrorType.JoinCodeNotFound;
            ErrorMessage = "Room with provided join code not found.";
            Debug.LogError(ErrorMessage);
            throw new EnterPipelineException(ErrorType, ErrorMessage);
        }

        /// <summary>
        /// Marks the stage done at full progress so the pipeline counts its weight and moves on.
        /// </summary>
        void HandleJoinCodeAlreadyResolved()
        {
            Status = ServiceStatus.Completed;
            Progress01 = 1f;
            ProgressMessage = "Skip join-code resolver";
        }
    }
}
