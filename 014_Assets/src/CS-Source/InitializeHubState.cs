/*
 * Hub setup state that runs after the hub scene is loaded. It finds the scene's SceneLinksHolder,
 * registers its components as local services and initializes them in a fixed order. It then
 * applies any pending project target and return context, hides the loading screen and finishes
 * synchronously within Enter.
 */
using System;
using DORVILIN.Relay.Bootstrap;
using UnityEngine;

public class InitializeHubState : IState
{
    private readonly AppState _appState;

    public event Action<object> StateFinished;
    public bool isFinished { get; private set; }

    public InitializeHubState(AppState appState)
    {
        _appState = appState;
        Debug.Log("Created Init State");
    }

    public void Enter(object context = null)
    {
        isFinished = false;
        Debug.Log("Initializing...");

        Init();
    }

    public void Init()
    {
        // If no SceneLinksHolder exists in the loaded scenes, this is null and the field reads
        // below throw NullReferenceException.
        SceneLinksHolder sceneLinksHolder = UnityEngine.Object.FindAnyObjectByType<SceneLinksHolder>();

        ServiceLocator.RegisterLocal(new DORVILIN.Relay.Bootstrap.GameEnterController());
        ServiceLocator.RegisterLocal(sceneLinksHolder);
        ServiceLocator.RegisterLocal(sceneLinksHolder.navigator);
        ServiceLocator.RegisterLocal(sceneLinksHolder.projectsGridView);
        ServiceLocator.RegisterLocal(sceneLinksHolder.relayFrontend);
        ServiceLocator.RegisterLocal(sceneLinksHolder.groupColorsStore);
        ServiceLocator.RegisterLocal(sceneLinksHolder.projectsHubManager);
        ServiceLocator.RegisterLocal(sceneLinksHolder.enterErrorLocalizationService);
        ServiceLocator.RegisterLocal(sceneLinksHolder.hubTabsController);
        ServiceLocator.RegisterLocal(sceneLinksHolder.selectedProjectController);
        ServiceLocator.RegisterLocal(sceneLinksHolder.enterCodeController);
        // The Init calls run only after every registration above, so each component can resolve
        // the others.
        ServiceLocator.Resolve<ProjectsGridView>().Init();
        ServiceLocator.Resolve<Navigator>().Init();
        ServiceLocator.Resolve<GroupColorsStore>().Init();
        ServiceLocator.Resolve<HubTabsController>().Init();
        ServiceLocator.Resolve<RelayFrontend>().Init();
        ServiceLocator.Resolve<SelectedProjectController>().Init();
        ServiceLocator.Resolve<EnterCodeController>().Init();
        ServiceLocator.Resolve<ProjectsHubManager>().Init();
        ServiceLocator.Resolve<GameEnterController>().Init();
        // A project target stored at boot from launch arguments is applied only now, after the hub
        // views have been initialized.
        ServiceLocator.Resolve<ProjectTargetService>().TryApplyPendingTarget();

        HubReturnContext.ApplyIfPending();

        _appState.SetStateResult(GetType(), 0);
        ServiceLocator.Resolve<LoadingCanvas>().StopLoadingScreen();
        isFinished = true;
        // Raising StateFinished here runs the next soft transition before Enter returns.
        StateFinished?.Invoke(null);
    }

    public void Exit(object context = null)
    {
        Debug.Log("Initialization complete. Exiting state");
    }

    public void ForceExit(object context = null)
    {
        if (!isFinished)
        {
            Debug.LogError("ForceExit from InitState is prohibited!");
        }
    }
}
