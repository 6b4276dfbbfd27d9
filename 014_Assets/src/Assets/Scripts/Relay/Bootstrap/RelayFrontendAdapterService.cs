/*
 * Starts the relay in one of four modes, then waits frame by frame for the frontend to report that
 * room content is initializing. Context flags pick the mode in a fixed priority: join by code,
 * join by button, solo host, and otherwise relay host. Each handler checks its inputs and throws
 * EnterPipelineException before calling the frontend. Every poll mirrors the frontend's progress
 * text and value. Connection failure, host failure and cancellation end the stage without an
 * exception, leaving only Status and a reset frontend.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using UnityEngine;

namespace DORVILIN.Relay.Bootstrap
{
    /// <summary>
    /// EnterPipeline stage: launches the relay (host, solo host, join-by-button or
    /// join-by-code) through <see cref="RelayFrontend"/>, then polls its state/progress
    /// until the scene load has started.
    /// </summary>
    public class RelayFrontendAdapterService : ServiceOperation
    {
        public override void Cancel()
        {
            base.Cancel();
        }

        public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken externalToken)
        {
            Status = ServiceStatus.Running;
            Progress01 = 0f;
            ProgressMessage = "Starting relay connection";
            _cts = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
            CancellationToken token = _cts.Token;

            // An already-cancelled token ends the stage here without throwing, before the frontend
            // is touched.
            if (token.IsCancellationRequested)
            {
                Status = ServiceStatus.Canceled;
                return;
            }

            if (ctx.RelayFrontend == null)
            {
                Status = ServiceStatus.Failed;
                ErrorType = EnterErrorType.RelayConnectionFailed;
                ErrorMessage = "RelayFrontend is null.";
                throw new EnterPipelineException(ErrorType, ErrorMessage);
            }
            

            try
            {
                if (ctx.IsJoinByCode)
                {
                    HandleJoinByCode(ctx);
                }
                else if (ctx.IsJoinByButton)
                {
                    HandleJoinByButton(ctx);
                }
                else if (ctx.IsSoloHost)
                {
                    HandleSoloHost(ctx);
                }
                else
                {
                    HandleRelayHost(ctx);
                }
            }
            catch (EnterPipelineException)
            {
                Status = ServiceStatus.Failed;
                throw;
            }
            catch (Exception ex)
            {
                // Unexpected errors from the frontend calls are wrapped as RelayConnectionFailed
                // and keep the original message.
                Status = ServiceStatus.Failed;
                ErrorType = EnterErrorType.RelayConnectionFailed;
                ErrorMessage = ex.Message;
                Debug.LogError(ErrorMessage);
                throw new EnterPipelineException(ErrorType, ErrorMessage);
            }

            // Poll until the transport has kicked off the scene load.
            while (!token.IsCancellationRequested)
            {
                // The token is checked only at the top of each pass. The Yield below is not given
                // the token, so cancellation is seen up to one frame later.
                var (progressState, progress01) = ctx.RelayFrontend.GetRelayProgress();
                Debug.Log(progressState + " " + progress01);
                ProgressMessage = progressState;
                Progress01 = progress01;

                var roomLaunchState = ctx.RelayFrontend.RoomLaunchState;
                // Failure states return with Status Failed but set no ErrorType or message and
                // throw nothing, so callers must read Status to notice them. The frontend is first
                // sent back to its default hub state.
                if (roomLaunchState == RoomLaunchState.FailedToConnect_Client || roomLaunchState == RoomLaunchState.FailedToHost_Host)
                {
                    Status = ServiceStatus.Failed;
                    ctx.RelayFrontend.ReturnDefaultHubState();
                    return;
                }

                if (ctx.RelayFrontend.RoomLaunchState == RoomLaunchState.Content_Initialize)
                {
                    // Records on the context that the scene load is under way, which is the
                    // condition this stage waits for.
                    ctx.HasStartedSceneLoad = true;
                    Progress01 = 1f;
                    Status = ServiceStatus.Completed;
                    
                    return;
                }

                await UniTask.Yield(PlayerLoopTiming.Update);
            }

            // Reached only when the token was cancelled during polling. The frontend is reset the
            // same way as on failure.
            Status = ServiceStatus.Canceled;
            ctx.RelayFrontend.ReturnDefaultHubState();
        }

        private void HandleJoinByCode(EnterPipelineContext ctx)
        {
            if (string.IsNullOrEmpty(ctx.JoinCode))
            {
                throw new EnterPipelineException(
                    EnterErrorType.JoinCodeNotFound,
                    "Join code is empty.");
            }

            // Reuses a request already on the context, overwriting its mode, code, project, name,
            // URL and size. It is stored back so later stages see the exact request that was sent.
            var request = ctx.Request ?? new RoomServerRequestDTO();

            request.serverRequestEnum = ServerRequestEnum.JoinCode;
            request.joinCode = ctx.JoinCode;
            request.projectId = ctx.ProjectId;
            // A null or empty room name falls back to ProjectDisplayNameRu.
            request.roomName = string.IsNullOrEmpty(ctx.RoomName)
                ? ctx.ProjectDisplayNameRu
                : ctx.RoomName;

            request.downloadUrl = ctx.RemoteUrlRoot;
            request.filesize = ctx.RemoteFileSize;

            ctx.Request = request;

            ctx.RelayFrontend.StartJoin(request);
        }

        private void HandleJoinByButton(EnterPipelineContext ctx)
        {
            var request = ctx.Request;

            if (request == null)
            {
                throw new EnterPipelineException(
                    EnterErrorType.InvalidJoinRequest,
                    "Join-by-button DTO is null.");
            }

            // The request is sent unchanged. It must already be marked as a button or code join;
            // anything else is rejected as InvalidJoinRequest.
            if (request.serverRequestEnum != ServerRequestEnum.JoinButton && request.serverRequestEnum != ServerRequestEnum.JoinCode)
            {
                throw new EnterPipelineException(
                    EnterErrorType.InvalidJoinRequest,
                    $"Invalid ServerRequestEnum: {request.serverRequestEnum}");
            }

            ctx.RelayFrontend.StartJoin(request);
        }

        private void HandleSoloHost(EnterPipelineContext ctx)
        {
            // Prefers the context URL and falls back to the request's download URL. With no
            // request, the null-conditional yields null and the empty check below throws
            // NoDownloadUrl.
            string pathBeforeFetch = ctx.RemoteUrlRoot;
            if (string.IsNullOrEmpty(pathBeforeFetch))
            {
                pathBeforeFetch = ctx.Request?.downloadUrl;
            }

            if (string.IsNullOrEmpty(pathBeforeFetch))
            {
                throw new EnterPipelineException(
                    EnterErrorType.NoDownloadUrl,
                    "Solo host: no content path provided.");
            }
            
            ctx.RelayFrontend.SoloServerLaunch(pathBeforeFetch);
        }

        private void HandleRelayHost(EnterPipelineContext ctx)
        {
            // Hosting needs a ProjectDescription on the context, as ProjectMetadataResolverService
            // sets for remote content. IsPublicHost is passed through as-is.
            if (ctx.ProjectDescription == null)
            {
                throw new EnterPipelineException(
                    EnterErrorType.ProjectMetadataNotFound,
                    "Relay host: ProjectDescription is null");
            }
            
            ctx.RelayFrontend.StartHost(ctx.ProjectDescription, ctx.IsPublicHost);
        }
    }
}
