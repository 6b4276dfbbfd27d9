/*
 * Takes project launch commands, from in-app calls or from an external source, and carries them
 * out on the projects hub, holding at most one command that cannot run yet. Every public entry
 * point funnels into SetLaunchCommandInternal. That method marks the command external if asked,
 * normalizes its project id, and then either applies it, focuses the hub on the project and
 * applies it, or stores it in _pendingLaunchCommand. A later call to TryApplyPendingTarget retries
 * the stored command. Subscribers follow progress through TargetSet, TargetQueued and
 * TargetApplied, each carrying the project id.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class ProjectTargetService : IServiceEntry
{
    public event Action<string> TargetSet;
    public event Action<string> TargetApplied;
    public event Action<string> TargetQueued;
    /// <summary>
    /// The single command waiting for the hub or for a successful focus; each newly queued command
    /// replaces it, and every successful apply in SetLaunchCommandInternal or TryApplyPendingTarget
    /// clears it.
    /// </summary>
    private ProjectLaunchCommand _pendingLaunchCommand;

    public void SetTarget(string projectIdOrUrl)
    {
        // The bool goes both into CreateLegacy and into isExternal, so SetTarget and
        // SetExternalTarget differ only in that flag.
        var command = ProjectLaunchCommand.CreateLegacy(projectIdOrUrl, false);
        SetLaunchCommandInternal(command, false);
    }
    public void SetExternalTarget(string projectIdOrUrl)
    {
        var command = ProjectLaunchCommand.CreateLegacy(projectIdOrUrl, true);
        SetLaunchCommandInternal(command, true);
    }
    public void SetLaunchCommand(ProjectLaunchCommand command)
    {
        SetLaunchCommandInternal(command, false);
    }
    public void SetExternalLaunchCommand(ProjectLaunchCommand command)
    {
        SetLaunchCommandInternal(command, true);
    }
    public bool HasPendingTarget()
    {
        return _pendingLaunchCommand != null;
    }

    /// <summary>
    /// Retries the stored command; returns false and keeps it while the hub isn't ready or focusing
    /// fails, so the caller can simply call again later.
    /// </summary>
    public bool TryApplyPendingTarget()
    {
        if (_pendingLaunchCommand == null)
            return false;

        if (!IsHubReady())
            return false;
        var command = _pendingLaunchCommand.Clone();
        // A stored command without a project id runs straight away, is cleared, and raises no
        // event.
        if (!RequiresProjectFocus(command))
        {
            ApplyLaunchCommand(command);
            _pendingLaunchCommand = null;
            return true;
        }

        // No TargetSet is raised on this path, unlike SetLaunchCommandInternal; only TargetApplied
        // on success.
        if (TryFocusNow(command.ProjectId, command.IsExternal))
        {
            ApplyLaunchCommand(command);
            if (!string.IsNullOrWhiteSpace(command.ProjectId))
                TargetApplied?.Invoke(command.ProjectId);
            _pendingLaunchCommand = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The order of checks matters: an external command arriving while the hub is missing is stored
    /// before anything else is tried, so it raises only TargetQueued and never TargetSet. The same
    /// command with the hub up raises TargetSet, then TargetApplied if focus succeeds or
    /// TargetQueued if it fails.
    /// </summary>
    private void SetLaunchCommandInternal(ProjectLaunchCommand command, bool isExternal)
    {
        if (command == null)
            return;

        var resolved = command.Clone();
        // isExternal can only switch the flag on: a command already marked external stays external
        // even when it arrives through SetLaunchCommand.
        resolved.IsExternal = isExternal || resolved.IsExternal;
        // Normalizing before any check means events, focus lookups and the pending slot all see
        // the normalized id.
        if (!string.IsNullOrWhiteSpace(resolved.ProjectId))
            resolved.ProjectId = ProjectLaunchParser.NormalizeProjectId(resolved.ProjectId);

        // Fire-and-forget backend check, started before the readiness check so an unknown project
        // is reported whether the command runs now or waits; Forget leaves its exceptions
        // unobserved here.
        if (resolved.IsExternal && RequiresProjectFocus(resolved))
            ReportIfProjectUnknown(resolved).Forget();

        if (resolved.IsExternal && !IsHubReady())
        {
            _pendingLaunchCommand = resolved;
            if (!string.IsNullOrWhiteSpace(resolved.ProjectId))
                TargetQueued?.Invoke(resolved.ProjectId);
            return;
        }

        // Without a project id there is nothing to focus, so the command runs at once and also
        // drops any older stored command.
        if (!RequiresProjectFocus(resolved))
        {
            ApplyLaunchCommand(resolved);
            _pendingLaunchCommand = null;
            return;
        }

        TargetSet?.Invoke(resolved.ProjectId);

        // A non-external command can still get here with no hub: TryFocusNow returns false when
        // ProjectsHubManager isn't registered, so the command falls through to the pending path.
        if (TryFocusNow(resolved.ProjectId, resolved.IsExternal))
        {
            ApplyLaunchCommand(resolved);
            TargetApplied?.Invoke(resolved.ProjectId);
            _pendingLaunchCommand = null;
            return;
        }

        // Focus failed: keep the command for TryApplyPendingTarget and start loading the project's
        // data in the background.
        _pendingLaunchCommand = resolved;
        TargetQueued?.Invoke(resolved.ProjectId);
        EnsureDataForPending(resolved.ProjectId).Forget();
    }

    /// <summary>
    /// Focus is needed exactly when the command names a project; a blank or whitespace id counts as
    /// none.
    /// </summary>
    private bool RequiresProjectFocus(ProjectLaunchCommand command)
    {
        return command != null && !string.IsNullOrWhiteSpace(command.ProjectId);
    }

    /// <summary>
    /// OpenEditor wins over Mode. The project lookup leaves project null when the id is blank or
    /// the repository has no entry, and that null is passed on. A Mode other than ModelsGallery or
    /// SingleModel does nothing.
    /// </summary>
    private void ApplyLaunchCommand(ProjectLaunchCommand command)
    {
        if (command == null)
            return;

        if (command.OpenEditor)
        {
            ProjectDescription project = null;
            if (!string.IsNullOrWhiteSpace(command.ProjectId))
                ServiceLocator.Resolve<ProjectsRepository>().TryGet(command.ProjectId, out project);
            ServiceLocator.Resolve<ModelEnterController>().OpenFromLaunchCommand(command, project);
            return;
        }

        switch (command.Mode)
        {
            case ProjectLaunchMode.ModelsGallery:
                ApplyGalleryLaunch(command);
                break;
            case ProjectLaunchMode.SingleModel:
                ApplySingleModelLaunch(command);
                break;
        }
    }

    /// <summary>
    /// Picks the gallery source in three steps. First come items carried by the command itself.
    /// Next is a request the project builds from its declared gallery. Last is a plain gallery
    /// request whose SourceKind is DeclaredInProject only if the project reports a model gallery,
    /// otherwise None.
    /// </summary>
    private void ApplyGalleryLaunch(ProjectLaunchCommand command)
    {
        ProjectDescription project = null;
        var repository = ServiceLocator.Resolve<ProjectsRepository>();
        if (!string.IsNullOrWhiteSpace(command.ProjectId))
            repository.TryGet(command.ProjectId, out project);

        var modelEnter = ServiceLocator.Resolve<ModelEnterController>();
        if (command.GalleryItems != null && command.GalleryItems.Count > 0)
        {
            modelEnter.Open(new ModelOpenRequest
            {
                ProjectId = command.ProjectId,
                ProjectTitleRu = project?.ProjectTitleRu,
                ProjectTitleEn = project?.ProjectTitleEn,
                ProjectLink = project?.PortfolioLink,
                OpenGallery = true,
                SourceKind = ModelSourceKind.DeclaredInProject,
                MenuMode = command.MenuMode,
                GalleryLoadingMode = command.GalleryLoadingMode,
                PreferLocalFallbacksForTesting = command.PreferLocalFallbacksForTesting,
                GalleryItems = CloneItems(command.GalleryItems)
            });
            return;
        }

        if (project != null && project.TryBuildDeclaredGalleryRequest(out var declaredRequest, command.GalleryLoadingMode, command.PreferLocalFallbacksForTesting))
        {
            // A command menu mode of Default keeps the one the project's request chose; any other
            // value overrides it.
            declaredRequest.MenuMode = command.MenuMode == ModelSceneMenuMode.Default ? declaredRequest.MenuMode : command.MenuMode;
            modelEnter.Open(declaredRequest);
            return;
        }

        modelEnter.Open(new ModelOpenRequest
        {
            ProjectId = command.ProjectId,
            ProjectTitleRu = project?.ProjectTitleRu,
            ProjectTitleEn = project?.ProjectTitleEn,
            ProjectLink = project?.PortfolioLink,
            OpenGallery = true,
            SourceKind = project != null && project.HasModelGallery() ? ModelSourceKind.DeclaredInProject : ModelSourceKind.None,
            MenuMode = command.MenuMode,
            GalleryLoadingMode = command.GalleryLoadingMode,
            PreferLocalFallbacksForTesting = command.PreferLocalFallbacksForTesting
        });
    }

    private void ApplySingleModelLaunch(ProjectLaunchCommand command)
    {
        ProjectDescription project = null;
        var repository = ServiceLocator.Resolve<ProjectsRepository>();
        if (!string.IsNullOrWhiteSpace(command.ProjectId))
            repository.TryGet(command.ProjectId, out project);

        var request = new ModelOpenRequest
        {
            ProjectId = command.ProjectId,
            ProjectTitleRu = project?.ProjectTitleRu,
            ProjectTitleEn = project?.ProjectTitleEn,
            ProjectLink = project?.PortfolioLink,
            ModelId = command.ModelId,
            ModelPath = command.ModelPath,
            SourceKind = ResolveSourceKind(command.ModelPath, project != null && project.HasModelGallery()),
            OpenGallery = false,
            MenuMode = command.MenuMode,
            GalleryLoadingMode = command.GalleryLoadingMode,
            PreferLocalFallbacksForTesting = command.PreferLocalFallbacksForTesting
        };
        ServiceLocator.Resolve<ModelEnterController>().Open(request);
    }

    /// <summary>
    /// Never returns null and drops null entries; for example, [a, null, b] gives a new list of two
    /// clones.
    /// </summary>
    private System.Collections.Generic.List<ModelGalleryItemSource> CloneItems(System.Collections.Generic.List<ModelGalleryItemSource> items)
    {
        var result = new System.Collections.Generic.List<ModelGalleryItemSource>();
        if (items == null)
            return result;

        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item != null)
                result.Add(item.Clone());
        }

        return result;
    }

    private ModelSourceKind ResolveSourceKind(string modelPath, bool declaredInProject)
    {
        if (declaredInProject)
            return ModelSourceKind.DeclaredInProject;

        if (string.IsNullOrWhiteSpace(modelPath))
            return ModelSourceKind.None;

        if (modelPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            modelPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return ModelSourceKind.RemoteUrl;
        }

        return ModelSourceKind.LocalFile;
    }

    /// <summary>
    /// External commands use TryFocusProjectExternal and others use TryFocusProjectInGraph; a blank
    /// id or an unregistered hub manager gives false without calling either.
    /// </summary>
    private bool TryFocusNow(string projectId, bool isExternal)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return false;

        if (ServiceLocator.TryResolve<ProjectsHubManager>(out var manager) && manager != null)
        {
            if (!isExternal)
                return manager.TryFocusProjectInGraph(projectId);

            return manager.TryFocusProjectExternal(projectId);
        }

        return false;
    }

    /// <summary>
    /// Ready means both HubTabsController and ProjectsHubManager resolve to non-null instances;
    /// TryFocusNow by itself checks only the manager.
    /// </summary>
    private bool IsHubReady()
    {
        return ServiceLocator.TryResolve<HubTabsController>(out var hubControler)
               && hubControler != null
               && ServiceLocator.TryResolve<ProjectsHubManager>(out var manager)
               && manager != null;
    }
    

    // A launch whose project the backend doesn't know goes to the launch error presenter.
    private async UniTask ReportIfProjectUnknown(ProjectLaunchCommand command)
    {
        if (await ServiceLocator.Resolve<ProjectsLoadingBackend>().GetProjectById(command.ProjectId, System.Threading.CancellationToken.None) != null)
            return;

        var result = new ProjectLaunchParseResult { Command = command, DebugLaunchOutput = command.DebugLaunchOutput, FallbackToHub = command.FallbackToHub };
        result.AddIssue(ProjectLaunchIssueType.ProjectNotFound, command.ProjectId);
        ProjectLaunchErrorPresenter.Handle(result);
    }

    /// <summary>
    /// Background load for a queued project. It fetches the project with a 5000 ms limit, queues
    /// its thumbnail with disk caching, and makes sure a repository entry exists. The outer catch
    /// swallows every failure, timeouts included.
    /// </summary>
    private async UniTask EnsureDataForPending(string projectId)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(projectId))
                return;
            var PendingFocusCts = new System.Threading.CancellationTokenSource(5000);

            try
            {
                var projectsQuery = ServiceLocator.Resolve<ProjectsQueryService>();
                var projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
                var thumbs = ServiceLocator.Resolve<ProjectThumbnailService>();

                var project = await projectsQuery.EnsureProjectById(
                    projectId,
                    PendingFocusCts.Token);

                if (project != null &&
                    !string.IsNullOrWhiteSpace(project.ThumbnailUrl))
                {
                    // EnsureThumbnail only queues the download and returns, so this method does
                    // not wait for the image.
                    thumbs.EnsureThumbnail(projectId, project.ThumbnailUrl, true, PendingFocusCts.Token);
                }

                // Reached only when the fetch didn't throw, including when it returned null.
                projectsRepository?.GetOrCreate(projectId);
            }
            finally
            {
                PendingFocusCts.Dispose();
            }
        }
        catch
        {
        }
    }
}
