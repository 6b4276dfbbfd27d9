using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Контроллер входа в model-сцену.
/// Сервис, резолвится через ServiceLocator.
///
/// Принимает ModelOpenRequest, грузит model-сцену
/// и затем публикует запрос в событии RequestChanged.
/// Публикация идёт только после готовности сцены.
///
/// Вызов:
///   ModelEnterController ctrl = ServiceLocator.Resolve<ModelEnterController>();
///   ctrl.Open(request);
/// </summary>
public class ModelEnterController : IServiceEntry
{
    #region Deps

    /// <summary>Общие параметры игры.</summary>
    private GameGeneralConfig _gameGeneralConfig;

    /// <summary>Канвас загрузки.</summary>
    private LoadingCanvas _loadingCanvas;

    /// <summary>Резолвер источников моделей.</summary>
    private ModelSourceResolver _sourceResolver;

    /// <summary>Загрузчик модели для заранее открытого окна загрузки.</summary>
    private ModelAssetLoader _preloadAssetLoader;

    #endregion

    #region State

    /// <summary>Первая модель, загруженная до входа в model-сцену.</summary>
    private ModelAssetLoader.ModelLoadResult _preloadedFirstModel;

    /// <summary>Ключ заранее загруженной первой модели.</summary>
    private string _preloadedFirstModelKey;

    /// <summary>Идёт загрузка model-сцены.</summary>
    private bool _isSceneLoading;

    /// <summary>Идёт обработка входа в модельную сцену.</summary>
    private bool _isOpening;

    #endregion


    #region Events

    /// <summary>Событие готовности запроса для model-сцены.</summary>
    public event Action<ModelOpenRequest> RequestChanged;

    #endregion

    #region Props

    /// <summary>Последний обработанный запрос.</summary>
    public ModelOpenRequest CurrentRequest { get; private set; }

    #endregion


    #region Lifecycle

    /// <summary>
    /// Инициализация. Вызывается через IServiceEntry.Init().
    /// Резолвит зависимости и создаёт загрузчик для preload.
    /// </summary>
    public void Init()
    {
        _gameGeneralConfig = ServiceLocator.Resolve<GameGeneralConfig>();
        _loadingCanvas = ServiceLocator.Resolve<LoadingCanvas>();
        _sourceResolver = ServiceLocator.Resolve<ModelSourceResolver>();
        // The loader takes the config, so the config must be resolved first.
        _preloadAssetLoader = new ModelAssetLoader(_gameGeneralConfig);
    }

    #endregion

    #region Public API

    /// <summary>
    /// Попросить model-сцену открыть галерею проекта.
    /// ProjectDescription передаёт заявленный список моделей в общий ModelEnter.
    /// </summary>
    public void OpenGallery(
    ProjectDescription project,
    ModelSceneMenuMode menuMode = ModelSceneMenuMode.Full,
    GalleryLoadingMode galleryLoadingMode = GalleryLoadingMode.LoadOnDemand,
    bool preferLocalFallbacksForTesting = true)
    {
        if (project == null)
        {
            return;
        }

        // If the declared request cannot be built, a gallery request is made with project metadata
        // only.
        if (!project.TryBuildDeclaredGalleryRequest(
                out ModelOpenRequest request,
                galleryLoadingMode,
                preferLocalFallbacksForTesting))
        {
            request = new ModelOpenRequest
            {
                ProjectId = project.ProjectID,
                ProjectTitleRu = project.ProjectTitleRu,
                ProjectTitleEn = project.ProjectTitleEn,
                ProjectLink = project.PortfolioLink,
                OpenGallery = true,
                SourceKind = ModelSourceKind.DeclaredInProject,
                MenuMode = menuMode,
                GalleryLoadingMode = galleryLoadingMode,
                PreferLocalFallbacksForTesting = preferLocalFallbacksForTesting
            };
        }
        else
        {
            // The caller's viewer options override whatever TryBuildDeclaredGalleryRequest set.
            request.MenuMode = menuMode;
            request.GalleryLoadingMode = galleryLoadingMode;
            request.PreferLocalFallbacksForTesting = preferLocalFallbacksForTesting;
        }

        Open(request);
    }


