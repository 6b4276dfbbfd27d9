/*
 * Drives the model viewer scene. It takes open requests from ModelEnterController and decides
 * whether each one needs new work. It then loads either a single model or a gallery of files under
 * _modelRoot and hands the visible model to the camera, turntable, render-mode, animation and info
 * controllers. Requests are serialized by _isBusy: one pending request is kept, and
 * _requestVersion is checked after awaits so that stale loads destroy their result or restore the
 * earlier view. One selector row lists either the gallery's files or the models found inside one
 * loaded file, and it is rebuilt when that mode or the item count changes. A public API lets other
 * code place, frame, detach and clear extra models and their imported resources under the same
 * root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake resolves services and initialises the child controllers before OnEnable subscribes to
/// request changes. Start then covers a request that was set before this object subscribed.
/// </summary>
public class ModelSceneController : MonoBehaviour
{
    [Header("Scene References")]
    [SerializeField] private Transform _modelRoot;
    /// <summary>
    /// Buttons are instantiated from the prefab under the dropdown content container when one
    /// exists, otherwise under this root or its GalleryButtonsRow child (see
    /// ResolveGalleryButtonsRoot).
    /// </summary>
    [SerializeField] private Transform _galleryButtonsRoot;
    [SerializeField] private ModelGalleryButtonUI _galleryButtonPrefab;

    [SerializeField] private ModelSceneMenuController _menuController;

    [SerializeField] private ModelCameraController _cameraController;
    [SerializeField] private ModelTurntableController _turntableController;
    [SerializeField] private ModelEnvironmentController _environmentController;
    [SerializeField] private ModelRenderModeController _renderModeController;
    [SerializeField] private ModelAnimationController _animationController;
    [SerializeField] private ModelInfoController _infoController;
    [SerializeField] private SceneViewerExtras _viewerExtras;

    [Header("Gallery Selector")]
    [SerializeField] private GameObject _gallerySelectorRoot;
    [SerializeField] private Button _galleryPreviousButton;
    [SerializeField] private Button _galleryCurrentButton;
    [SerializeField] private TextMeshProUGUI _galleryCurrentLabel;
    [SerializeField] private Button _galleryNextButton;
    [SerializeField] private GameObject _galleryDropdownRoot;
    [SerializeField] private Transform _galleryDropdownItemsRoot;

    private ModelEnterController _modelEnterController;
    private GameGeneralConfig _gameGeneralConfig;
    private LoadingCanvas _loadingCanvas;
    private ModelSourceResolver _sourceResolver;
    private ModelAssetLoader _assetLoader;

    /// <summary>
    /// Clone of the latest accepted request. The loading screen, viewer options and error reporting
    /// read it, so it is replaced even when a request turns out to be a repeat.
    /// </summary>
    private ModelOpenRequest _currentRequest;
    /// <summary>
    /// Only the newest request that arrived while a load was running is kept, since each arrival
    /// overwrites the last. ProcessRequest's finally block starts it once the busy flag is cleared.
    /// </summary>
    private ModelOpenRequest _pendingRequest;
    private bool _hasPendingRequest;
    /// <summary>
    /// Key from BuildRequestKey. An equal key, while content is loading or present, makes
    /// ApplyRequest refresh the menu instead of reloading.
    /// </summary>
    private string _lastRequestKey;
    /// <summary>
    /// Set for the whole of ProcessRequest. It blocks re-entry and makes the previous/next buttons
    /// non-interactable.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Incremented for each non-repeat request. Async work captures the value when it starts and
    /// abandons or destroys its result when the value no longer matches.
    /// </summary>
    private int _requestVersion;
    private bool _galleryDropdownVisible;
    private bool _gallerySelectorListenersAdded;
    /// <summary>
    /// Copied from the gallery request. PreloadAll makes each successful selection start loading
    /// the following items in the background.
    /// </summary>
    private GalleryLoadingMode _activeGalleryLoadingMode;
    /// <summary>
    /// Parent for every load's cancellation. Each load links its own timed source to it, so
    /// cancelling this one aborts all running loads together.
    /// </summary>
    private CancellationTokenSource _activeLoadCts;

    private readonly List<GalleryRuntimeItem> _galleryItems = new List<GalleryRuntimeItem>();
    private readonly List<ModelGalleryButtonUI> _galleryButtons = new List<ModelGalleryButtonUI>();
    /// <summary>
    /// -1 means no file is selected. ResetSceneContent puts it back there.
    /// </summary>
    private int _selectedGalleryIndex = -1;

    // Sub-selection: a loaded file holding several models lists its units as
    // separate "parts".
    private readonly List<SubModelResolver.Unit> _subModels = new List<SubModelResolver.Unit>();
    /// <summary>
    /// -1 whenever fewer than two sub-models are listed. Otherwise it is the index of the one model
    /// left active.
    /// </summary>
    private int _subModelIndex = -1;
    /// <summary>
    /// Wrapper and source last passed to ApplyLoadedContent. Sub-model selection needs both to
    /// retarget controllers and to remember the choice on the source.
    /// </summary>
    private GameObject _activeWrapper;
    private GalleryRuntimeItem _activeSource;

    /// <summary>
    /// Found lazily by EnsureShellMode. The resolved flag stops the search from repeating when
    /// nothing is found.
    /// </summary>
    private ViewerShellMode _shellMode;
    private bool _shellModeResolved;
    /// <summary>
    /// Mode the current buttons were built for. SyncSelectorList compares it with the live mode to
    /// decide on a rebuild.
    /// </summary>
    private SelectorMode _builtSelectorMode = SelectorMode.None;

    public int SubModelCount => _subModels.Count;
    public int SubModelIndex => _subModelIndex;
    /// <summary>
    /// Returns null for an index out of range, such as -1. UpdateGallerySelectorState then falls
    /// back to the generic label.
    /// </summary>
    public string SubModelName(int index) =>
        (index >= 0 && index < _subModels.Count) ? _subModels[index].Name : null;
    public event Action SubModelsChanged;

    /// <summary>
    /// Passes the active source so the chosen index is stored on that file and restored when it is
    /// shown again.
    /// </summary>
    public void SelectSubModel(int index) => SelectSubModel(index, _activeSource);

    /// <summary>
    /// Records that scene extras are in effect, so a later model without extras clears them and
    /// reapplies the request's viewer options.
    /// </summary>
    private bool _sceneExtrasApplied;
    /// <summary>
    /// Wrapper shown through DisplayRuntimeModel. It is tracked apart from gallery items and from
    /// _runtimeModels.
    /// </summary>
    private GameObject _runtimeModelRoot;

    private void Awake()
    {
        // Services are resolved here, before OnEnable subscribes through _modelEnterController.
        _modelEnterController = ServiceLocator.Resolve<ModelEnterController>();
        _gameGeneralConfig = ServiceLocator.Resolve<GameGeneralConfig>();
        _sourceResolver = ServiceLocator.Resolve<ModelSourceResolver>();
        _loadingCanvas = ServiceLocator.Resolve<LoadingCanvas>();

        _environmentController.Init();
        _cameraController.Init();
        _turntableController.Init();
        _menuController.Init();
        // References are filled first, listeners are added once, and the selector is then hidden
        // until more than one item exists.
        EnsureGallerySelectorReferences();
        AddGallerySelectorListeners();
        UpdateGallerySelectorState();

        // Created last, because it needs the config resolved above.
        _assetLoader = new ModelAssetLoader(_gameGeneralConfig);
    }

    /// <summary>
    /// Auto-rotate is reset to the config defaults each time the object is enabled, before request
    /// and locale events are subscribed. OnDisable removes both subscriptions.
    /// </summary>
    private void OnEnable()
    {
        if (_turntableController != null && _gameGeneralConfig != null)
        {
            _turntableController.SetEnabled(_gameGeneralConfig.modelDefaultAutoRotate);
            _turntableController.SetSpeed(_gameGeneralConfig.modelDefaultAutoRotateSpeed);
        }

        _modelEnterController.RequestChanged += ApplyRequest;
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    private void Start()
    {
        // Picks up a request that was set before this scene subscribed. The empty-key check skips
        // it when a RequestChanged event has already processed a request.
        ModelOpenRequest cachedRequest = _modelEnterController != null ? _modelEnterController.CurrentRequest : null;
        if (cachedRequest != null && string.IsNullOrWhiteSpace(_lastRequestKey))
            ApplyRequest(cachedRequest);
    }

    private void OnDisable()
    {
        if (_modelEnterController != null)
            _modelEnterController.RequestChanged -= ApplyRequest;
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
    }

    /// <summary>
    /// Cancels any load still running and clears the static caches and fold state, so none of them
    /// outlive the scene.
    /// </summary>
    private void OnDestroy()
    {
        CancelActiveLoad();
        RemoveGallerySelectorListeners();
        ModelWireframeMeshPreprocessor.ClearCache();
        EditorServices.Clear();
        InspectorSection.ClearFoldState();
    }

    /// <summary>
    /// Each reference is looked up only while still null. GameObject.Find supplies the root, and
    /// FindChild then searches its whole hierarchy by name. With no root, every child lookup
    /// returns null and those fields stay unset.
    /// </summary>
    private void EnsureGallerySelectorReferences()
    {
        if (_gallerySelectorRoot == null)
        {
            GameObject selectorRoot = GameObject.Find("ModelGallerySelector");
            if (selectorRoot != null)
                _gallerySelectorRoot = selectorRoot;
        }

        Transform selectorRootTransform = _gallerySelectorRoot != null ? _gallerySelectorRoot.transform : null;
        if (_galleryPreviousButton == null)
            _galleryPreviousButton = FindButton(selectorRootTransform, "PreviousModelButton");
        if (_galleryCurrentButton == null)
            _galleryCurrentButton = FindButton(selectorRootTransform, "CurrentModelButton");
        if (_galleryNextButton == null)
            _galleryNextButton = FindButton(selectorRootTransform, "NextModelButton");
        // The label is taken from the current button's children, inactive ones included.
        if (_galleryCurrentLabel == null && _galleryCurrentButton != null)
            _galleryCurrentLabel = _galleryCurrentButton.GetComponentInChildren<TextMeshProUGUI>(true);
        if (_galleryDropdownRoot == null)
        {
            Transform dropdown = FindChild(selectorRootTransform, "ModelGalleryDropdown");
            if (dropdown != null)
                _galleryDropdownRoot = dropdown.gameObject;
        }
        if (_galleryDropdownItemsRoot == null)
        {
            Transform items = FindChild(selectorRootTransform, "ModelGalleryDropdownContent");
            if (items != null)
                _galleryDropdownItemsRoot = items;
        }
    }

    private Button FindButton(Transform root, string childName)
    {
        Transform child = FindChild(root, childName);
        return child != null ? child.GetComponent<Button>() : null;
    }

    /// <summary>
    /// The flag makes repeated calls add each listener only once. RemoveGallerySelectorListeners
    /// clears it again.
    /// </summary>
    private void AddGallerySelectorListeners()
    {
        if (_gallerySelectorListenersAdded)
            return;

        _gallerySelectorListenersAdded = true;
        if (_galleryPreviousButton != null)
            _galleryPreviousButton.onClick.AddListener(SelectPreviousGalleryIndex);
        if (_galleryCurrentButton != null)
            _galleryCurrentButton.onClick.AddListener(ToggleGalleryDropdown);
        if (_galleryNextButton != null)
            _galleryNextButton.onClick.AddListener(SelectNextGalleryIndex);
    }

    /// <summary>
    /// Also drops the shell-mode subscription and resets the resolved flag, so a later
    /// EnsureShellMode searches for the shell again.
    /// </summary>
    private void RemoveGallerySelectorListeners()
    {
        if (_shellMode != null)
            _shellMode.StateChanged -= OnShellStateChanged;
        _shellMode = null;
        _shellModeResolved = false;

        if (!_gallerySelectorListenersAdded)
            return;

        _gallerySelectorListenersAdded = false;
        if (_galleryPreviousButton != null)
            _galleryPreviousButton.onClick.RemoveListener(SelectPreviousGalleryIndex);
        if (_galleryCurrentButton != null)
            _galleryCurrentButton.onClick.RemoveListener(ToggleGalleryDropdown);
        if (_galleryNextButton != null)
            _galleryNextButton.onClick.RemoveListener(SelectNextGalleryIndex);
    }

    /// <summary>
    /// All selector visibility follows from the live mode. With 3 gallery files and _isBusy set,
    /// the root and the current button are active but previous and next are not interactable. With
    /// one file and no sub-models, the whole selector is hidden.
    /// </summary>
    private void UpdateGallerySelectorState()
    {
        EnsureGallerySelectorReferences();

        // The same selector serves multiple files or the models inside one file.
        SelectorMode mode = CurrentSelectorMode();
        int itemCount = mode == SelectorMode.SubModels ? _subModels.Count
                      : mode == SelectorMode.Files ? _galleryItems.Count
                      : 0;
        bool hasMultipleItems = itemCount > 1;
        bool selectionInteractable = hasMultipleItems && !_isBusy;
        if (_gallerySelectorRoot != null)
            _gallerySelectorRoot.SetActive(hasMultipleItems);
        if (_galleryPreviousButton != null)
            _galleryPreviousButton.interactable = selectionInteractable;
        if (_galleryNextButton != null)
            _galleryNextButton.interactable = selectionInteractable;
        if (_galleryCurrentButton != null)
            _galleryCurrentButton.interactable = hasMultipleItems;
        if (_galleryCurrentLabel != null)
        {
            // Label priority is the sub-model name in sub-model mode, then the selected file's
            // name, then the localized generic label. The final fallback covers a null
            // DisplayName.
            string currentName = ModelViewLocalization.Get("model_view.model", "Model");
            if (mode == SelectorMode.SubModels)
                currentName = SubModelName(_subModelIndex) ?? currentName;
            else if (_selectedGalleryIndex >= 0 && _selectedGalleryIndex < _galleryItems.Count)
                currentName = _galleryItems[_selectedGalleryIndex].DisplayName;
            _galleryCurrentLabel.text = currentName ?? ModelViewLocalization.Get("model_view.model", "Model");
        }
        // The dropdown shows only after the user has opened it and only while there is more than
        // one item to pick.
        if (_galleryDropdownRoot != null)
            _galleryDropdownRoot.SetActive(hasMultipleItems && _galleryDropdownVisible);
    }

    /// <summary>
    /// Handles every request change. Editor requests only store the request and dismiss the loading
    /// screen. Any other request is first compared with the last one by key.
    /// </summary>
    private void ApplyRequest(ModelOpenRequest request)
    {
        if (request == null)
            return;

        if (request.OpenEditor)
        {
            _currentRequest = request.Clone();
            StopLoadingScreen();
            return;
        }

        ModelOpenRequest clone = request.Clone();
        string requestKey = BuildRequestKey(clone);
        // A repeat is an equal key while a load runs, a gallery exists, or _modelRoot has
        // children. It refreshes the menu unless busy and loads nothing.
        if (_lastRequestKey == requestKey && (_isBusy || _galleryItems.Count > 0 || HasLoadedStandalone()))
        {
            _currentRequest = clone;
            if (!_isBusy && _menuController != null)
            {
                _menuController.ConfigureForRequest(_currentRequest);
                _menuController.SyncUiFromControllers();
            }
            return;
        }

        _currentRequest = clone;
        // The version is bumped before anything else, so loads already in flight see a mismatch
        // and discard their result.
        _requestVersion++;
        _lastRequestKey = requestKey;
        // Depending on config, the running load is cancelled; a new parent cancellation source is
        // made if none exists.
        ResetLoadCancellationForRequest();
        ApplyViewerOptions(_currentRequest);

        if (_menuController != null)
            _menuController.ConfigureForRequest(_currentRequest);

        // While busy, the request is queued instead of started. The running ProcessRequest picks
        // it up from its finally block.
        if (_isBusy)
        {
            _pendingRequest = _currentRequest.Clone();
            _hasPendingRequest = true;
            return;
        }

        // Fire-and-forget; any exception escaping ProcessRequest is logged.
        ProcessRequest(_currentRequest.Clone(), _requestVersion).Forget(Debug.LogException);
    }

    private void ApplyViewerOptions(ModelOpenRequest request)
    {
        if (request == null) return;
        // Scene defaults come first, so any option the request leaves unset falls back to the
        // config instead of the previous request's value.
        ApplyViewerSceneDefaults();
        ApplyQualityOption(request.Quality);
        ApplyCameraOption(request.CameraMode);
        ApplyTurntableOptions(request);
        ApplyEnvironmentOptions(request);
    }

    private void ApplyViewerSceneDefaults()
    {
        if (_cameraController != null)
        {
            _cameraController.ApplyConfigDefaults();
            _cameraController.SetBackgroundMode(ModelViewerBackgroundMode.Skybox, Color.black);
        }
        if (_environmentController != null)
        {
            _environmentController.ApplyDefaults();
            _environmentController.SetSkyboxEnabled(true);
        }
        if (_turntableController != null && _gameGeneralConfig != null)
        {
            _turntableController.SetSpeed(_gameGeneralConfig.modelDefaultAutoRotateSpeed);
            _turntableController.SetEnabled(_gameGeneralConfig.modelDefaultAutoRotate);
        }
    }

    private void ApplyQualityOption(ModelViewerLaunchQuality quality)
    {
        // Default leaves the active quality preset untouched. Other values are applied only when a
        // QualitySettings service is registered.
        if (quality == ModelViewerLaunchQuality.Default) return;
        if (!ServiceLocator.TryResolve<QualitySettings>(out QualitySettings qualitySettings) ||
            qualitySettings == null)
            return;

        switch (quality)
        {
            case ModelViewerLaunchQuality.High:
                qualitySettings.TrySetPresetActive(QualityPresetEnum.high);
                break;
            case ModelViewerLaunchQuality.Normal:
                qualitySettings.TrySetPresetActive(QualityPresetEnum.normal);
                break;
            case ModelViewerLaunchQuality.Low:
                qualitySettings.TrySetPresetActive(QualityPresetEnum.low);
                break;
        }
    }

    private void ApplyCameraOption(ModelViewerCameraMode cameraMode)
    {
        // Default keeps the camera's current projection. Any other value selects orthographic or
        // perspective.
        if (_cameraController == null || cameraMode == ModelViewerCameraMode.Default)
            return;

        _cameraController.SetOrthographic(cameraMode == ModelViewerCameraMode.Orthographic);
    }

    private void ApplyTurntableOptions(ModelOpenRequest request)
    {
        if (_turntableController == null || request == null)
            return;

        // A null speed or flag keeps the config default set just before by
        // ApplyViewerSceneDefaults.
        if (request.AutoRotateSpeed.HasValue)
            _turntableController.SetSpeed(request.AutoRotateSpeed.Value);
        if (request.AutoRotate.HasValue)
            _turntableController.SetEnabled(request.AutoRotate.Value);
    }

    private void ApplyEnvironmentOptions(ModelOpenRequest request)
    {
        if (request == null)
            return;

        if (request.LightIntensity.HasValue && _environmentController != null)
            _environmentController.SetDirectionalLightIntensity(request.LightIntensity.Value);

        if (!string.IsNullOrWhiteSpace(request.LightColor) &&
            _environmentController != null &&
            TryParseHtmlColor(request.LightColor, out Color lightColor))
            _environmentController.SetDirectionalLightColor(lightColor);

        // A BackgroundColor string forces Color mode whatever Background says. For example,
        // Background=Skybox with BackgroundColor "ff0000" turns the skybox off and gives the
        // camera a red background.
        ModelViewerBackgroundMode background = !string.IsNullOrWhiteSpace(request.BackgroundColor)
            ? ModelViewerBackgroundMode.Color
            : request.Background;

        // Exposure is applied even when the background mode then stays Default and the method
        // returns.
        if (request.BackgroundIntensity.HasValue && _environmentController != null)
            _environmentController.SetSkyboxExposure(request.BackgroundIntensity.Value);
        if (background == ModelViewerBackgroundMode.Default)
            return;

        // Black is used when no colour string is given. With a string, the output of
        // TryParseHtmlColor replaces it.
        Color backgroundColor = Color.black;
        if (!string.IsNullOrWhiteSpace(request.BackgroundColor))
            TryParseHtmlColor(request.BackgroundColor, out backgroundColor);

        if (_environmentController != null)
            _environmentController.SetSkyboxEnabled(background == ModelViewerBackgroundMode.Skybox);

        if (_cameraController != null)
            _cameraController.SetBackgroundMode(background, backgroundColor);
    }

    /// <summary>
    /// Adds a leading '#' when missing, so bare hex such as "ffcc00" is accepted by Unity's HTML
    /// colour parser. Blank input returns false with white.
    /// </summary>
    private bool TryParseHtmlColor(string raw, out Color color)
    {
        color = Color.white;
        if (string.IsNullOrWhiteSpace(raw)) return false;
        string value = raw.Trim();
        if (!value.StartsWith("#", StringComparison.Ordinal))
            value = "#" + value;
        return ColorUtility.TryParseHtmlString(value, out color);
    }

    private void ResetLoadCancellationForRequest()
    {
        // With this config flag off, earlier loads keep running and the new request is queued
        // behind them.
        if (_gameGeneralConfig != null && _gameGeneralConfig.modelCancelCurrentLoadOnNewRequest)
            CancelActiveLoad();

        if (_activeLoadCts == null)
            _activeLoadCts = new CancellationTokenSource();
    }

    /// <summary>
    /// Each load gets its own source, with a timeout from config clamped to 5–300 seconds, or 30
    /// when config is missing. For example, 600 becomes 300 and 2 becomes 5. A linked source also
    /// ends when CancelActiveLoad runs; the caller disposes it.
    /// </summary>
    private CancellationTokenSource CreateLoadCancellationSource()
    {
        int timeoutSeconds = _gameGeneralConfig != null
            ? Mathf.Clamp(_gameGeneralConfig.modelLoadTimeoutSeconds, 5, 300)
            : 30;
        if (_activeLoadCts == null)
            return new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));

        CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(_activeLoadCts.Token);
        linked.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
        return linked;
    }

    /// <summary>
    /// Cancel before Dispose. Nulling the field lets ResetLoadCancellationForRequest create a new
    /// parent next time.
    /// </summary>
    private void CancelActiveLoad()
    {
        if (_activeLoadCts == null)
            return;

        _activeLoadCts.Cancel();
        _activeLoadCts.Dispose();
        _activeLoadCts = null;
    }

    /// <summary>
    /// Runs one request to completion. It clears earlier content, then either builds the gallery
    /// and selects its first item, or resolves and loads a single model. Cancellation and errors
    /// only stop the loading screen. The finally block clears the busy flag and starts any queued
    /// request.
    /// </summary>
    private async UniTask ProcessRequest(ModelOpenRequest request, int requestVersion)
    {
        // A second caller while busy returns at once, without touching the scene.
        if (_isBusy)
            return;

        _isBusy = true;
        try
        {
            // Destroys earlier gallery wrappers and the active wrapper before loading, so they are
            // not shown next to the new content.
            ResetSceneContent();

            if (request.OpenGallery)
            {
                // Gallery path: the loading screen is started inside SelectGalleryIndexInternal,
                // not here.
                _activeGalleryLoadingMode = request.GalleryLoadingMode;
                BuildGalleryItems(request);
                RebuildGalleryButtons();

                if (_galleryItems.Count == 0)
                {
                    Debug.LogError("[ModelScene] Gallery request received but no gallery items were resolved.");
                    StopLoadingScreen();
                    return;
                }

                // Item 0 is marked selected before loading so its button shows as selected. If a
                // preloaded first model was handed over, the selection skips the load.
                _selectedGalleryIndex = 0;
                RefreshGalleryButtonsState();
                bool usedPreloaded = TryApplyPreloadedFirstGalleryModel(request);
                await SelectGalleryIndexInternal(0, usedPreloaded, requestVersion, true);
                return;
            }

            // Single-model path: this method owns the loading screen and stops it on every exit.
            StartLoadingScreen();
            GalleryRuntimeItem singleSource = ResolveSingleSource(request);
            if (singleSource == null)
            {
                Debug.LogWarning("[ModelScene] No model source resolved for single model request.");
                StopLoadingScreen();
                return;
            }

            // Label priority is the source's display name, then the request's model id, then the
            // localized generic label.
            string singleModelLabel = !string.IsNullOrWhiteSpace(singleSource.DisplayName)
                ? singleSource.DisplayName
                : !string.IsNullOrWhiteSpace(request.ModelId)
                    ? request.ModelId
                    : ModelViewLocalization.Get("model_view.model", "Model");
            float singleLoadTimingStart = Time.realtimeSinceStartup;

            ModelAssetLoader.ModelLoadResult result;
            // A model that ModelEnterController preloaded for this request is used instead of
            // loading again.
            if (TryTakePreloadedSingleModel(request, out ModelAssetLoader.ModelLoadResult preloadedResult))
                result = preloadedResult;
            else
                result = await LoadRuntimeItemAsync(singleSource, "SingleModelWrapper", ModelLoadingScreen.Model);

            if (result == null || result.Wrapper == null)
            {
                LogModelLoadTiming(singleModelLabel, "single", singleLoadTimingStart, Time.realtimeSinceStartup, Time.realtimeSinceStartup, false);
                ProjectLaunchErrorPresenter.ShowItemLoadIssue(
                    singleModelLabel,
                    request.DebugLaunchOutput);
                StopLoadingScreen();
                return;
            }

            // A newer request arrived during the await, so this result is destroyed instead of
            // shown.
            if (requestVersion != _requestVersion)
            {
                if (result.Wrapper != null)
                    Destroy(result.Wrapper);

                StopLoadingScreen();
                return;
            }

            float singleLoadEndTiming = Time.realtimeSinceStartup;
            result.Wrapper.SetActive(true);
            // Hands the wrapper to ApplyLoadedContent, which may split it into sub-models and
            // apply scene extras.
            ApplyLoadedContent(result.Wrapper, result.HasBounds, result.Bounds, singleSource, result.SceneExtras);
            if (_menuController != null)
            {
                _menuController.SetCurrentModelLabel(singleModelLabel);
                _menuController.SyncUiFromControllers();
            }

            LogModelLoadTiming(singleModelLabel, "single", singleLoadTimingStart, singleLoadEndTiming, singleLoadEndTiming, true);
            StopLoadingScreen();
        }
        catch (OperationCanceledException)
        {
            StopLoadingScreen();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            StopLoadingScreen();
        }
        finally
        {
            // Runs on success, cancel and error alike, so the selector becomes interactable again
            // and a queued request is never left waiting.
            _isBusy = false;
            UpdateGallerySelectorState();
            if (_hasPendingRequest && _pendingRequest != null)
            {
                ModelOpenRequest pending = _pendingRequest.Clone();
                _pendingRequest = null;
                _hasPendingRequest = false;
                // The queued request runs with the current version, which ApplyRequest already
                // bumped when queueing it.
                ProcessRequest(pending, _requestVersion).Forget(Debug.LogException);
            }
        }
    }

    /// <summary>
    /// Moves a preloaded first model into gallery item 0 and marks it loaded but hidden; selection
    /// later activates it. Returns false when nothing was preloaded or the wrapper is missing.
    /// </summary>
    private bool TryApplyPreloadedFirstGalleryModel(ModelOpenRequest request)
    {
        if (_galleryItems.Count == 0 || _modelEnterController == null)
            return false;

        if (!_modelEnterController.TryTakePreloadedFirstModel(request, out ModelAssetLoader.ModelLoadResult result))
            return false;

        if (result == null || result.Wrapper == null)
            return false;

        PreparePreloadedWrapper(result.Wrapper, "GalleryItem_0", false);
        GalleryRuntimeItem item = _galleryItems[0];
        item.LoadedRoot = result.Wrapper;
        item.IsLoaded = true;
        item.IsLoading = false;
        item.Failed = false;
        item.HasBounds = result.HasBounds;
        item.Bounds = result.Bounds;
        item.Progress01 = 1f;
        item.SceneExtras = result.SceneExtras;
        RefreshGalleryButtonsState();
        return true;
    }

    /// <summary>
    /// Same hand-over for the single-model path, but the wrapper is left active because it is shown
    /// right away.
    /// </summary>
    private bool TryTakePreloadedSingleModel(ModelOpenRequest request, out ModelAssetLoader.ModelLoadResult result)
    {
        result = null;
        if (_modelEnterController == null || !_modelEnterController.TryTakePreloadedFirstModel(request, out result))
            return false;

        if (result == null || result.Wrapper == null)
            return false;

        PreparePreloadedWrapper(result.Wrapper, "SingleModelWrapper", true);
        return true;
    }

    /// <summary>
    /// Reparents under _modelRoot keeping local values, then resets the local transform so the
    /// wrapper sits at the root's origin like a freshly loaded one.
    /// </summary>
    private void PreparePreloadedWrapper(GameObject wrapper, string wrapperName, bool active)
    {
        if (wrapper == null)
            return;

        wrapper.name = wrapperName;
        if (_modelRoot != null)
            wrapper.transform.SetParent(_modelRoot, false);
        wrapper.transform.localPosition = Vector3.zero;
        wrapper.transform.localRotation = Quaternion.identity;
        wrapper.transform.localScale = Vector3.one;
        wrapper.SetActive(active);
    }

    /// <summary>
    /// Null entries are skipped. Only when the request yields no items at all are the resolver's
    /// testing items used instead.
    /// </summary>
    private void BuildGalleryItems(ModelOpenRequest request)
    {
        _galleryItems.Clear();

        if (request.GalleryItems != null && request.GalleryItems.Count > 0)
        {
            for (int i = 0; i < request.GalleryItems.Count; i++)
            {
                ModelGalleryItemSource item = request.GalleryItems[i];
                if (item == null)
                    continue;

                string displayName = ResolveDisplayName(item.Id, item.LocalFallbackPath, item.RemoteUrl);
                _galleryItems.Add(new GalleryRuntimeItem
                {
                    Id = item.Id,
                    DisplayName = displayName,
                    LocalPath = item.LocalFallbackPath,
                    RemoteUrl = item.RemoteUrl,
                    FileName = item.FileName,
                    Progress01 = 0f
                });
            }
        }

        if (_galleryItems.Count > 0)
            return;

        if (_sourceResolver != null)
        {
            List<ModelGalleryItemSource> fallbackList = _sourceResolver.BuildTestingGalleryItems();
            for (int i = 0; i < fallbackList.Count; i++)
            {
                ModelGalleryItemSource source = fallbackList[i];
                if (source == null) continue;
                _galleryItems.Add(new GalleryRuntimeItem
                {
                    Id = source.Id,
                    DisplayName = ResolveDisplayName(source.Id, source.LocalFallbackPath, source.RemoteUrl),
                    LocalPath = source.LocalFallbackPath,
                    RemoteUrl = source.RemoteUrl,
                    FileName = source.FileName,
                    Progress01 = 0f
                });
            }
        }
    }

    private GalleryRuntimeItem ResolveSingleSource(ModelOpenRequest request)
    {
        if (request == null)
            return null;

        string local = request.ModelPath;
        string remote = string.Empty;

        if (!string.IsNullOrWhiteSpace(request.ModelPath) &&
            (request.ModelPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
             request.ModelPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
        {
            remote = request.ModelPath;
            local = string.Empty;
        }

        if (!string.IsNullOrWhiteSpace(local) || !string.IsNullOrWhiteSpace(remote))
        {
            return new GalleryRuntimeItem
            {
                Id = request.ModelId,
                DisplayName = ResolveDisplayName(request.ModelId, local, remote),
                LocalPath = local,
                RemoteUrl = remote
            };
        }

        if (_sourceResolver != null)
        {
            List<ModelGalleryItemSource> fallback = _sourceResolver.BuildTestingGalleryItems();
            if (fallback.Count > 0)
            {
                ModelGalleryItemSource source = fallback[0];
                return new GalleryRuntimeItem
                {
                    Id = source.Id,
                    DisplayName = ResolveDisplayName(source.Id, source.LocalFallbackPath, source.RemoteUrl),
                    LocalPath = source.LocalFallbackPath,
                    RemoteUrl = source.RemoteUrl
                };
            }
        }

        return null;
    }

    /// <summary>
    /// Buttons are always destroyed first. Without a root or prefab, only the selector state is
    /// refreshed and _builtSelectorMode keeps its old value.
    /// </summary>
    private void RebuildGalleryButtons()
    {
        ClearGalleryButtons();
        EnsureGallerySelectorReferences();
        Transform buttonsRoot = ResolveGalleryButtonsRoot();
        if (buttonsRoot == null || _galleryButtonPrefab == null)
        {
            UpdateGallerySelectorState();
            return;
        }

        // Lock the row to the mode that built it, so switching between multiple
        // files and one file's sub-models rebuilds instead of leaving stale rows.
        _builtSelectorMode = CurrentSelectorMode();
        if (_builtSelectorMode == SelectorMode.SubModels)
        {
            // One row per model inside the loaded file.
            for (int i = 0; i < _subModels.Count; i++)
            {
                ModelGalleryButtonUI button = Instantiate(_galleryButtonPrefab, buttonsRoot);
                // Each row reports its index to the callback; here that is SelectSubModelFromRow,
                // which closes the dropdown.
                button.Init(_subModels[i].Name, i, SelectSubModelFromRow);
                _galleryButtons.Add(button);
            }
        }
        else if (_builtSelectorMode == SelectorMode.Files)
        {
            for (int i = 0; i < _galleryItems.Count; i++)
            {
                GalleryRuntimeItem item = _galleryItems[i];
                ModelGalleryButtonUI button = Instantiate(_galleryButtonPrefab, buttonsRoot);
                button.Init(item.DisplayName, i, SelectGalleryIndex);
                _galleryButtons.Add(button);
            }
        }

        RefreshGalleryButtonsState();
        UpdateGallerySelectorState();
    }

    /// <summary>
    /// Prefers the dropdown content container. Otherwise it uses a GalleryButtonsRow descendant of
    /// _galleryButtonsRoot, or that root itself.
    /// </summary>
    private Transform ResolveGalleryButtonsRoot()
    {
        EnsureGallerySelectorReferences();

        if (_galleryDropdownItemsRoot != null)
            return _galleryDropdownItemsRoot;

        if (_galleryButtonsRoot == null)
            return null;

        Transform buttonsRow = FindChild(_galleryButtonsRoot, "GalleryButtonsRow");
        return buttonsRow != null ? buttonsRow : _galleryButtonsRoot;
    }

    /// <summary>
    /// Depth-first search in pre-order: each child is compared by name, then its own descendants
    /// are searched before the next sibling. The first match in that order is returned.
    /// </summary>
    private Transform FindChild(Transform root, string childName)
    {
        if (root == null)
            return null;

        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child.name == childName)
                return child;

            Transform nested = FindChild(child, childName);
            if (nested != null)
                return nested;
        }

        return null;
    }

    /// <summary>
    /// Destroy takes effect later in the frame, but the list is cleared at once so new buttons
    /// never mix with old ones.
    /// </summary>
    private void ClearGalleryButtons()
    {
        for (int i = 0; i < _galleryButtons.Count; i++)
        {
            ModelGalleryButtonUI button = _galleryButtons[i];
            if (button != null)
                Destroy(button.gameObject);
        }

        _galleryButtons.Clear();
    }

    /// <summary>
    /// Closes the dropdown and selects the file under the current version with the global loading
    /// screen. The task is not awaited.
    /// </summary>
    private void SelectGalleryIndex(int index)
    {
        _galleryDropdownVisible = false;
        UpdateGallerySelectorState();
        SelectGalleryIndexInternal(index, false, _requestVersion, true).Forget(Debug.LogException);
    }

    /// <summary>
    /// Wraps around: from index 0, or from no selection, it moves to the last item, so with 4 items
    /// 0 becomes 3. In sub-model mode SelectSubModel wraps the index itself.
    /// </summary>
    private void SelectPreviousGalleryIndex()
    {
        if (CurrentSelectorMode() == SelectorMode.SubModels)
        {
            SelectSubModel(_subModelIndex - 1);
            return;
        }

        if (_galleryItems.Count == 0)
            return;

        int nextIndex = _selectedGalleryIndex <= 0 ? _galleryItems.Count - 1 : _selectedGalleryIndex - 1;
        SelectGalleryIndex(nextIndex);
    }

    /// <summary>
    /// Wraps from the last item, or from no selection, to 0, so with 4 items 3 becomes 0.
    /// </summary>
    private void SelectNextGalleryIndex()
    {
        if (CurrentSelectorMode() == SelectorMode.SubModels)
        {
            SelectSubModel(_subModelIndex + 1);
            return;
        }

        if (_galleryItems.Count == 0)
            return;

        int nextIndex = _selectedGalleryIndex < 0 || _selectedGalleryIndex >= _galleryItems.Count - 1
            ? 0
            : _selectedGalleryIndex + 1;
        SelectGalleryIndex(nextIndex);
    }

    private void ToggleGalleryDropdown()
    {
        // No-op when there is nothing to choose between.
        if (CurrentSelectorMode() == SelectorMode.None)
            return;

        _galleryDropdownVisible = !_galleryDropdownVisible;
        UpdateGallerySelectorState();
    }

    /// <summary>
    /// Shows one gallery file. The visible model is hidden while the new one loads, and it is
    /// restored if the load fails or a newer request arrives. On success only the selected wrapper
    /// stays active, its bounds are recomputed after one frame, and it is applied to the
    /// controllers.
    /// </summary>
    private async UniTask SelectGalleryIndexInternal(int index, bool alreadyLoaded, int requestVersion, bool useGlobalLoading)
    {
        if (index < 0 || index >= _galleryItems.Count)
            return;

        GalleryRuntimeItem item = _galleryItems[index];
        int previousVisibleIndex = GetVisibleGalleryIndex();
        bool hidPreviousVisibleModel = false;
        float selectionTimingStart = Time.realtimeSinceStartup;
        float loadTimingEnd = selectionTimingStart;
        float applyTimingStart = selectionTimingStart;
        _selectedGalleryIndex = index;
        // Sub-models belong to the previous file. Clearing them first prevents the new file from
        // being shown with an old sub-model list.
        ClearSubModels();
        RefreshGalleryButtonsState();
        UpdateGallerySelectorState();
        if (useGlobalLoading)
            StartLoadingScreen();

        try
        {
            if (!alreadyLoaded)
            {
                // Hides only a different model that is visible. The flag tells the restore step
                // whether anything was actually hidden.
                if (previousVisibleIndex >= 0 && previousVisibleIndex != index)
                    hidPreviousVisibleModel = SetGalleryItemActive(previousVisibleIndex, false);

                bool loaded = await LoadGalleryItem(index, true, requestVersion);
                loadTimingEnd = Time.realtimeSinceStartup;
                if (!loaded)
                {
                    LogModelLoadTiming(item.DisplayName, "gallery", selectionTimingStart, loadTimingEnd, loadTimingEnd, false);
                    RestorePreviousGalleryModelAfterFailedLoad(previousVisibleIndex, hidPreviousVisibleModel, requestVersion);
                    RefreshGalleryButtonsState();
                    return;
                }
            }
            else
            {
                loadTimingEnd = Time.realtimeSinceStartup;
            }

            // Another request may have started during the load; the new selection is then dropped
            // and the earlier view brought back.
            if (requestVersion != _requestVersion)
            {
                RestorePreviousGalleryModelAfterFailedLoad(previousVisibleIndex, hidPreviousVisibleModel, requestVersion);
                return;
            }

            ShowOnlySelectedGalleryModel(index);

            // Waits until after late update, so bounds are recalculated only once a frame has
            // passed with the selected model active. The version is checked again because a
            // request may arrive during the wait.
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);

            applyTimingStart = Time.realtimeSinceStartup;
            if (requestVersion != _requestVersion)
            {
                RestorePreviousGalleryModelAfterFailedLoad(previousVisibleIndex, hidPreviousVisibleModel, requestVersion);
                return;
            }
            RefreshGalleryButtonsState();
            RefreshItemBounds(item);
            if (_menuController != null)
                _menuController.SetCurrentModelLabel(item.DisplayName);
            UpdateGallerySelectorState();

            if (item.LoadedRoot != null)
                ApplyLoadedContent(item.LoadedRoot, item.HasBounds, item.Bounds, item, item.SceneExtras);

            if (_menuController != null)
                _menuController.SyncUiFromControllers();

            LogModelLoadTiming(item.DisplayName, "gallery", selectionTimingStart, loadTimingEnd, applyTimingStart, true);

            // In PreloadAll mode the items after this one load in the background; items before it
            // are not loaded by this call.
            if (_activeGalleryLoadingMode == GalleryLoadingMode.PreloadAll)
                StartBackgroundPreload(index + 1, requestVersion);
        }
        finally
        {
            if (useGlobalLoading)
                StopLoadingScreen();
        }
    }

    /// <summary>
    /// Fire-and-forget; each preload is still bounded by the request version.
    /// </summary>
    private void StartBackgroundPreload(int startIndex, int requestVersion)
    {
        BackgroundPreloadAsync(startIndex, requestVersion).Forget();
    }

    /// <summary>
    /// Loads items one at a time from startIndex and skips the selected one. It stops once the
    /// request version changes. Items already loaded return at once from LoadGalleryItem.
    /// </summary>
    private async UniTaskVoid BackgroundPreloadAsync(int startIndex, int requestVersion)
    {
        if (startIndex < 0)
            startIndex = 0;

        for (int i = startIndex; i < _galleryItems.Count; i++)
        {
            if (requestVersion != _requestVersion)
                return;

            if (i == _selectedGalleryIndex)
                continue;

            await LoadGalleryItem(i, true, requestVersion);

            if (requestVersion != _requestVersion)
                return;
        }
    }

    /// <summary>
    /// Returns true when the item ends up loaded. An item already loading is not started twice: the
    /// caller polls each frame until the other load ends, and gives up if the request changes. A
    /// loaded wrapper is left inactive; showing it is up to the selection code.
    /// </summary>
    private async UniTask<bool> LoadGalleryItem(int index, bool refreshButtons, int requestVersion)
    {
        if (index < 0 || index >= _galleryItems.Count)
            return false;

        GalleryRuntimeItem item = _galleryItems[index];
        if (item.IsLoaded && item.LoadedRoot != null)
            return true;

        if (item.IsLoading)
        {
            while (item.IsLoading)
            {
                if (requestVersion != _requestVersion)
                    return false;
                await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);
            }

            return item.IsLoaded && item.LoadedRoot != null;
        }

        // Marked loading before the await, so a concurrent caller sees it and waits instead of
        // starting a second load.
        item.IsLoading = true;
        item.Failed = false;
        item.Progress01 = 0f;
        if (refreshButtons)
            RefreshGalleryButtonsState();

        try
        {
            ModelAssetLoader.ModelLoadResult result = await LoadRuntimeItemAsync(
                item,
                $"GalleryItem_{index}",
                progress =>
                {
                    item.Progress01 = progress;
                    ModelLoadingScreen.Model(progress);
                    if (refreshButtons)
                        RefreshGalleryButtonsState();
                });

            if (requestVersion != _requestVersion)
            {
                // A result finishing after the request changed is destroyed and reported as not
                // loaded.
                if (result != null && result.Wrapper != null)
                    Destroy(result.Wrapper);
                return false;
            }

            if (result == null || result.Wrapper == null)
            {
                item.Failed = true;
                ProjectLaunchErrorPresenter.ShowItemLoadIssue(
                    item.DisplayName,
                    _currentRequest != null && _currentRequest.DebugLaunchOutput);
                return false;
            }

            result.Wrapper.SetActive(false);
            item.LoadedRoot = result.Wrapper;
            item.IsLoaded = true;
            item.Failed = false;
            item.HasBounds = result.HasBounds;
            item.Bounds = result.Bounds;
            item.Progress01 = 1f;
            item.SceneExtras = result.SceneExtras;
            return true;
        }
        catch (OperationCanceledException)
        {
            item.Failed = true;
            ProjectLaunchErrorPresenter.ShowItemLoadIssue(
                item.DisplayName,
                _currentRequest != null && _currentRequest.DebugLaunchOutput);
            return false;
        }
        catch (Exception ex)
        {
            item.Failed = true;
            ProjectLaunchErrorPresenter.ShowItemLoadIssue(
                item.DisplayName,
                _currentRequest != null && _currentRequest.DebugLaunchOutput);
            Debug.LogException(ex);
            return false;
        }
        finally
        {
            // Cleared on every exit path, so callers polling IsLoading above are released.
            item.IsLoading = false;
            if (refreshButtons)
                RefreshGalleryButtonsState();
        }
    }

    /// <summary>
    /// A local path wins over a remote URL when both are set. With neither, this returns null,
    /// which callers treat as a failed load. The per-load cancellation source is disposed when the
    /// method returns.
    /// </summary>
    private async UniTask<ModelAssetLoader.ModelLoadResult> LoadRuntimeItemAsync(
        GalleryRuntimeItem item,
        string wrapperName,
        Action<float> onProgress)
    {
        if (item == null)
            return null;

        using CancellationTokenSource loadCts = CreateLoadCancellationSource();

        if (!string.IsNullOrWhiteSpace(item.LocalPath))
        {
            return await _assetLoader.LoadLocalAsync(
                item.LocalPath,
                wrapperName,
                _modelRoot,
                onProgress,
                loadCts.Token);
        }

        if (!string.IsNullOrWhiteSpace(item.RemoteUrl))
        {
            return await _assetLoader.LoadRemoteAsync(
                item.RemoteUrl,
                wrapperName,
                _modelRoot,
                onProgress,
                loadCts.Token,
                item.FileName);
        }

        return null;
    }

    /// <summary>
    /// Prefers the local file name without extension, then the last segment of an absolute URL's
    /// path, then the id, then the localized generic label. For example, a URL whose path ends in
    /// /models/chair.glb gives "chair", since the query is not part of AbsolutePath.
    /// </summary>
    private string ResolveDisplayName(string id, string localPath, string remoteUrl)
    {
        if (!string.IsNullOrWhiteSpace(localPath))
        {
            string fileName = Path.GetFileNameWithoutExtension(localPath);
            if (!string.IsNullOrWhiteSpace(fileName))
                return fileName;
        }

        if (!string.IsNullOrWhiteSpace(remoteUrl))
        {
            try
            {
                if (Uri.TryCreate(remoteUrl, UriKind.Absolute, out Uri uri))
                {
                    string urlName = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
                    if (!string.IsNullOrWhiteSpace(urlName))
                        return urlName;
                }
            }
            catch
            {
            }
        }

        if (!string.IsNullOrWhiteSpace(id))
            return id;

        return ModelViewLocalization.Get("model_view.model", "Model");
    }

    /// <summary>
    /// Refreshes the selector label, whose fallback text is localized.
    /// </summary>
    private void OnSelectedLocaleChanged(UnityEngine.Localization.Locale _)
    {
        UpdateGallerySelectorState();
    }

    /// <summary>
    /// Activates the selected wrapper if it is loaded and deactivates every other loaded wrapper.
    /// </summary>
    private void ShowOnlySelectedGalleryModel(int index)
    {
        for (int i = 0; i < _galleryItems.Count; i++)
        {
            GalleryRuntimeItem item = _galleryItems[i];
            if (item.LoadedRoot != null)
                item.LoadedRoot.SetActive(i == index && item.IsLoaded);
        }
    }

    /// <summary>
    /// Returns the first gallery item whose wrapper is active itself, or -1 when none is.
    /// </summary>
    private int GetVisibleGalleryIndex()
    {
        for (int i = 0; i < _galleryItems.Count; i++)
        {
            GalleryRuntimeItem item = _galleryItems[i];
            if (item != null && item.LoadedRoot != null && item.LoadedRoot.activeSelf)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Returns true only if the active state actually changed. Hiding a model that is already
    /// hidden returns false, so nothing is restored after a failure.
    /// </summary>
    private bool SetGalleryItemActive(int index, bool active)
    {
        if (index < 0 || index >= _galleryItems.Count)
            return false;

        GalleryRuntimeItem item = _galleryItems[index];
        if (item == null || item.LoadedRoot == null || !item.IsLoaded)
            return false;

        bool wasActive = item.LoadedRoot.activeSelf;
        item.LoadedRoot.SetActive(active);
        return wasActive != active;
    }

    /// <summary>
    /// Runs only when this selection hid the model and the request is still current. It brings the
    /// hidden model back as the selected one and reapplies its label, bounds and controllers.
    /// </summary>
    private void RestorePreviousGalleryModelAfterFailedLoad(int previousVisibleIndex, bool wasHidden, int requestVersion)
    {
        if (!wasHidden || requestVersion != _requestVersion)
            return;

        if (previousVisibleIndex < 0 || previousVisibleIndex >= _galleryItems.Count)
            return;

        GalleryRuntimeItem previousItem = _galleryItems[previousVisibleIndex];
        if (previousItem == null || previousItem.LoadedRoot == null || !previousItem.IsLoaded)
            return;

        previousItem.LoadedRoot.SetActive(true);
        _selectedGalleryIndex = previousVisibleIndex;
        RefreshItemBounds(previousItem);
        if (_menuController != null)
            _menuController.SetCurrentModelLabel(previousItem.DisplayName);
        UpdateGallerySelectorState();
        ApplyLoadedContent(previousItem.LoadedRoot, previousItem.HasBounds, previousItem.Bounds, previousItem, previousItem.SceneExtras);
        if (_menuController != null)
            _menuController.SyncUiFromControllers();
    }

    /// <summary>
    /// On failure the item keeps its previous bounds and HasBounds value.
    /// </summary>
    private void RefreshItemBounds(GalleryRuntimeItem item)
    {
        if (item == null || item.LoadedRoot == null)
            return;

        if (ModelBoundsUtility.TryCalculateWorldBounds(item.LoadedRoot, out Bounds recalculated))
        {
            item.HasBounds = true;
            item.Bounds = recalculated;
        }
    }

    /// <summary>
    /// Extras present with a wrapper are applied. Otherwise, if extras from an earlier model are
    /// still in effect, they are cleared and the request's viewer options reapplied, so the scene
    /// returns to the request's settings.
    /// </summary>
    private void ApplySceneExtrasFor(byte[] extras, GameObject wrapper)
    {
        if (_viewerExtras == null)
            return;

        if (extras != null && wrapper != null)
        {
            _viewerExtras.Apply(extras, wrapper);
            _sceneExtrasApplied = true;
        }
        else if (_sceneExtrasApplied)
        {
            _sceneExtrasApplied = false;
            _viewerExtras.Clear();
            ApplyViewerOptions(_currentRequest);
        }
    }

    /// <summary>
    /// PrepareObjects runs before sub-models are resolved, and the extras themselves are applied
    /// last. With two or more sub-models, the one last chosen for this source is restored:
    /// LastSubModelIndex 2 of 3 reselects 2, while -1 or an index past the end selects 0.
    /// </summary>
    private void ApplyLoadedContent(GameObject wrapper, bool hasBounds, Bounds bounds, GalleryRuntimeItem source, byte[] extras)
    {
        if (wrapper == null)
            return;

        if (_viewerExtras != null && extras != null)
            _viewerExtras.PrepareObjects(extras, wrapper);

        _activeWrapper = wrapper;
        _activeSource = source;

        ResolveSubModels(wrapper);
        if (_subModels.Count >= 2)
        {
            int restore = source != null ? source.LastSubModelIndex : -1;
            SelectSubModel(restore >= 0 && restore < _subModels.Count ? restore : 0, source);
        }
        else
        {
            ApplyActiveModel(wrapper.transform, hasBounds, bounds, source);
        }

        ApplySceneExtrasFor(extras, wrapper);
    }

    // A loaded file may contain several models.
    private void ResolveSubModels(GameObject wrapper)
    {
        _subModels.Clear();
        _subModelIndex = -1;

        List<SubModelResolver.Unit> units = SubModelResolver.Resolve(wrapper);
        if (units.Count >= 2)
            _subModels.AddRange(units);

        SubModelsChanged?.Invoke();
        SyncSelectorList();
    }

    /// <summary>
    /// Returns early when there is nothing to clear, so no change event or selector sync fires
    /// needlessly.
    /// </summary>
    private void ClearSubModels()
    {
        if (_subModels.Count == 0 && _subModelIndex < 0)
            return;

        _subModels.Clear();
        _subModelIndex = -1;
        SubModelsChanged?.Invoke();
        SyncSelectorList();
    }

    // Selects one model of the loaded file. The inactive ones stay loaded and are
    // switched back instantly.
    private void SelectSubModel(int index, GalleryRuntimeItem source)
    {
        int count = _subModels.Count;
        if (count == 0 || _activeWrapper == null)
            return;

        index = ((index % count) + count) % count;
        _subModelIndex = index;
        if (source != null)
            source.LastSubModelIndex = index;

        for (int i = 0; i < count; i++)
        {
            if (_subModels[i].Root != null)
                _subModels[i].Root.SetActive(i == index);
        }

        SubModelResolver.Unit unit = _subModels[index];
        bool hasBounds = ModelBoundsUtility.TryCalculateWorldBounds(unit.Root, out Bounds bounds);
        SceneContentSignal.Bump();
        // Framing uses the unit's own bounds, and the label is the unit's name instead of the
        // file's.
        ApplyActiveModel(unit.Root.transform, hasBounds, bounds, source,
            _activeWrapper.transform, unit.Name);
        RefreshGalleryButtonsState();
    }

    // Which selector a model scene shows. Multiple top-level files first, then
    // the models inside one file; a single model shows neither. The sub-model
    // selector is hidden while the nano shell is active.
    private SelectorMode CurrentSelectorMode()
    {
        if (_galleryItems.Count > 1)
            return SelectorMode.Files;
        if (_subModels.Count >= 2 && !NanoShellActive)
            return SelectorMode.SubModels;
        return SelectorMode.None;
    }

    private bool NanoShellActive
    {
        get
        {
            EnsureShellMode();
            return _shellMode != null && _shellMode.NanoActive;
        }
    }

    /// <summary>
    /// Searched once, inactive objects included. A missing shell is remembered as null until
    /// RemoveGallerySelectorListeners resets the flag.
    /// </summary>
    private void EnsureShellMode()
    {
        if (_shellModeResolved)
            return;
        _shellModeResolved = true;
        _shellMode = FindFirstObjectByType<ViewerShellMode>(FindObjectsInactive.Include);
        if (_shellMode != null)
            _shellMode.StateChanged += OnShellStateChanged;
    }

    private void OnShellStateChanged(ViewerShellMode.State _) => SyncSelectorList();

    // Keeps the row list in step with the selector mode — switching between
    // multiple files and one file's sub-models rebuilds instead of leaving
    // stale rows.
    private void SyncSelectorList()
    {
        SelectorMode mode = CurrentSelectorMode();
        int wanted = mode == SelectorMode.SubModels ? _subModels.Count
                   : mode == SelectorMode.Files ? _galleryItems.Count
                   : 0;
        if (mode != _builtSelectorMode || _galleryButtons.Count != wanted)
            RebuildGalleryButtons();
        else
            UpdateGallerySelectorState();
    }

    private void SelectSubModelFromRow(int index)
    {
        _galleryDropdownVisible = false;
        SelectSubModel(index);
    }

    /// <summary>
    /// turntableRoot lets the turntable rotate a parent while render mode, animation and info
    /// target root. The camera frames only when bounds exist. The label is nameOverride, else the
    /// source's name.
    /// </summary>
    private void ApplyActiveModel(Transform root, bool hasBounds, Bounds bounds, GalleryRuntimeItem source,
        Transform turntableRoot = null, string nameOverride = null)
    {
        string label = nameOverride ?? (source != null ? source.DisplayName : null);

        if (_turntableController != null) _turntableController.SetTargetRoot(turntableRoot != null ? turntableRoot : root);
        if (_renderModeController != null) _renderModeController.SetTargetRoot(root);
        if (_animationController != null) _animationController.SetTargetRoot(root);
        if (_cameraController != null && hasBounds) _cameraController.FrameBounds(bounds, true);
        if (_infoController != null)
        {
            _infoController.SetModel(
                root,
                label,
                source != null ? source.LocalPath : null,
                source != null ? source.RemoteUrl : null,
                hasBounds,
                bounds,
                _animationController);
        }
    }

    // ---------- Runtime-model API ----------

    public Transform ModelRoot => _modelRoot;
    public GameObject ActiveRuntimeRoot => _runtimeModelRoot;

    /// <summary>
    /// Destroys any previous runtime wrapper unless it is the same object, and clears gallery and
    /// sub-model content. It then shows this wrapper through a source item that carries only the
    /// display name, so the info panel gets no paths.
    /// </summary>
    public void DisplayRuntimeModel(GameObject wrapper, bool hasBounds, Bounds bounds, string displayName)
    {
        if (wrapper == null) return;

        if (_runtimeModelRoot != null && _runtimeModelRoot != wrapper)
            Destroy(_runtimeModelRoot);

        ResetSceneContent();
        _runtimeModelRoot = wrapper;

        if (_modelRoot != null && wrapper.transform.parent != _modelRoot)
            wrapper.transform.SetParent(_modelRoot, false);

        wrapper.SetActive(true);
        var fakeSource = new GalleryRuntimeItem { DisplayName = displayName };
        ApplyActiveModel(wrapper.transform, hasBounds, bounds, fakeSource);
    }

    /// <summary>
    /// Models added through this API, kept apart from gallery items. Imported resources are
    /// disposed together with them in ClearRuntimeModels.
    /// </summary>
    private readonly List<GameObject> _runtimeModels = new List<GameObject>();
    private readonly List<IDisposable> _importedResources = new List<IDisposable>();
    public IReadOnlyList<GameObject> RuntimeModels => _runtimeModels;

    public void RegisterImportedResources(IDisposable import)
    {
        if (import != null) _importedResources.Add(import);
    }

    /// <summary>
    /// Each new wrapper moves along X by 1.5 units times its index, so the third model (index 2)
    /// moves 3 units. Only the first one frames the camera. Reparenting keeps local values.
    /// </summary>
    public void AddRuntimeModel(GameObject wrapper, bool hasBounds, Bounds bounds)
    {
        if (wrapper == null) return;
        int newIndex = _runtimeModels.Count;
        if (_modelRoot != null && wrapper.transform.parent != _modelRoot)
            wrapper.transform.SetParent(_modelRoot, false);
        if (newIndex > 0) wrapper.transform.position += new Vector3(1.5f * newIndex, 0f, 0f);
        wrapper.SetActive(true);
        if (!_runtimeModels.Contains(wrapper)) _runtimeModels.Add(wrapper);
        if (newIndex == 0 && hasBounds && _cameraController != null)
            _cameraController.FrameBounds(bounds, true);
    }

    /// <summary>
    /// Reparents keeping the world position, so the model stays where it was placed; the camera is
    /// not reframed.
    /// </summary>
    public void AddRuntimeModelPlaced(GameObject model, bool hasBounds, Bounds bounds)
    {
        if (model == null) return;
        if (_modelRoot != null && model.transform.parent != _modelRoot)
            model.transform.SetParent(_modelRoot, true);
        model.SetActive(true);
        if (!_runtimeModels.Contains(model)) _runtimeModels.Add(model);
    }

    // Frames the camera around everything currently loaded, so appended models
    // are not off-screen when the scene first shows.
    public void FrameRuntimeModels()
    {
        // Renderers with an OutlineHull are left out of the combined bounds. Starting from the
        // first renderer's bounds keeps the default zero bounds at the origin out of the total.
        if (_cameraController == null || _runtimeModels.Count == 0) return;

        bool found = false;
        Bounds total = default;
        for (int m = 0; m < _runtimeModels.Count; m++)
        {
            GameObject model = _runtimeModels[m];
            if (model == null) continue;
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null || renderers[i].GetComponent<OutlineHull>() != null) continue;
                if (!found) { total = renderers[i].bounds; found = true; }
                else total.Encapsulate(renderers[i].bounds);
            }
        }

        if (found) _cameraController.FrameBounds(total, true);
    }

    /// <summary>
    /// Destroys the wrapper even when it was not tracked. The result tells whether it was.
    /// </summary>
    public bool RemoveRuntimeModel(GameObject wrapper)
    {
        if (wrapper == null) return false;
        bool wasTracked = _runtimeModels.Remove(wrapper);
        Destroy(wrapper);
        return wasTracked;
    }

    /// <summary>
    /// Reverses DetachRuntimeModel: shows the model again and tracks it without adding a duplicate.
    /// </summary>
    public void ReattachRuntimeModel(GameObject model)
    {
        if (model == null) return;
        model.SetActive(true);
        if (!_runtimeModels.Contains(model)) _runtimeModels.Add(model);
    }

    /// <summary>
    /// Hides and untracks the model without destroying it, so it can be reattached later.
    /// </summary>
    public void DetachRuntimeModel(GameObject model)
    {
        if (model == null)
            return;
        _runtimeModels.Remove(model);
        model.SetActive(false);
    }

    /// <summary>
    /// Destroys every tracked model, then disposes the registered imports and empties both lists.
    /// </summary>
    public void ClearRuntimeModels()
    {
        for (int i = 0; i < _runtimeModels.Count; i++)
        {
            if (_runtimeModels[i] != null)
                Destroy(_runtimeModels[i]);
        }
        _runtimeModels.Clear();
        for (int i = 0; i < _importedResources.Count; i++)
            _importedResources[i]?.Dispose();
        _importedResources.Clear();
    }

    /// <summary>
    /// Sub-model rows always show as loaded, because every unit lives in the file already loaded.
    /// File rows mirror each item's load state. Buttons past the item count are skipped.
    /// </summary>
    private void RefreshGalleryButtonsState()
    {
        if (_builtSelectorMode == SelectorMode.SubModels)
        {
            // The list enumerates models, not files; the active one is selected.
            for (int i = 0; i < _galleryButtons.Count; i++)
            {
                ModelGalleryButtonUI button = _galleryButtons[i];
                if (button == null)
                    continue;
                button.SetSelected(i == _subModelIndex);
                button.SetLoaded(true);
                button.SetLoading(false);
                button.SetFailed(false);
                button.SetProgress01(1f);
            }
            UpdateGallerySelectorState();
            return;
        }

        for (int i = 0; i < _galleryButtons.Count; i++)
        {
            ModelGalleryButtonUI button = _galleryButtons[i];
            if (button == null || i >= _galleryItems.Count)
                continue;

            GalleryRuntimeItem item = _galleryItems[i];
            button.SetSelected(i == _selectedGalleryIndex);
            button.SetLoaded(item.IsLoaded);
            button.SetLoading(item.IsLoading);
            button.SetFailed(item.Failed);
            button.SetProgress01(item.Progress01);
        }

        UpdateGallerySelectorState();
    }

    /// <summary>
    /// Destroys every gallery wrapper and the active wrapper, clears buttons and sub-models, and
    /// detaches the controllers. Resetting the built mode makes the next rebuild start fresh.
    /// Models added through the runtime API are left in place.
    /// </summary>
    private void ResetSceneContent()
    {
        _selectedGalleryIndex = -1;
        _galleryDropdownVisible = false;
        for (int i = 0; i < _galleryItems.Count; i++)
        {
            GalleryRuntimeItem item = _galleryItems[i];
            if (item != null && item.LoadedRoot != null)
                Destroy(item.LoadedRoot);
        }

        _galleryItems.Clear();
        ClearGalleryButtons();
        _subModels.Clear();
        _subModelIndex = -1;
        if (_activeWrapper != null)
            Destroy(_activeWrapper);
        _activeWrapper = null;
        _activeSource = null;
        _builtSelectorMode = SelectorMode.None;
        SubModelsChanged?.Invoke();
        if (_turntableController != null)
            _turntableController.SetTargetRoot(null);
        if (_renderModeController != null)
            _renderModeController.SetTargetRoot(null);
        if (_animationController != null)
            _animationController.ClearTarget();
        if (_infoController != null)
            _infoController.Clear();
        if (_menuController != null)
            _menuController.SyncUiFromControllers();
        UpdateGallerySelectorState();

        ModelWireframeMeshPreprocessor.ClearCache();
    }

    /// <summary>
    /// Any child of _modelRoot counts, runtime models included.
    /// </summary>
    private bool HasLoadedStandalone()
    {
        return _modelRoot != null && _modelRoot.childCount > 0;
    }

    /// <summary>
    /// When the request wants the model loading screen, it begins unless a long loading screen is
    /// already running. Otherwise the canvas's generic screen is shown with the project's titles
    /// and id.
    /// </summary>
    private void StartLoadingScreen()
    {
        if (_loadingCanvas == null)
            return;

        if (ModelLoadingScreen.Wants(_currentRequest))
        {
            if (!_loadingCanvas.IsLongLoadingActive)
                ModelLoadingScreen.Begin(_currentRequest, false);
        }
        else
        {
            _loadingCanvas.StartLoadingScreen(false, null, _currentRequest != null ? _currentRequest.ProjectTitleRu : null, _currentRequest != null ? _currentRequest.ProjectTitleEn : null, _currentRequest != null ? _currentRequest.ProjectId : null, null, true);
        }
    }

    private void StopLoadingScreen()
    {
        if (_loadingCanvas == null)
            return;

        _loadingCanvas.StopLoadingScreen();
    }

    /// <summary>
    /// Fields are joined with '|' in a fixed order, followed by each non-null gallery item's id,
    /// URL and local path; a null optional field appends nothing. Items that differ only in
    /// FileName therefore give the same key.
    /// </summary>
    private string BuildRequestKey(ModelOpenRequest request)
    {
        if (request == null)
            return string.Empty;

        StringBuilder sb = new StringBuilder();
        sb.Append(request.ProjectId)
            .Append('|').Append(request.OpenGallery)
            .Append('|').Append(request.ModelId)
            .Append('|').Append(request.ModelPath)
            .Append('|').Append(request.RuntimeMode)
            .Append('|').Append(request.IsExternal)
            .Append('|').Append(request.MenuMode)
            .Append('|').Append(request.GalleryLoadingMode)
            .Append('|').Append(request.PreferLocalFallbacksForTesting)
            .Append('|').Append(request.Quality)
            .Append('|').Append(request.CameraMode)
            .Append('|').Append(request.AutoRotate)
            .Append('|').Append(request.AutoRotateSpeed)
            .Append('|').Append(request.Background)
            .Append('|').Append(request.BackgroundColor)
            .Append('|').Append(request.BackgroundIntensity)
            .Append('|').Append(request.LightColor)
            .Append('|').Append(request.LightIntensity);

        if (request.GalleryItems != null)
        {
            for (int i = 0; i < request.GalleryItems.Count; i++)
            {
                ModelGalleryItemSource item = request.GalleryItems[i];
                if (item == null)
                    continue;

                sb.Append('|').Append(item.Id)
                    .Append('|').Append(item.RemoteUrl)
                    .Append('|').Append(item.LocalFallbackPath);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Works in seconds: Total and ActivateApply run up to now, and Load runs from start to
    /// loadEnd, each floored at zero. Start 10.0, loadEnd 12.5, applyStart 12.6 and now 12.8 give
    /// Total 2.800, Load 2.500, ActivateApply 0.200.
    /// </summary>
    private void LogModelLoadTiming(string modelName, string context, float start, float loadEnd, float applyStart, bool success)
    {
        if (_gameGeneralConfig == null || !_gameGeneralConfig.modelLoadTimingLogsEnabled)
            return;

        float end = Time.realtimeSinceStartup;
        float total = Mathf.Max(0f, end - start);
        float load = Mathf.Max(0f, loadEnd - start);
        float apply = Mathf.Max(0f, end - applyStart);
        Debug.Log($"[ModelLoadTiming] Model={modelName} Context={context} Success={success} Total={total:0.000}s Load={load:0.000}s ActivateApply={apply:0.000}s Frame={Time.frameCount}");
    }

    /// <summary>
    /// Per-file state for gallery and single-model loads. LoadedRoot is the wrapper under
    /// _modelRoot, and LastSubModelIndex remembers the model chosen inside this file, or -1.
    /// </summary>
    private class GalleryRuntimeItem
    {
        public string Id;
        public string DisplayName;
        public string LocalPath;
        public string RemoteUrl;
        public string FileName;
        /// <summary>
        /// Set only together with IsLoaded; a wrapper is never stored on a failed or stale load.
        /// </summary>
        public GameObject LoadedRoot;
        public bool IsLoaded;
        public bool IsLoading;
        public bool Failed;
        public bool HasBounds;
        public Bounds Bounds;
        /// <summary>
        /// 0 to 1, reset to 0 when a load starts and set to 1 when it succeeds.
        /// </summary>
        public float Progress01;
        public byte[] SceneExtras;
        public int LastSubModelIndex = -1;
    }

    // What the selector row currently enumerates. The row is built for one of
    // these and rebuilt when that changes (see SyncSelectorList).
    private enum SelectorMode { None, Files, SubModels }
}
