/*
 * Moves the client from the enter pipeline into the running game. It clears the local simulation
 * world and leaves the current app state, then loads the main scene. After that it waits for
 * Entities content delivery before additively loading the content scene. Fields resolved at the
 * start of RunAsync are used by the helpers that follow, and progress is reported through
 * Progress01 and ProgressMessage. A UniTaskCompletionSource links the delivery callback back to
 * the awaiting pipeline, so success, failure or cancellation in the callback ends RunAsync.
 * Outcomes are recorded in Status, and failures leave as EnterPipelineException.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DORVILIN.Bootstrap;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.Components;
using DORVILIN.Helpers;
using DORVILIN.Relay.Bootstrap;
using Unity.Entities;
using Unity.Entities.Content;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ContentLoadService : ServiceOperation
{
    /// <summary>
    /// Progress weights: preparation reaches 0.05, and the main scene adds up to 0.45, so a main
    /// load at progress 0.5 shows 0.05 + 0.5 * 0.45 = 0.275. The content phase starts from 0.5 and
    /// adds up to k_LoadContentScene.
    /// </summary>
    private const float k_Prepare         = 0.05f;
    private const float k_LoadMainScene   = 0.45f;
    private const float k_LoadContentScene = 0.45f;

    /// <summary>
    /// Filled from ServiceLocator in RunAsync; RunPostGameSceneLoad and LoadWithContentDelivery
    /// read them, so they must not run before RunAsync has resolved these.
    /// </summary>
    private GameGeneralConfig _gameGeneralConfig;
    private AppStateMachine   _appStateMachine;
    private UserSettings      _userSettings;

    public override void Cancel()
    {
        base.Cancel();
    }

    #region Main

    public override async UniTask RunAsync(EnterPipelineContext ctx, CancellationToken token)
    {
        Status = ServiceStatus.Running;

        try
        {
            // Set before anything can throw, so the context records that a scene load began even
            // when this operation later fails.
            ctx.HasStartedSceneLoad = true;

            _gameGeneralConfig = ServiceLocator.Resolve<GameGeneralConfig>();
            _appStateMachine   = ServiceLocator.Resolve<AppStateMachine>();
            _userSettings      = ServiceLocator.Resolve<UserSettings>();

            RelayFrontend frontend = ctx.RelayFrontend;
            // Thrown inside the try, so it reaches the EnterPipelineException handler below, which
            // records it and rethrows it.
            if (frontend == null)
                throw new EnterPipelineException(EnterErrorType.InternalRoomLoadError,
                    "Frontend is null");

            ProgressMessage = "Preparing worlds";
            Progress01      = k_Prepare;

            // The client netcode world becomes the default injection world only when none is set
            // yet; an existing default is kept.
            frontend.DestroyLocalSimulationWorld();
            World stateWorld = NetCodeWorlds.ClientWorld;
            World.DefaultGameObjectInjectionWorld ??= stateWorld;

            // The current app state is torn down before any scene loads, and cancellation is
            // checked only after that teardown.
            _appStateMachine.CurrentState.ForceExit();
            token.ThrowIfCancellationRequested();

            await LoadWithContentDelivery(ctx, token);

            Status = ServiceStatus.Completed;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is not rethrown: the caller's await finishes normally and only Status
            // shows Canceled.
            Status = ServiceStatus.Canceled;
        }
        catch (EnterPipelineException exception)
        {
            // Pipeline errors keep their own error type and propagate unchanged.
            ErrorType    = exception.ErrorType;
            ErrorMessage = exception.Message;
            Status       = ServiceStatus.Failed;
            throw;
        }
        catch (Exception exception)
        {
            // Any other exception becomes InternalRoomLoadError; the new exception carries only
            // the original message, not its type or stack.
            ErrorType    = EnterErrorType.InternalRoomLoadError;
            ErrorMessage = exception.Message;
            Status       = ServiceStatus.Failed;
            throw new EnterPipelineException(ErrorType, exception.Message);
        }
    }
    #endregion

    #region Editor
    /// <summary>
    /// Same scene sequence without content delivery, using fixed progress values (0.14, 0.32)
    /// instead of polling each operation; the token is only observed at the final Yield.
    /// </summary>
    private async UniTask LoadEditorMode(EnterPipelineContext ctx, CancellationToken token)
    {
        // Фаза 1: Загружаем основную сцену
        ProgressMessage = "Loading main scene";
        Progress01      = 0.14f;

        var mainOp = SceneManager.LoadSceneAsync(_gameGeneralConfig.gameSceneName);
        await mainOp;

        // User info goes into the client world after the single-mode main scene load and before
        // the content scene.
        RunPostGameSceneLoad();

        // Фаза 2: Загружаем контент-сцену (Additive)
        ProgressMessage = "Loading content scene";
        Progress01      = 0.32000002f;

        var contentOp = SceneManager.LoadSceneAsync(
            _gameGeneralConfig.contentSceneName,
            LoadSceneMode.Additive
        );
        await contentOp;

        // Фаза 3: Пост-обработка
        ctx.PostContentLoad?.Invoke();

        var gameMenu = UnityEngine.Object.FindAnyObjectByType<DORVILIN.Bootstrap.Frontend.GameMenu>();
        if (gameMenu != null)
            gameMenu.Init();

        // One Update frame passes after GameMenu.Init before the worlds are told scene init is
        // done.
        await UniTask.Yield(PlayerLoopTiming.Update, token);
        ThrowSceneInitDone();

        // Фаза 4: Завершение
        Progress01      = 1f;
        ProgressMessage = "Complete";
    }
    #endregion
    
    private async UniTask LoadWithContentDelivery(EnterPipelineContext ctx, CancellationToken token)
    {
        // ── 1. URL ──
        string url = ctx.UnpackedRoomPath;
        // Backslashes become slashes and one trailing slash is kept; for example local "rooms\a\"
        // gives "rooms/a/", and remote content with subfolder S gives "rooms/a/S/".
        url = ctx.IsRemoteContent
            ? url.Replace('\\', '/').TrimEnd('/') + "/" + ctx.GetPlatformSubfolder() + "/"
            : url.Replace('\\', '/').TrimEnd('/') + "/";

        if (Application.platform != RuntimePlatform.WindowsPlayer)
            url = "file://" + url;

        // ── 2. Cache path ──
        string cachePath = Application.persistentDataPath +
                           _gameGeneralConfig.relativeCachePath;

        // ── 3. Инициализация Entities Content ──
        RuntimeContentManager.Cleanup(out var _);
            // The runtime content manager is cleaned up and reinitialized before any catalog is
            // loaded, so state from an earlier run does not carry over.
            RuntimeContentManager.Initialize();
            RuntimeContentSystem.LoadContentCatalog("", null, "all", false);
            
            
        // ── 4. Загружаем основную сцену ──
        ProgressMessage = "Loading main scene";
        var mainOp = SceneManager.LoadSceneAsync(_gameGeneralConfig.gameSceneName);
        // Polled once per Update so progress tracks the operation and cancellation is checked each
        // frame.
        while (!mainOp.isDone)
        {
            Progress01 = k_Prepare + mainOp.progress * k_LoadMainScene;
            token.ThrowIfCancellationRequested();
            await UniTask.Yield(PlayerLoopTiming.Update, token);
        }

        
        // Waits 500 ms of scaled game time after the main scene finishes, then pushes user info.
        await UniTask.Delay(500, ignoreTimeScale: false, PlayerLoopTiming.Update, token);
        RunPostGameSceneLoad();

        // ── 5. Content catalog + delivery ──
        var contentTcs = new Cysharp.Threading.Tasks.UniTaskCompletionSource();
        // Cancelling the token fails the completion source, so the await below throws
        // OperationCanceledException, which RunAsync records as Canceled.
        token.Register(() => contentTcs.TrySetException(
            new OperationCanceledException(token)));

        // The delivery callback can fire several times; this flag makes only the first
        // ready-or-later state start the content scene.
        bool contentSceneLoadStarted = false;
        string contentSceneName = _gameGeneralConfig.contentSceneName;

        // async void cannot surface exceptions to a caller, so every failure path ends in
        // contentTcs, where the awaiting method receives it.
        async void OnContentUpdate(ContentDeliveryGlobalState.ContentUpdateState state)
        {
            try
            {
                Debug.LogError(state);
                // Ошибка — нужно показать пользователю сообщение об ошибке
                if (state == ContentDeliveryGlobalState.ContentUpdateState.NoContentAvailable)
                {
                    // Fails the whole load with the URL in the message; no content scene is
                    // loaded.
                    contentTcs.TrySetException(new EnterPipelineException(
                        EnterErrorType.InternalRoomLoadError,
                        $"No content available at {url}"));
                    return;
                }

                // Relies on enum ordering: states below ContentReady are treated as intermediate
                // and ignored.
                if (state < ContentDeliveryGlobalState.ContentUpdateState.ContentReady)
                    return;
                
                if (contentSceneLoadStarted) return;
                contentSceneLoadStarted = true;

                // Хоп на main thread — SceneManager требует главный поток
                token.ThrowIfCancellationRequested();
                await UniTask.SwitchToMainThread(token);

                // Ждём sceneLoaded
                var sceneLoadedTask = WaitForSceneLoaded(contentSceneName, token);

                // The sceneLoaded subscription is made before LoadSceneAsync starts, so the event
                // cannot fire before anyone listens.
                var contentOp = SceneManager.LoadSceneAsync(
                    contentSceneName,
                    LoadSceneMode.Additive);

                // Фаза 2: Progress из операции (0.5->1.0)
                while (!contentOp.isDone)
                {
                    // Example: operation progress 0.9 gives 0.5 + 0.9 * 0.45 = 0.905; the final 1
                    // is set after the whole wait.
                    Progress01 = 0.5f + contentOp.progress * k_LoadContentScene;
                    token.ThrowIfCancellationRequested();
                    await UniTask.Yield(PlayerLoopTiming.Update, token);
                }

                // Фаза 3: Ждем sceneLoaded event
                await sceneLoadedTask;
                
                // Runs only after sceneLoaded for the content scene, so content objects exist when
                // PostContentLoad and GameMenu.Init run.
                ctx.PostContentLoad?.Invoke();
                var gameMenu = UnityEngine.Object.FindAnyObjectByType<global::DORVILIN.Bootstrap.Frontend.GameMenu>();
                if (gameMenu != null)
                    gameMenu.Init();
                await UniTask.Yield(PlayerLoopTiming.Update, token);
                Debug.LogError("Scene Init Throw");
                ThrowSceneInitDone();
                
                // TrySet calls mean the first of success, error or cancellation wins, and later
                // attempts on contentTcs are ignored.
                contentTcs.TrySetResult();
            }
            catch (OperationCanceledException ex)
            {
                contentTcs.TrySetException(ex);
            }
            catch (Exception ex)
            {
                contentTcs.TrySetException(ex);
            }
        }
        Debug.LogError("LINK " + url);
        // The catalog and delivery state share URL, cache path and the "root" set; from here
        // OnContentUpdate drives the rest of the load.
        RuntimeContentSystem.LoadContentCatalog(url, cachePath, "root", false);
        ContentDeliveryGlobalState.Initialize(url, cachePath, "root", OnContentUpdate);

        // ── 6. Фаза 2: Ждём загрузку entities из контента (0.5  ~  1.0) ──
        await contentTcs.Task;

        // Reached only when contentTcs completed successfully.
        Progress01      = 1f;
        ProgressMessage = "Complete";
    }
    /// <summary>
    /// Ожидает SceneManager.sceneLoaded event для указанной сцены.
    /// Если сцена уже загружена — возвращает завершённый task, иначе ждёт event.
    /// </summary>
    private async UniTask WaitForSceneLoaded(string sceneName, CancellationToken token)
    {
        // Returns at once when a scene with this name is already valid and loaded, without waiting
        // for a new sceneLoaded event.
        var scene = SceneManager.GetSceneByName(sceneName);
        if (scene.IsValid() && scene.isLoaded)
        {
            // Сцена уже загружена
            return;
        }

        // Создаём TCS для ожидания sceneLoaded события
        var tcs = new Cysharp.Threading.Tasks.UniTaskCompletionSource();

        void OnSceneLoaded(UnityEngine.SceneManagement.Scene loadedScene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            // Other scenes loading meanwhile are ignored; on a match the handler removes itself so
            // it fires once.
            if (loadedScene.name != sceneName) return;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            tcs.TrySetResult();
        }

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;

        // Регистрируем отмену — если токен отменён, откатываем подписку и выбрасываем
        token.Register(() =>
        {
            // After a success this still runs on later cancellation, but removing an absent
            // handler and TrySetException on a finished source do nothing.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            tcs.TrySetException(new OperationCanceledException(token));
        });

        await tcs.Task;
    }

    private static void ThrowSceneInitDone()
    {
        ClientSceneInitDone done = new ClientSceneInitDone(){isDone = true};
        MonoEcsBridge.ThrowComponentIntoClientWorld(done);
        // The server world gets its own component only when a server world exists and is still
        // created; otherwise only the client world is signalled.
        if (NetCodeWorlds.IsServerExist && NetCodeWorlds.ServerWorld.IsCreated)
        {
            done = new ClientSceneInitDone(){isDone = true};
            MonoEcsBridge.ThrowComponentIntoServerWorld(done);
            
        }
    }

    /// <summary>
    /// Передаёт имя и цвет кастомизации пользователя в клиентский мир.
    /// </summary>
    private void RunPostGameSceneLoad()
    {
        // The colour is sent as a six-digit RGB hex string without '#', for example pure red
        // becomes "FF0000".
        var nickname = _userSettings.GetNicknamePrefs();
        var color = UnityEngine.ColorUtility.ToHtmlStringRGB(_userSettings.GetCustomizationColor());
        MonoEcsBridge.ThrowComponentIntoClientWorld(new UserInfo
        {
            userName = nickname,
            userCustomizationColor = color
        });
    }
}