    /// <summary>
    /// Открыть model-сцену по команде запуска.
    /// Если передан ProjectDescription, viewer знает исходный проект.
    /// </summary>
    public void OpenFromLaunchCommand(ProjectLaunchCommand command, ProjectDescription projectDescription = null)
    {
        if (command == null)
        {
            return;
        }

        ModelOpenRequest request = new ModelOpenRequest
        {
            // Project.
            ProjectId = command.ProjectId,
            ProjectTitleRu = projectDescription != null ? projectDescription.ProjectTitleRu : null,
            ProjectTitleEn = projectDescription != null ? projectDescription.ProjectTitleEn : null,
            ProjectLink = projectDescription != null ? projectDescription.PortfolioLink : null,

            // Target.
            ModelId = command.ModelId,
            ModelPath = command.ModelPath,
            OpenGallery = command.Mode == ProjectLaunchMode.ModelsGallery,
            RuntimeMode = command.RuntimeMode,
            IsExternal = command.IsExternal,

            // Viewer policy.
            MenuMode = command.MenuMode,
            GalleryLoadingMode = command.GalleryLoadingMode,
            PreferLocalFallbacksForTesting = command.PreferLocalFallbacksForTesting,
            DebugLaunchOutput = command.DebugLaunchOutput,
            FallbackToHub = command.FallbackToHub,
            OpenEditor = command.OpenEditor,

            // Gallery payload.
            GalleryItems = new List<ModelGalleryItemSource>()
        };

        // Null items are skipped. Each item is cloned, so later edits to the command do not reach
        // the request.
        if (command.GalleryItems != null)
        {
            for (int i = 0; i < command.GalleryItems.Count; i++)
            {
                ModelGalleryItemSource item = command.GalleryItems[i];
                if (item == null) continue;
                request.GalleryItems.Add(item.Clone());
            }
        }

        if (request.OpenGallery)
        {
            // For a gallery, the source kind depends only on the project having a gallery, not on
            // ModelPath.
            request.SourceKind = projectDescription != null && projectDescription.HasModelGallery()
                ? ModelSourceKind.DeclaredInProject
                : ModelSourceKind.None;
        }
        else
        {
            request.SourceKind = ResolveSourceKind(
                command.ModelPath,
                projectDescription != null && projectDescription.HasModelGallery());
        }

        // Runs last, so any field it sets takes precedence over the assignments above.
        command.ApplyViewerOptionsTo(request);
        Open(request);
    }

    /// <summary>
    /// Открыть model-сцену с заданным запросом.
    /// Пока предыдущий вход не завершён, новый запрос игнорируется.
    /// Сначала грузит сцену, потом публикует событие RequestChanged.
    /// </summary>
    public void Open(ModelOpenRequest request)
    {
        if (request == null)
        {
            return;
        }

        // A call made while another open is in progress is dropped, not queued.
        if (_isOpening)
        {
            return;
        }

        // Set before the async work starts. OpenInternal clears it in finally even on failure.
        _isOpening = true;
        // The request is cloned so that caller edits after Open have no effect. Exceptions are
        // only logged.
        OpenInternal(request.Clone()).Forget(ex => Debug.LogException(ex));
    }

    /// <summary>
    /// Очистить текущий запрос.
    /// Вызывать при выходе из model-сцены.
    /// </summary>
    public void ClearCurrentRequest()
    {
        CurrentRequest = null;
        // Also destroys a preloaded model that the scene never took.
        ClearPreloadedFirstModel();
    }

    #endregion

    #region Logic

    /// <summary>
    /// Внутренний метод открытия модельной сцены с синхронизацией.
    /// </summary>
    private async UniTask OpenInternal(ModelOpenRequest request)
    {
        try
        {
            await OpenEntry(request);
        }
        finally
        {
            _isOpening = false;
        }
    }

