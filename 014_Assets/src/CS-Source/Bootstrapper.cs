/*
 * Unity entry point that registers the global services, initializes them in a fixed order, reads
 * launch arguments into the shared AppState and starts the AppController. After Launch, a project
 * chosen on the command line goes to ProjectTargetService, either as a structured launch command
 * or as a bare project id. Local service registrations are cleared when this object is destroyed.
 */
using System;
using UnityEngine;

public class Bootstrapper : MonoBehaviour
{
    [SerializeField] private string _version;
    private AppState _appState;


    void Start()
    {
        // Registration must come first because the Resolve calls below look up instances created
        // there. Services resolved here but not created there must already be registered.
        RegisterGlobals();
        ServiceLocator.Resolve<CustomCursorHandler>().Init();
        ServiceLocator.Resolve<FileListener>().Init();
        ServiceLocator.Resolve<UserSettings>().Init();
        ServiceLocator.Resolve<ProjectThumbnailService>().Init();
        ServiceLocator.Resolve<RoomsService>().Init();
        ServiceLocator.Resolve<ProjectsQueryService>().Init();
        ServiceLocator.Resolve<ModelEnterController>().Init();
        ServiceLocator.Resolve<ModelSourceResolver>().Init();
        GameGeneralConfig gameGeneralConfig = ServiceLocator.Resolve<GameGeneralConfig>();
        // The frame-stall logger is enabled only on the WebGL player and only when the config flag
        // is set.
        FrameStallLogger.EnsureExists(Application.platform == RuntimePlatform.WebGLPlayer && gameGeneralConfig.webGLFrameStallLoggerEnabled);
        ServiceLocator.Resolve<TagColorsService>().Init();
        ServiceLocator.Resolve<ProjectsViewQueryController>().Init();
        RoomServiceWrapper.InitRoomInfoMongoWrapper(gameGeneralConfig.apiUrl);

        _appState = ServiceLocator.Resolve<AppState>();
        _appState.Init(_version);

        // Arguments are parsed only while isLaunchArgRead is false. The flag is set after Launch,
        // so a later Start with the same AppState keeps the earlier result.
        if (!_appState.isLaunchArgRead)
        {
            HandleLaunchArgs();
        }

        _appState.isCurrentProjectFocusProcessed = false;

        AppController appController = ServiceLocator.Resolve<AppController>();
        appController.Init();
        appController.Launch();
        _appState.isLaunchArgRead = true;

        // A pending structured command takes precedence over a bare project id, and the service
        // receives a clone rather than the stored command. Either path is skipped when
        // ProjectTargetService cannot be resolved.
        if (_appState.PendingLaunchCommand != null &&
            ServiceLocator.TryResolve<ProjectTargetService>(out ProjectTargetService pendingTargetService) &&
            pendingTargetService != null)
        {
            pendingTargetService.SetExternalLaunchCommand(_appState.PendingLaunchCommand.Clone());
        }
        else if (!string.IsNullOrWhiteSpace(_appState.ProjectIDToLaunch) &&
                 ServiceLocator.TryResolve<ProjectTargetService>(out ProjectTargetService projectTargetService) &&
                 projectTargetService != null)
        {
            projectTargetService.SetExternalTarget(_appState.ProjectIDToLaunch);
        }
    }

    private void RegisterGlobals()
    {
        ServiceLocator.RegisterGlobal(new ProjectsRepository());
        ServiceLocator.RegisterGlobal(new ProjectsLoadingBackend());
        ServiceLocator.RegisterGlobal(new ProjectsQueryService());
        ServiceLocator.RegisterGlobal(new ProjectTargetService());
        ServiceLocator.RegisterGlobal(new ProjectsViewQueryController());
        ServiceLocator.RegisterGlobal(new ProjectThumbnailService());
        ServiceLocator.RegisterGlobal(new ModelSourceResolver());
        ServiceLocator.RegisterGlobal(new TagColorsService());
        ServiceLocator.RegisterGlobal(new AppState());
        ServiceLocator.RegisterGlobal(new AppController());
        ServiceLocator.RegisterGlobal(new AppStateMachine());
        ServiceLocator.RegisterGlobal(new ProjectsDataStore());
        ServiceLocator.RegisterGlobal(new GraphProjectsDataStore());
        ServiceLocator.RegisterGlobal(new UserSettings());
        ServiceLocator.RegisterGlobal(new ModelEnterController());
    }

    private void HandleLaunchArgs()
    {
        string[] args = Environment.GetCommandLineArgs();

        // Both fields are reset first so values from an earlier run cannot survive when no
        // argument matches.
        _appState.ProjectIDToLaunch = "";
        _appState.PendingLaunchCommand = null;

        ProjectLaunchCommand structuredCommand = ProjectLaunchParser.ParseFromArgs(args);
        if (structuredCommand != null)
        {
            _appState.PendingLaunchCommand = structuredCommand.Clone();
            if (!string.IsNullOrWhiteSpace(structuredCommand.ProjectId))
            {
                _appState.ProjectIDToLaunch = ProjectLaunchParser.NormalizeProjectId(structuredCommand.ProjectId);
            }
            // Returning here means the legacy --projectId scan runs only when the structured
            // parser yields nothing.
            return;
        }

        // Legacy form: for args [exe, --projectId, abc], the first match takes abc as-is, without
        // normalization, and builds a legacy command from it. A trailing --projectId with no value
        // after it is ignored.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--projectId" && i + 1 < args.Length)
            {
                _appState.ProjectIDToLaunch = args[++i];
                _appState.PendingLaunchCommand = ProjectLaunchCommand.CreateLegacy(_appState.ProjectIDToLaunch, true);
                return;
            }
        }
    }

    void OnDestroy()
    {
        ServiceLocator.ClearLocal();
    }
}
