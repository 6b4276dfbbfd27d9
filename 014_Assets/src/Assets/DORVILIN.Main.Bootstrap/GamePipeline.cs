/*
 * Drives entering a game session. Each Start method (host, join or solo) builds an
 * EnterPipelineContext and fires RunPipeline, which runs an ordered list of service stages against
 * that shared context and maps each stage's local progress onto one weighted bar on the loading
 * canvas. Init must run first, because every path uses the collaborators it resolves. _isRunning
 * allows only one run at a time, and TryCancelPipeline reaches the run through _activeService and
 * _pipelineCts. Failures and cancellations end in an error panel or a return to the hub, and a
 * successful non-solo host run reports the new room to the room service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using DORVILIN.RelaySupport;
using WebModels;

namespace DORVILIN.Relay.Bootstrap
{
    public class GameEnterController : IServiceEntry
    {
        // ====================================================================
        // FIELDS
        // ====================================================================
        RelayFrontend _relayFrontend;
        EnterErrorLocalizationService _errorLocalizationService;
        LoadingCanvas _loadingCanvas;
        PanelService _panelService;
        UserSettings _userSettings;

        /// <summary>
        /// Context of the latest run. It is kept after the run ends so error and cancel handling
        /// can read HasStartedSceneLoad.
        /// </summary>
        EnterPipelineContext _currentContext;
        AppState _appState;
        /// <summary>
        /// Token source of the current run. It is created per run, then disposed and nulled when
        /// the run finishes.
        /// </summary>
        CancellationTokenSource _pipelineCts;

        /// <summary>
        /// True for the whole of RunPipeline. Each Start method returns without doing anything
        /// while it is set.
        /// </summary>
        bool _isRunning;
        /// <summary>
        /// Stage that is executing now, or null between stages. TryCancelPipeline cancels it
        /// directly as well as through the shared token.
        /// </summary>
        IServiceOperation _activeService;
        /// <summary>
        /// Resolves the collaborators from the service locator. It must be called before any Start
        /// method or TryCancelPipeline, because they dereference these fields.
        /// </summary>
        public void Init()
        {
            _relayFrontend = ServiceLocator.Resolve<RelayFrontend>();
            _loadingCanvas = ServiceLocator.Resolve<LoadingCanvas>();
            _errorLocalizationService = ServiceLocator.Resolve<EnterErrorLocalizationService>();
            _userSettings = ServiceLocator.Resolve<UserSettings>();
            _appState = ServiceLocator.Resolve<AppState>();
            _panelService = ServiceLocator.Resolve<PanelService>();
        }

        // ====================================================================
        // PUBLIC API
        // ====================================================================

        /// <summary>
        /// Tries to cancel the running pipeline: cancels the active service and the pipeline token,
        /// then cancels the loading canvas.
        /// </summary>
        /// <returns>True if cancel possible</returns>
        public bool TryCancelPipeline()
        {
            if (!IsCancelPossible()) return false;

            // A throwing Cancel is only logged, so the token and the canvas are still cancelled
            // afterwards.
            try { _activeService?.Cancel(); }
            catch (Exception ex) { Debug.LogException(ex); }
            // Skipped when no run is active (the source is null) or cancellation was already
            // requested.
            if(_pipelineCts != null && !_pipelineCts.IsCancellationRequested) _pipelineCts.Cancel();
            _loadingCanvas.CancelLoadingCanvas();
            return true;
        }

        bool IsCancelPossible()
        {
            // Returns true unconditionally, so TryCancelPipeline always proceeds and returns true.
            return true;
        }

        /// <summary>
        /// Builds a host context from the project description. A null description leaves ProjectId
        /// and RoomName null, and the room name comes from the Russian title.
        /// </summary>
        public void StartHost(ProjectDescription projectDescription, bool isPublicHost)
        {
            if (_isRunning) return;

            ServerRequestEnum hostType = isPublicHost ? ServerRequestEnum.PublicHost : ServerRequestEnum.PrivateHost;
            var request = new RoomServerRequestDTO { serverRequestEnum = hostType };

            var ctx = new EnterPipelineContext
            {
                RelayFrontend = _relayFrontend,
                Request = request,
                LoadingCanvas = _loadingCanvas,
                ProjectDescription = projectDescription,
                IsPublicHost = isPublicHost,
                IsSoloHost = false,
                IsJoinByButton = false,
                IsJoinByCode = false,
                IsRemoteContent = true,
                ProjectId = projectDescription?.ProjectID,
                RoomName = projectDescription?.ProjectTitleRu
            };
            // Fire-and-forget: the method returns at once, and exceptions escaping RunPipeline are
            // only logged.
            RunPipeline(ctx).Forget(Debug.LogException);
        }


        public void StartJoin(RoomServerRequestDTO request)
        {
            // The running check comes before the null check, so a null request during a run is
            // ignored rather than rejected.
            if (_isRunning) return;
            if (request == null) throw new ArgumentNullException(nameof(request));

            var ctx = new EnterPipelineContext
            {
                RelayFrontend = _relayFrontend,
                LoadingCanvas = _loadingCanvas,
                Request = request,
                IsPublicHost = false,
                IsSoloHost = false,
                IsJoinByButton = request.IsJoinViaButton(),
                IsJoinByCode = request.IsJoinViaCode(),
                IsRemoteContent = true,
                JoinCode = request.joinCode,
                ProjectId = request.projectId,
                RoomName = request.roomName
            };
            RunPipeline(ctx).Forget(Debug.LogException);
        }


        public void StartSolo(string remoteUrl)
        {
            if (_isRunning) return;

            // A null URL is treated as empty, which selects embedded content below.
            if (remoteUrl == null) remoteUrl = string.Empty;

            // Any URL starting with http, in any letter case, counts as remote. For example, one
            // ending in Pack.zip gives SoloFromFile, IsRemoteContent and IsContentInArchive true,
            // and ContentName Pack. An empty string gives EmbeddedContent with no content name.
            bool isRemoteUrl = remoteUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase);

            ServerRequestEnum soloType = isRemoteUrl? ServerRequestEnum.SoloFromFile : ServerRequestEnum.EmbeddedContent;
            var request = new RoomServerRequestDTO
            {
                downloadUrl = remoteUrl,
                serverRequestEnum = soloType
            };

            var ctx = new EnterPipelineContext
            {
                RelayFrontend = _relayFrontend,
                Request = request,
                IsSoloHost = true,
                LoadingCanvas = _loadingCanvas,
                IsPublicHost = false,
                IsJoinByButton = false,
                IsJoinByCode = false,
                RemoteUrlRoot = remoteUrl,
                IsRemoteContent = isRemoteUrl,
                IsContentInArchive = remoteUrl.EndsWith(".zip", StringComparison.OrdinalIgnoreCase),
                ContentName = string.IsNullOrEmpty(remoteUrl) ? string.Empty : Path.GetFileNameWithoutExtension(remoteUrl)
            };
            RunPipeline(ctx).Forget(Debug.LogException);
        }

        // ====================================================================
        // PIPELINE
        // ====================================================================

        readonly struct Stage
        {
            /// <summary>
            /// Pairs a stage service with its share of the progress bar. Weights are relative and
            /// divided by the sum over all stages, so they need not add up to one.
            /// </summary>
            public readonly IServiceOperation Service;
            public readonly float Weight;

            public Stage(IServiceOperation service, float weight)
            {
                Service = service;
                Weight = weight;
            }
        }

        /// <summary>
        /// Runs one entry attempt: it resets state, builds the stages, shows the loading screen,
        /// then runs each stage in order while feeding its progress into the bar, and stops at the
        /// first cancelled or failed stage. After every stage succeeds it registers a hosted room
        /// when the request calls for it.
        /// </summary>
        async UniTask RunPipeline(EnterPipelineContext ctx)
        {
            _currentContext = ctx;
            _isRunning = true;
            _activeService = null;

            try
            {
                try
                {
                    // Cancels and disposes any source left from an earlier run before creating a
                    // new one. A throwing Cancel is logged, and disposal still happens.
                    _pipelineCts?.Cancel();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            finally
            {
                _pipelineCts?.Dispose();
                _pipelineCts = null;
            }

            _pipelineCts = new CancellationTokenSource();
            var ct = _pipelineCts.Token;
            try
            {
                var stages = BuildStages(ctx);

                // Sum total weight
                float totalWeight = 0f;
                foreach (var s in stages) totalWeight += s.Weight;

                // Prevents division by zero in the progress calculation below.
                if (totalWeight <= 0f)
                {
                    StopLoadingByError(EnterErrorType.Unknown, "Pipeline stages total weight is zero.");
                    return;
                }

                // Initial global UI
                Sprite thumbnail = ctx.ProjectDescription?.Thumbnail;
                // Display names fall back to the room name when the context has no localized
                // project names.
                string pnR = ctx.ProjectDisplayNameRu ?? ctx.RoomName;
                string pnE = ctx.ProjectDisplayNameEn ?? ctx.RoomName;
                _loadingCanvas.StartLoadingScreen(true, thumbnail, displayNameRu: pnR, displayNameEn: pnE,
                    ctx.ProjectId, ctx.RemoteUrlRoot, true);
                UpdateGlobalProgress(0f, "StartEnter");

                float accumulatedWeight = 0f;

                // Iterate each stage
                foreach (var stage in stages)
                {
                    var service = stage.Service;
                    _activeService = service;

                    // The service is started before the loop so the loop can poll its progress
                    // while it runs.
                    var serviceTask = service.RunAsync(ctx, ct);

                    // Bridge local progress to global UI
                    while (!serviceTask.Status.IsCompleted())
                    {
                        // On cancellation polling stops, but the task is still awaited below so
                        // the stage can finish and set its status.
                        if (ct.IsCancellationRequested)
                            break;

                        float localP01 = Mathf.Clamp01(service.Progress01);
                        // Global progress is the weight of the finished stages plus this stage's
                        // fraction of its own weight, divided by the total. For example, without a
                        // join code, halfway through the download gives (0.1 + 0.5 × 0.8) / 1.25 =
                        // 0.4.
                        float totalP01 = (accumulatedWeight + localP01 * stage.Weight) / totalWeight;

                        UpdateGlobalProgress(totalP01, service.ProgressMessage);

                        // Waits one frame between polls, so the bar updates at most once per
                        // Update.
                        await UniTask.Yield(PlayerLoopTiming.Update);
                    }

                    // wait until finish
                    await serviceTask;

                    (service as IDisposable)?.Dispose();

                    // Error / Cancel response
                    if (service.Status == ServiceStatus.Canceled)
                    {
                        // These status checks cover stages that end Canceled or Failed without
                        // throwing. A thrown EnterPipelineException or OperationCanceledException
                        // skips them and lands in the catch blocks below.
                        StopLoadingByCancel();
                        return;
                    }
                    if (service.Status == ServiceStatus.Failed)
                    {
                        Debug.LogError(service);
                        StopLoadingByError(service.ErrorType, service.ErrorMessage);
                        return;
                    }

                    // Complete stage progress and update global
                    accumulatedWeight += stage.Weight;
                    // When a stage completes, the bar jumps to its end. For example, after the
                    // download stage of a run without a join code: 0.9 / 1.25 = 0.72.
                    float totalP = (accumulatedWeight / totalWeight);

                    Debug.Log(service?.ToString() + " : " + service.Status.ToString() + " : " + totalP);

                    UpdateGlobalProgress(totalP, service.ProgressMessage);
                    // Cleared so a cancel request between stages does not reach a finished
                    // service.
                    _activeService = null;
                }

                // host registration on service
                if(ctx.Request.IsHostingRoom() && !ctx.Request.IsSoloRoom()) // host register on service only if he not solohsot
                    HostPostLoad(RelayHelper.GetJoinCode(), ctx.Request.IsPrivateHost(), ctx.RoomName,
                    ctx.ProjectId, _userSettings.GetNicknamePrefs());
            }
            catch (EnterPipelineException pex)
            {
                // Stages that fail by throwing carry their own error type and message.
                StopLoadingByError(pex.ErrorType, pex.Message);
            }
            catch (OperationCanceledException)
            {
                StopLoadingByCancel();
            }
            catch (Exception ex)
            {
                // Any other exception is shown as Unknown with its raw message.
                StopLoadingByError(EnterErrorType.Unknown, ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a new run can start
                // afterwards.
                _activeService = null;
                try
                {
                    _pipelineCts?.Dispose();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
                finally
                {
                    _pipelineCts = null;
                    _isRunning = false;
                }
            }
        }

        /// <summary>
        /// Shows the error panel first, then restores the hub relay state and hides the loading
        /// screen.
        /// </summary>
        void StopLoadingByError(EnterErrorType type, string technicalMessage)
        {
            HandleError(type, technicalMessage);
            StopLoading();
        }

        void StopLoading()
        {
            _relayFrontend.ReturnDefaultHubState();
            _loadingCanvas.StopLoadingScreen();
        }

        void StopLoadingByCancel()
        {
            // Before scene loading starts, cancelling only restores the hub state and hides the
            // screen. Once it has started, the game is left through the hub returner instead.
            if (!(_currentContext?.HasStartedSceneLoad ?? false))
                StopLoading();
            else
            {
                _loadingCanvas.StopLoadingScreen();
                GameHubReturner.ReturnToHubFromGame().Forget(Debug.LogException);
            }
        }

        /// <summary>
        /// Order matters because stages communicate only through the context: the resolver supplies
        /// the URL, and the cache checker writes NeedDownload and NeedUnpack before the downloader
        /// and unpacker run. These weights sum to 1.25 and become shares only when RunPipeline
        /// divides by the total.
        /// </summary>
        List<Stage> BuildStages(EnterPipelineContext ctx)
        {
            var list = new List<Stage>();
            
            // if join by code required
            if (ctx.IsJoinByCode){
                // Only join-by-code runs get the resolver, which fills RemoteUrlRoot and
                // RemoteFileSize for later stages. It raises the weight total from 1.25 to 1.35.
                list.Add(new Stage(new JoinCodeResolverService(), 0.1f));
            }

            // Project metadata
            list.Add(new Stage(new ProjectMetadataResolverService(), 0.05f));

            // Cache checker
            list.Add(new Stage(new CacheCheckerService(), 0.05f));

            // Package downloader
            list.Add(new Stage(new PackageDownloaderService(), 0.8f));

            // Package unpacker
            list.Add(new Stage(new PackageUnpackerService(), 0.05f));

            // Relay preparation
            list.Add(new Stage(new RelayPreparationService(), 0.05f));

            // Relay frontend adaptation
            list.Add(new Stage(new RelayFrontendAdapterService(), 0.15f));

            // Content Spawn
            list.Add(new Stage(new ContentLoadService(), 0.1f));

            return list;
        }

        void HostPostLoad(string joinCode, bool isPrivateRoom, string roomNameToSend, string projectIdToSend, string playerUserName)
        {
            // Called after all stages of a non-solo host run succeed. It stores a new 10-character
            // private key in AppState and reports the room with one player, without waiting for
            // the reply.
            _appState.HostPrivateKey = StringGenerator.GenerateRandomString(10);
            var roomModel = new RoomModel
            {
                projectId = projectIdToSend,
                relayCode = joinCode,
                privateKey = _appState.HostPrivateKey,
                playerName = playerUserName,
                roomName = roomNameToSend,
                isPrivate = isPrivateRoom,
                playersCount = 1
            };
            SendOpenRoomInfoFireAndForget(roomModel).Forget(Debug.LogException);
        }

        async UniTask SendOpenRoomInfoFireAndForget(RoomModel roomModel)
        {
            // The 5000 ms timeout limits the report. Expiry is swallowed silently, while other
            // errors are logged, and the pipeline never waits on either.
            using var cts = new CancellationTokenSource(5000);
            try
            {
                await RoomServiceWrapper.SendOpenRoomInfo(roomModel, cts.Token);
            }
            catch (OperationCanceledException)
            {
                // возможная ожидаемая отмена - игнорируется
            }
            catch (Exception ex)
            {
                Debug.LogError("Can't connect to room service");
                Debug.LogException(ex);
            }
        }


        void UpdateGlobalProgress(float normalizedProgress, string message)
        {
            // Does nothing when the canvas is null.
            if (_loadingCanvas == null) return;
            // A null or empty message leaves the previous text on the canvas.
            _loadingCanvas.SetSliderProgress(normalizedProgress);

            // Message from service
            if (!string.IsNullOrEmpty(message))
                _loadingCanvas.SetTextProgress(message);
        }

        /// <summary>
        /// Logs the technical message and opens a localized error panel whose OK action depends on
        /// how far the run got.
        /// </summary>
        void HandleError(EnterErrorType type, string technicalMessage)
        {
            Debug.LogError(technicalMessage);
            
            LocalizedString primaryLS = _errorLocalizationService.GetPrimary(type);
            LocalizedString additionalLS = _errorLocalizationService.GetSecondary(type);
            LocalizedString okLS = _errorLocalizationService.GetOk(type);

            PanelRequest request;

            // Once scene loading has started, OK returns to the hub from the game. Before that, it
            // only hides the loading screen.
            if (_currentContext?.HasStartedSceneLoad ?? false)
            {
                request = new PanelRequest
                {
                    PrimaryMessageLS = primaryLS,
                    AdditionalMessageLS = additionalLS,
                    IconType = PanelIconType.Error,
                    OkCallback = ToMain,
                    OkLocalizationLS = okLS,
                    OverrideOkCallback = true
                };
            }
            else
            {
                request = new PanelRequest
                {
                    PrimaryMessageLS = primaryLS,
                    AdditionalMessageLS = additionalLS,
                    IconType = PanelIconType.Error,
                    OkCallback = _loadingCanvas.StopLoadingScreen,
                    OkLocalizationLS = okLS,
                    OverrideOkCallback = true
                };
            }

            _panelService.OpenPanel(request);
            
            // Starts the asynchronous hub return and logs its errors instead of losing them.
            void ToMain()
            {
                GameHubReturner.ReturnToHubFromGame().Forget(Debug.LogException);
            }
        }
    }
}
