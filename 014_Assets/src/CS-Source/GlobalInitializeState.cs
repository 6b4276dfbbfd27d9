/*
 * First state of the app: it shows the loading screen, waits for localization, initializes the
 * settings canvas and sound, and signs in to Unity Services. It then loads the hub scene and
 * raises StateFinished to advance the machine.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Unity.Services.Authentication;
using Unity.Services.Core;

public class GlobalInitializeState : IState
{
    private readonly AppState _appState;

    public event Action<object> StateFinished;
    public bool isFinished { get; private set; }

    public GlobalInitializeState(AppState appState)
    {
        _appState = appState;
        Debug.Log($"Created Global Init State");
    }

    public void Enter(object context = null)
    {
        isFinished = false;
        Debug.Log($"Global Initing...");
        // Enter returns at once and the work continues asynchronously, so the soft transition
        // happens later, when Init completes.
        EnterSafe().Forget();
    }

    private async UniTaskVoid EnterSafe()
    {
        try
        {
            await Init();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            Debug.LogError("[Boot] Global initialization failed - app cannot proceed past the loading screen: " + ex.Message);
        }
    }

    public async UniTask Init()
    {
        GameGeneralConfig gameConfig = ServiceLocator.Resolve<GameGeneralConfig>();

        LoadingCanvas loadingCanvas = ServiceLocator.Resolve<LoadingCanvas>();
        loadingCanvas.Init(gameConfig.loadingTime, gameConfig.spriteRotationSpeed);
        loadingCanvas.StartLoadingScreen();

        // Must be initialized before any view calls LocalizationSettings.StringDatabase.GetLocalizedString
        await LocalizationSettings.InitializationOperation;

        ServiceLocator.Resolve<SettingsCanvas>().Init();
        ServiceLocator.Resolve<SoundManager>().Init();

        // Initialize Unity Services and sign in anonymously.
        await UnityServices.Instance.InitializeAsync().AsUniTask();
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync().AsUniTask();
        }

        await SceneManager.LoadSceneAsync(gameConfig.hubSceneName);

        // The finish flag and result are set before StateFinished, because raising it makes the
        // machine exit this state and enter the next one straight away.
        isFinished = true;
        _appState.SetStateResult(GetType(), 0);
        StateFinished?.Invoke(null);
    }

    public void Exit(object context = null)
    {
        Debug.Log($"Bootstrap complete. Exiting state");
    }

    /// <summary>
    /// Forcing an exit only logs an error and never raises StateFinished, so this state cannot be
    /// skipped.
    /// </summary>
    public void ForceExit(object context = null)
    {
        if (!isFinished)
        {
            Debug.LogError("ForceExit from BootstrapState is prohibited!");
        }
    }
}
