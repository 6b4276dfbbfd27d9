/*
 * Fills the enter-pipeline context with project metadata. Each run fetches the projects repository
 * and app state from ServiceLocator and fails if the repository is null. It then takes the
 * description from the context or, by ProjectId, from the repository. For remote content it copies
 * the thumbnail and titles onto the context and the loading canvas, and fills a missing download
 * URL or size from the description's current-platform entry. It also derives the archive flag and
 * content name from the URL. Errors leave as EnterPipelineException, and anything unexpected is
 * wrapped with Unknown.
 */
using Cysharp.Threading.Tasks;
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace DORVILIN.Relay.Bootstrap
{
    /// <summary>
    /// Enter-pipeline stage that resolves project metadata onto the context before
    /// content preparation / host / content config: project description, thumbnail,
    /// display names, loading-canvas update, and remote url / size / archive flags.
    /// </summary>
    public class ProjectMetadataResolverService : ServiceOperation
    {
        private ProjectsRepository _projectRepo;
        private AppState _appState;

        public override void Cancel()
        {
            base.Cancel();
        }

        public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken externalToken)
        {
            Status = ServiceStatus.Running;
            Progress01 = 0f;
            ProgressMessage = "Resolving project metadata";
            _projectRepo = ServiceLocator.Resolve<ProjectsRepository>();
            _appState = ServiceLocator.Resolve<AppState>();
            // The linked source lets Cancel work through the base class; this method itself never
            // checks the token.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(externalToken);

            try
            {
                CheckProjectsDataStoreError(ctx);

                ProjectDescription desc = null;

                desc = GetProjectDescription(ctx, desc);

                // Resolve display names / thumbnail / remote url for remote content.
                if (ctx.IsRemoteContent)
                {
                    // Reaching here with remote content means GetProjectDescription found a
                    // description on the context or in the repository, since its other paths
                    // throw.
                    ctx.ProjectDescription = desc;
                    ctx.Thumbnail = desc.Thumbnail;
                    ctx.ProjectDisplayNameEn = desc.ProjectTitleEn;
                    ctx.ProjectDisplayNameRu = desc.ProjectTitleRu;
                    ctx.LoadingCanvas.SetLoadingStateMainText(ctx.ProjectDisplayNameRu, ctx.ProjectDisplayNameEn);
                    ctx.LoadingCanvas.SetLoadingStateSprite(ctx.Thumbnail);

                    // Remote url: taken from the description's platform download when the url or size is missing.
                    if (string.IsNullOrEmpty(ctx.RemoteUrlRoot) || ctx.RemoteFileSize <= 0)
                    {
                        var dl = desc.GetDownloadURLForCurrentPlatform();
                        // HandleNoDownloadUrlError always throws, so dl is non-null on the next
                        // line.
                        if (dl == null || string.IsNullOrEmpty(dl.downloadURL))
                        {
                            HandleNoDownloadUrlError();
                        }
                        ctx.RemoteUrlRoot = dl.downloadURL;
                        ctx.RemoteFileSize = dl.fileSize;
                    }

                    // The suffix check is case-sensitive: "rooms/Lobby.zip" gives an archive named
                    // "Lobby", while a URL ending in ".ZIP" counts as not archived.
                    ctx.IsContentInArchive = ctx.RemoteUrlRoot.EndsWith(".zip");
                    ctx.ContentName = Path.GetFileNameWithoutExtension(ctx.RemoteUrlRoot);
                }

                Progress01 = 1f;
                ProgressMessage = "Project metadata resolved";
                Status = ServiceStatus.Completed;

                await UniTask.CompletedTask;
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
                ErrorMessage = "Project metadata resolving cancelled.";
                Debug.LogError(ErrorMessage);
                throw;
            }
            catch (Exception ex)
            {
                Status = ServiceStatus.Failed;
                ErrorType = EnterErrorType.Unknown;
                ErrorMessage = $"Project metadata resolving failed: {ex.Message}";
                Debug.LogError(ex);
                throw new EnterPipelineException(ErrorType, ErrorMessage);
            }
        }

        /// <summary>
        /// Looks first at the context's description, then at the repository by ProjectId. With
        /// neither, only remote content is an error; local content returns null.
        /// </summary>
        private ProjectDescription GetProjectDescription(EnterPipelineContext ctx, ProjectDescription desc)
        {
            if (ctx.ProjectDescription != null)
            {
                desc = ctx.ProjectDescription;
                Debug.LogError("Project Info Located: " + desc.ProjectTitleRu);
                // The context's ProjectId is overwritten from the description. RoomName is filled
                // only when null, so an empty string is kept.
                ctx.ProjectId = desc.ProjectID;
                ctx.RoomName ??= desc.ProjectTitleRu;
                _appState.СurrentProjectDescription = desc;
            }
            else if (!string.IsNullOrEmpty(ctx.ProjectId))
            {
                Debug.LogError("ProjectId is Null or Empty");
                // A repository hit is only returned and stored on app state.
                // ctx.ProjectDescription is set later by RunAsync, and only for remote content.
                if (!_projectRepo.TryGet(ctx.ProjectId, out desc))
                {
                    Debug.LogError("ProjectId is Not Found In Repo, Trying to Get From Web");
                    TryGetProjectDescriptionFromWeb(ctx);
                }
                else
                {
                    Debug.LogError("Project Info Located: " + desc.ProjectTitleRu);
                    _appState.СurrentProjectDescription = desc;
                }
            }
            else if (ctx.IsRemoteContent)
            {
                HandleNoMetadataError();
            }

            return desc;
        }
        
        private void HandleNoDownloadUrlError()
        {
            ErrorType = EnterErrorType.NoDownloadUrl;
            ErrorMessage = "No download URL for this platform.";
            Debug.LogError(ErrorMessage);
            throw new EnterPipelineException(ErrorType, ErrorMessage);
        }

        private void HandleNoMetadataError()
        {
            ErrorType = EnterErrorType.ProjectMetadataNotFound;
            ErrorMessage = "No ProjectDescription or ProjectId to resolve metadata.";
            Debug.LogError(ErrorMessage);
            throw new EnterPipelineException(ErrorType, ErrorMessage);
        }

        private void TryGetProjectDescriptionFromWeb(EnterPipelineContext ctx)
        {
                    // Throws ProjectMetadataNotFound with the ProjectId in the message.
                    ErrorType = EnterErrorType.ProjectMetadataNotFound;
                    ErrorMessage = $"ProjectDescription not found for ProjectId={ctx.ProjectId}.";
                    Debug.LogError(ErrorMessage);
                    throw new EnterPipelineException(ErrorType, ErrorMessage);
        }

        private void CheckProjectsDataStoreError(EnterPipelineContext ctx)
        {
            // Runs before any lookup so a null repository fails as ProjectMetadataNotFound instead
            // of as a NullReferenceException wrapped as Unknown.
            if (_projectRepo == null)
            {
                ErrorType = EnterErrorType.ProjectMetadataNotFound;
                ErrorMessage = "Projects Data Storage or its content is null.";
                Debug.LogError(ErrorMessage);
                throw new EnterPipelineException(ErrorType, ErrorMessage);
            }
        }
    }
}