    /// <summary>
    /// Загрузить model-сцену и только потом опубликовать запрос.
    /// </summary>
    private async UniTask OpenEntry(ModelOpenRequest request)
    {
        // Set before the scene-name check, so it stays set even when the method returns early.
        CurrentRequest = request;
        string sceneName = request.OpenEditor
            ? _gameGeneralConfig.modelEditorSceneName
            : _gameGeneralConfig.modelSceneName;
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            Debug.LogError("Model scene name is empty.");
            return;
        }

        StartLoadingScreen(request);

        // An already loaded scene is not reloaded, and no preload runs.
        if (IsSceneLoaded(sceneName))
        {
            PublishCurrentRequest();
            return;
        }

        // Polls once per frame until any other scene load finishes, then checks again.
        while (_isSceneLoading)
        {
            await UniTask.Yield(PlayerLoopTiming.Update);
        }

        if (IsSceneLoaded(sceneName))
        {
            PublishCurrentRequest();
            return;
        }

        // Set before the first await so that any other entry waits in the loop above.
        _isSceneLoading = true;

        try
        {
            // Runs before the scene load so the scene can claim the model via
            // TryTakePreloadedFirstModel. Preload errors are caught inside, so the scene still
            // loads.
            await PreloadFirstModelAsync(request);
            // Single mode unloads the other scenes. The preloaded wrapper survives because of
            // DontDestroyOnLoad.
            await SceneManager
                .LoadSceneAsync(sceneName, LoadSceneMode.Single)
                .ToUniTask(Progress.Create<float>(ModelLoadingScreen.Scene));
            // Gives the new scene's objects a frame before RequestChanged fires.
            await UniTask.Yield(PlayerLoopTiming.Update);
        }
        catch (Exception ex)
        {
            // On failure the loading screen is hidden and the exception rethrown, so
            // RequestChanged is not raised.
            Debug.LogException(ex);
            StopLoadingScreen();
            throw;
        }
        finally
        {
            _isSceneLoading = false;
        }

        PublishCurrentRequest();
    }

    /// <summary>
    /// Передаёт заранее загруженную первую модель сцене, если она соответствует запросу.
    /// После передачи preload больше не хранится; при несовпадении он удаляется.
    /// </summary>
    public bool TryTakePreloadedFirstModel(ModelOpenRequest request, out ModelAssetLoader.ModelLoadResult result)
    {
        // A one-shot handoff. A mismatch destroys the preload, so any later call returns false.
        result = null;

        if (_preloadedFirstModel == null || _preloadedFirstModel.Wrapper == null)
        {
            ClearPreloadedFirstModel();
            return false;
        }

        string key = BuildFirstModelPreloadKey(request);
        // Ordinal comparison. A null or blank key never matches.
        if (string.IsNullOrWhiteSpace(key) || !string.Equals(key, _preloadedFirstModelKey, StringComparison.Ordinal))
        {
            ClearPreloadedFirstModel();
            return false;
        }

        // Ownership passes to the caller. Clearing the fields keeps ClearPreloadedFirstModel from
        // destroying the returned wrapper.
        result = _preloadedFirstModel;
        _preloadedFirstModel = null;
        _preloadedFirstModelKey = null;
        return true;
    }

    /// <summary>
    /// Опубликовать текущий запрос после готовности сцены.
    /// </summary>
    private void PublishCurrentRequest()
    {
        if (CurrentRequest == null)
        {
            return;
        }

        if (CurrentRequest.OpenGallery)
        {
            Debug.Log(
                $"[ModelEnter] Open gallery. ProjectId={CurrentRequest.ProjectId}, Items={CurrentRequest.GalleryItems?.Count ?? 0}");
        }
        else
        {
            Debug.Log(
                $"[ModelEnter] Open single model. ProjectId={CurrentRequest.ProjectId}, ModelId={CurrentRequest.ModelId}, ModelPath={CurrentRequest.ModelPath}");
        }

        // Each subscriber call receives a clone, so CurrentRequest cannot be changed through the
        // event.
        RequestChanged?.Invoke(CurrentRequest.Clone());
    }

    /// <summary>
    /// Показывает полноэкранный загрузочный экран для model-сцен, которым он нужен.
    /// Остальные используют обычный канвас загрузки.
    /// </summary>
    private void StartLoadingScreen(ModelOpenRequest request)
    {
        // Without a LoadingCanvas, neither screen is shown, including ModelLoadingScreen.
        if (_loadingCanvas == null)
        {
            return;
        }

        if (ModelLoadingScreen.Wants(request))
        {
            // Uses the same source resolution as the preload, so the screen knows whether a
            // preload stage will run.
            ModelLoadingScreen.Begin(request, WillPreloadFirstModel(request));
            return;
        }

        _loadingCanvas.StartLoadingScreen(
            false,
            null,
            request?.ProjectTitleRu,
            request?.ProjectTitleEn,
            request?.ProjectId);
    }

    /// <summary>Скрывает экран загрузки после ошибки входа в model-сцену.</summary>
    private void StopLoadingScreen()
    {
        if (_loadingCanvas == null)
        {
            return;
        }

        _loadingCanvas.StopLoadingScreen();
    }

    /// <summary>Понимает, будет ли первая модель запроса предварительно загружена до сцены.</summary>
    private bool WillPreloadFirstModel(ModelOpenRequest request)
    {
        return TryResolveFirstModelSource(request, out _, out _);
    }

    /// <summary>
    /// Предварительно загружает первую модель до входа в Model сцену.
    /// Остальные модели грузит сама сцена.
    /// </summary>
    private async UniTask PreloadFirstModelAsync(ModelOpenRequest request)
    {
        // Any earlier preload is destroyed before the new attempt.
        ClearPreloadedFirstModel();

        if (!TryResolveFirstModelSource(request, out string localPath, out string remoteUrl))
        {
            return;
        }

        try
        {
            // The key is built from the request before loading, so it matches what
            // TryTakePreloadedFirstModel rebuilds from the same request.
            string key = BuildFirstModelPreloadKey(request);
            // A non-blank local path wins over the remote URL.
            if (!string.IsNullOrWhiteSpace(localPath))
            {
                _preloadedFirstModel = await _preloadAssetLoader.LoadLocalAsync(
                    localPath,
                    "PreloadedFirstModel",
                    null,
                    onProgress: ModelLoadingScreen.Preload);
            }
            else
            {
                string fileName = GetFirstGalleryItem(request)?.FileName;
                _preloadedFirstModel = await _preloadAssetLoader.LoadRemoteAsync(
                    remoteUrl,
                    "PreloadedFirstModel",
                    null,
                    onProgress: ModelLoadingScreen.Preload,
                    fileNameHint: fileName);
            }

            // A null result or null wrapper counts as no preload.
            if (_preloadedFirstModel == null || _preloadedFirstModel.Wrapper == null)
            {
                ClearPreloadedFirstModel();
                return;
            }

            // Kept across the Single-mode scene load and hidden until the scene takes it.
            UnityEngine.Object.DontDestroyOnLoad(_preloadedFirstModel.Wrapper);
            _preloadedFirstModel.Wrapper.SetActive(false);
            _preloadedFirstModelKey = key;
        }
        catch (Exception ex)
        {
            // Not fatal: the scene loads the model itself.
            ClearPreloadedFirstModel();
            Debug.LogWarning(
                $"[ModelEnter] Failed to preload first model before opening scene. The model scene will load it normally. {ex}");
        }
    }

    /// <summary>Удаляет предзагруженный объект модели.</summary>
    private void ClearPreloadedFirstModel()
    {
        // The Unity null check also treats an already destroyed wrapper as missing.
        if (_preloadedFirstModel != null && _preloadedFirstModel.Wrapper != null)
        {
            UnityEngine.Object.Destroy(_preloadedFirstModel.Wrapper);
        }

        _preloadedFirstModel = null;
        _preloadedFirstModelKey = null;
    }

    /// <summary>
    /// Определяет, какой источник будет первым грузиться model-сценой.
    /// Работает и для одиночного запуска, и для галереи.
    /// </summary>
    private bool TryResolveFirstModelSource(ModelOpenRequest request, out string localPath, out string remoteUrl)
    {
        localPath = null;
        remoteUrl = null;

        if (request == null)
        {
            return false;
        }

        if (request.OpenGallery)
        {
            ModelGalleryItemSource item = GetFirstGalleryItem(request);
            if (item == null)
            {
                return false;
            }

            localPath = item.LocalFallbackPath;
            remoteUrl = item.RemoteUrl;
            // True when either source is non-blank.
            return !string.IsNullOrWhiteSpace(localPath) || !string.IsNullOrWhiteSpace(remoteUrl);
        }

        if (string.IsNullOrWhiteSpace(request.ModelPath))
        {
            return false;
        }

        if (request.ModelPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            request.ModelPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            remoteUrl = request.ModelPath;
        }
        else
        {
            localPath = request.ModelPath;
        }

        return true;
    }

    /// <summary>Возвращает первый элемент галереи для запуска или preload.</summary>
    private ModelGalleryItemSource GetFirstGalleryItem(ModelOpenRequest request)
    {
        if (request == null)
        {
            return null;
        }

        // The request's own items come first. Only when it has none are testing items taken from
        // the resolver.
        if (request.GalleryItems != null && request.GalleryItems.Count > 0)
        {
            return request.GalleryItems[0];
        }

        if (_sourceResolver == null)
        {
            return null;
        }

        List<ModelGalleryItemSource> items = _sourceResolver.BuildTestingGalleryItems();
        return items.Count > 0 ? items[0] : null;
    }

    /// <summary>Собирает ключ первой модели, чтобы сверить preload со сценой.</summary>
    private string BuildFirstModelPreloadKey(ModelOpenRequest request)
    {
        if (request == null)
        {
            return null;
        }

        if (request.OpenGallery)
        {
            ModelGalleryItemSource item = GetFirstGalleryItem(request);
            if (item == null)
            {
                return null;
            }

            // Null parts concatenate as empty strings. For example, local "a.glb", no URL and id
            // "m1" give "gallery|a.glb||m1".
            return "gallery|" + item.LocalFallbackPath + "|" + item.RemoteUrl + "|" + item.Id;
        }

        // Never blank, because of the "single|" prefix. For example, path "a.glb" with a null id
        // gives "single|a.glb|".
        return "single|" + request.ModelPath + "|" + request.ModelId;
    }

    /// <summary>
    /// Проверяет, загружена ли сцена.
    /// </summary>
    private bool IsSceneLoaded(string sceneName)
    {
        Scene scene = SceneManager.GetSceneByName(sceneName);
        // IsValid is false for an unknown name, and isLoaded is false while the scene is still
        // loading.
        return scene.IsValid() && scene.isLoaded;
    }

    /// <summary>
    /// Открыть сцену редактора моделей.
    /// </summary>
    public void OpenEditor(ModelSceneMenuMode menuMode = ModelSceneMenuMode.Full)
    {
        // Carries no model. OpenEditor selects modelEditorSceneName in OpenEntry.
        Open(new ModelOpenRequest
        {
            OpenEditor = true,
            MenuMode = menuMode,
            SourceKind = ModelSourceKind.None
        });
    }

    /// <summary>
    /// Пробует понять источник модели для обычного входа.
    /// Editor entry отдельный и не идёт через этот метод.
    /// </summary>
    private ModelSourceKind ResolveSourceKind(string modelPath, bool declaredInProject)
    {
        // A project with a declared gallery wins over whatever the path looks like.
        if (declaredInProject)
        {
            return ModelSourceKind.DeclaredInProject;
        }

        if (string.IsNullOrWhiteSpace(modelPath))
        {
            return ModelSourceKind.None;
        }

        if (modelPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            modelPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return ModelSourceKind.RemoteUrl;
        }

        return ModelSourceKind.LocalFile;
    }


    #endregion
}
