/*
 * Drives the model viewer's menus: a pause menu shown in a full or compact layout or not at all, a
 * slide-in tools panel with info, view, world and animation tabs, and the controls inside that
 * panel. Init resolves services, wires every button, slider, picker and option list, hides both
 * menus and pulls state from the camera, turntable, environment, render mode and animation
 * controllers. ConfigureForRequest then applies each opened model's menu mode, titles and buttons.
 * Handlers push user input into the controllers, while SyncUiFromControllers and the per-frame
 * SyncAnimationUiRuntime write controller state back into widgets under _uiSyncLocked so those
 * writes are not echoed back.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// UI-контроллер сцены просмотра моделей: меню паузы (полное и компактное), правая панель инструментов и вкладки настроек.
/// </summary>
public class ModelSceneMenuController : MonoBehaviour
{
    /// <summary>
    /// Used as the menu mode whenever there is no request or the request's MenuMode is the enum's
    /// zero value (see ResolveMenuMode).
    /// </summary>
    [Header("Mode")]
    [SerializeField] private ModelSceneMenuMode _defaultMenuMode = ModelSceneMenuMode.Full;
    /// <summary>
    /// Read by ConfigureForRequest: when true, and _keepMenuVisible is false, the pause menu starts
    /// hidden for each new request; otherwise it starts shown.
    /// </summary>
    [SerializeField] private bool _hideMenuOnConfigure = true;
    /// <summary>
    /// When false, Update still refreshes the animation UI every frame but ignores the Escape key
    /// entirely.
    /// </summary>
    [SerializeField] private bool _allowEscToggle = true;

    /// <summary>
    /// Length of the tools panel slide and fade, applied to both the move and the fade tweens in
    /// SetToolsPanelVisible.
    /// </summary>
    [SerializeField]
    private float _toolsPanelTweenDuration = 0.22f;

    /// <summary>
    /// Vertical distance between the panel's authored position and its hidden position;
    /// InitToolsPanelPositions takes the absolute value, so a negative entry still moves the panel
    /// up.
    /// </summary>
    [SerializeField]
    private float _toolsPanelHiddenOffsetY = 650f;

    [SerializeField]
    private Ease _toolsPanelEase = Ease.OutCubic;

    /// <summary>
    /// Tab and toggle colour pairs are passed as normal/selected pairs to
    /// SetSelectableButtonVisual; the tab set is used by SetSettingsTab, the toggle set by the
    /// orthographic, turntable and material buttons.
    /// </summary>
    [SerializeField]
    private Color _tabNormalBackground = new Color(0.19f, 0.19f, 0.19f, 1f);

    [SerializeField]
    private Color _tabSelectedBackground = new Color(0.92f, 0.92f, 0.92f, 1f);

    [SerializeField]
    private Color _tabNormalText = new Color(0.58f, 0.58f, 0.58f, 1f);

    [SerializeField]
    private Color _tabSelectedText = Color.black;

    [SerializeField]
    private Color _tabNormalOutline = Color.white;

    [SerializeField]
    private Color _tabSelectedOutline = new Color(243f / 255f, 245f / 255f, 80f / 255f, 1f);

    /// <summary>
    /// When true, a tab button's Outline component is disabled while the tab is not selected
    /// instead of being drawn in the normal outline colour.
    /// </summary>
    [SerializeField]
    private bool _tabHideOutlineWhenNormal = true;

    [SerializeField]
    private Color _toggleNormalBackground = Color.black;

    [SerializeField]
    private Color _toggleSelectedBackground = new Color(243f / 255f, 245f / 255f, 80f / 255f, 1f);

    [SerializeField]
    private Color _toggleNormalText = Color.white;

    [SerializeField]
    private Color _toggleSelectedText = Color.black;

    [SerializeField]
    private Color _toggleNormalOutline = Color.white;

    [SerializeField]
    private Color _toggleSelectedOutline = new Color(243f / 255f, 245f / 255f, 80f / 255f, 1f);

    [SerializeField]
    private bool _toggleHideOutlineWhenNormal = true;

    /// <summary>
    /// Tint applied to the loop button's icon image by RefreshAnimationLoopVisual, switching to the
    /// active colour while loop playback is on.
    /// </summary>
    [SerializeField]
    private Color _animationLoopNormalColor = Color.white;

    [SerializeField]
    private Color _animationLoopActiveColor = new Color(243f / 255f, 245f / 255f, 80f / 255f, 1f);

    /// <summary>
    /// These four labels are not shown directly; they are the fallback strings handed to
    /// ModelViewLocalization.Get when the matching localization key is used.
    /// </summary>
    [SerializeField]
    private string _animationPlayLabel = "Play";

    [SerializeField]
    private string _animationPauseLabel = "Pause";

    [SerializeField]
    private string _animationLoopOnLabel = "Replay: On";

    [SerializeField]
    private string _animationLoopOffLabel = "Replay: Off";

    [Header("Controllers")]
    [SerializeField] private ModelCameraController _cameraController;
    [SerializeField] private ModelTurntableController _turntableController;
    [SerializeField] private ModelEnvironmentController _environmentController;
    [SerializeField] private ModelRenderModeController _renderModeController;
    [SerializeField] private ModelAnimationController _animationController;
    /// <summary>
    /// Forces the pause menu to stay shown: SetPauseMenuVisible turns any hide request into a show,
    /// except in Hidden mode, which still wins.
    /// </summary>
    [SerializeField] private bool _keepMenuVisible = false;

    [Header("Main roots")]
    [SerializeField] private GameObject _fullRoot;
    [SerializeField] private GameObject _compactRoot;

    /// <summary>
    /// Every non-null entry gets a forced layout rebuild one frame phase later through
    /// RebuildLayoutsDelayed after menus, tabs or labels change.
    /// </summary>
    [Header("Layout roots to rebuild")]
    [SerializeField] private RectTransform[] _layoutRoots;

    [Header("Global buttons")]
    [SerializeField] private Button _externalPauseToggleButton;
    [SerializeField] private Button _externalToolsToggleButton;

    [Header("Pause menu buttons")]
    [SerializeField] private Button _fullCloseButton;
    [SerializeField] private Button _compactCloseButton;
    [SerializeField] private Button _fullReturnButton;
    [SerializeField] private Button _compactReturnButton;
    [SerializeField] private Button _fullProjectPageButton;
    [SerializeField] private Button _compactProjectPageButton;
    [SerializeField] private Button _fullSettingsButton;
    [SerializeField] private Button _compactSettingsButton;
    [SerializeField] private Button _fullToolsButton;
    [SerializeField] private Button _compactToolsButton;

    [Header("Titles")]
    [SerializeField] private TextMeshProUGUI _fullTitleText;
    [SerializeField] private TextMeshProUGUI _compactTitleText;
    [SerializeField] private TextMeshProUGUI _fullCurrentModelText;
    [SerializeField] private TextMeshProUGUI _compactCurrentModelText;

    [Header("Right tools panel")]
    [SerializeField] private RectTransform _toolsPanelRoot;
    [SerializeField] private CanvasGroup _toolsPanelCanvasGroup;

    [Header("Tools panel trigger")]
    [SerializeField] private RectTransform _toolsOpenButtonRoot;
    [SerializeField] private Image _toolsOpenButtonImage;
    [SerializeField] private Sprite _toolsOpenButtonClosedSprite;
    [SerializeField] private Sprite _toolsOpenButtonOpenedSprite;

    /// <summary>
    /// Both can be left unassigned; EnsureToolsPanelButtonFallbacks looks them up by object name
    /// under the tools panel before Init wires listeners.
    /// </summary>
    [SerializeField] private Button _toolsPanelCloseButton;
    [SerializeField] private Button _resetSettingsButton;

    [Header("Settings tabs")]
    [SerializeField] private Button _infoTabButton;
    [SerializeField] private Button _viewTabButton;
    [SerializeField] private Button _worldTabButton;
    [SerializeField] private Button _animationTabButton;
    [SerializeField] private GameObject _infoTabRoot;
    [SerializeField] private GameObject _viewTabRoot;
    [SerializeField] private GameObject _worldTabRoot;
    [SerializeField] private GameObject _animationTabRoot;
    /// <summary>
    /// Optional; when a sprite is null SetSelectableButtonVisual leaves the image's current sprite
    /// in place and only changes colours.
    /// </summary>
    [SerializeField] private Sprite _tabNormalSprite;
    [SerializeField] private Sprite _tabSelectedSprite;

    [Header("View controls")]
    [SerializeField] private Button _orthographicButton;
    [SerializeField] private Button _resetViewButton;
    [SerializeField] private Sprite _toggleNormalSprite;
    [SerializeField] private Sprite _toggleSelectedSprite;

    [Header("Projection buttons")]
    [SerializeField] private Button _projPosXButton;
    [SerializeField] private Button _projNegXButton;
    [SerializeField] private Button _projPosYButton;
    [SerializeField] private Button _projNegYButton;
    [SerializeField] private Button _projPosZButton;
    [SerializeField] private Button _projNegZButton;

    [Header("Turntable")]
    [SerializeField] private Button _turntableButton;

    [Header("Directional light")]
    [SerializeField] private Slider _lightIntensitySlider;
    /// <summary>
    /// Reports yaw and vertical angle together through ValueChanged; both are written back with
    /// SetValueWithoutNotify during sync.
    /// </summary>
    [SerializeField] private LightDirectionPad _lightDirectionPad;
    [SerializeField] private TextMeshProUGUI _lightIntensityValueText;
    [SerializeField] private ColorPickerHSV _lightColorPicker;

    /// <summary>
    /// Option list whose positions match skybox indices in the environment controller, filled by
    /// RebuildSkyboxDropdown.
    /// </summary>
    [Header("Skybox")]
    [SerializeField] private ModelViewOptionList _skyboxOptions;
    [SerializeField] private Slider _skyboxExposureSlider;
    [SerializeField] private TextMeshProUGUI _skyboxExposureValueText;
    [SerializeField] private ColorPickerHSV _skyboxTintPicker;

    [Header("Render mode")]
    [SerializeField] private ModelViewOptionList _renderModeOptions;

    [Header("Material slot")]
    [SerializeField] private ModelViewOptionList _materialSlotOptions;

    [Header("Material parameters")]
    [SerializeField] private Slider _materialSmoothnessSlider;
    [SerializeField] private TextMeshProUGUI _materialSmoothnessValueText;
    [SerializeField] private Slider _materialMetallicSlider;
    [SerializeField] private TextMeshProUGUI _materialMetallicValueText;
    [SerializeField] private Slider _materialNormalStrengthSlider;
    [SerializeField] private TextMeshProUGUI _materialNormalStrengthValueText;
    [SerializeField] private Button _materialDoubleSidedButton;
    [SerializeField] private TextMeshProUGUI _materialDoubleSidedButtonText;
    [SerializeField] private Button _materialAlphaCutoutButton;
    [SerializeField] private TextMeshProUGUI _materialAlphaCutoutButtonText;
    [SerializeField] private bool _createMaterialControlsAtRuntime = false;

    [Header("Animation")]
    [SerializeField] private GameObject[] _animationRoots;
    [SerializeField] private ModelViewOptionList _animationClipOptions;
    [SerializeField] private Slider _animationTimeSlider;
    [SerializeField] private TextMeshProUGUI _animationTimeValueText;
    [SerializeField] private Button _animationPlayPauseButton;
    [SerializeField] private Image _animationPlayPauseIcon;
    /// <summary>
    /// If no play sprite is assigned, a play icon is generated at runtime; if no pause sprite is
    /// assigned, the icon image's original sprite is used as the pause sprite.
    /// </summary>
    [SerializeField] private Sprite _animationPlaySprite;
    [SerializeField] private Sprite _animationPauseSprite;
    [SerializeField] private TextMeshProUGUI _animationPlayPauseText;
    [SerializeField] private Button _animationLoopButton;
    [SerializeField] private Image _animationLoopIcon;
    [SerializeField] private TextMeshProUGUI _animationLoopButtonText;

    /// <summary>
    /// Holds request.Clone() rather than the caller's object; null means no request, and every
    /// request-based check then falls back to defaults.
    /// </summary>
    private ModelOpenRequest _currentRequest;
    /// <summary>
    /// Starts as Full so menu logic works before ConfigureForRequest; after that it holds
    /// ResolveMenuMode's result for the current request.
    /// </summary>
    private ModelSceneMenuMode _effectiveMenuMode = ModelSceneMenuMode.Full;
    private SettingsCanvas _settingsCanvas;
    private LoadingCanvas _loadingCanvas;
    private GameGeneralConfig _gameGeneralConfig;
    /// <summary>
    /// Records the requested visibility after the Hidden and keep-visible overrides have been
    /// applied, not merely what the last caller asked for.
    /// </summary>
    private bool _isPauseMenuVisible;
    private bool _isToolsPanelVisible;
    /// <summary>
    /// While true, every UI change handler returns early, so values written by sync code are not
    /// sent back to the controllers.
    /// </summary>
    private bool _uiSyncLocked;
    /// <summary>
    /// Guards InitToolsPanelPositions so the shown position is captured only once, before any tween
    /// has moved the panel.
    /// </summary>
    private bool _toolsPosInitialized;
    private bool _materialControlsCreated;
    /// <summary>
    /// Cache for the generated play icon; built on first need by GetGeneratedAnimationPlaySprite
    /// and reused afterward.
    /// </summary>
    private Texture2D _generatedAnimationPlayTexture;
    private Sprite _generatedAnimationPlaySprite;
    private Vector2 _toolsShownPos;
    private Vector2 _toolsHiddenPos;

    /// <summary>
    /// The single running show or hide sequence; it is killed before a new one starts so two tweens
    /// never drive the panel at once.
    /// </summary>
    private Tween _toolsTween;

    public bool IsPauseMenuVisible => _isPauseMenuVisible;
    public bool IsToolsPanelVisible => _isToolsPanelVisible;

    public void Init()
    {
        // TryResolve leaves a field null when the service is not registered; every later use of
        // these three fields checks for null first.
        ServiceLocator.TryResolve(out _settingsCanvas);
        ServiceLocator.TryResolve(out _loadingCanvas);
        ServiceLocator.TryResolve(out _gameGeneralConfig);

        // Ranges go in before any value is written, so the later SetValueWithoutNotify calls clamp
        // to these ranges rather than the inspector's.
        SetupSliderRanges();
        // Name lookups must run before the AddListener calls below, or fallback close and reset
        // buttons would end up without handlers.
        EnsureToolsPanelButtonFallbacks();
        EnsureRuntimeMaterialControls();
        SetupSliderRanges();

        // AddListener skips null buttons, so any optional button left unassigned in the inspector
        // is simply not wired.
        AddListener(_externalPauseToggleButton, TogglePauseMenu);
        AddListener(_externalToolsToggleButton, ToggleToolsPanel);

        AddListener(_fullCloseButton, HidePauseMenuImmediate);
        AddListener(_compactCloseButton, HidePauseMenuImmediate);
        AddListener(_fullReturnButton, ReturnFromModelScene);
        AddListener(_compactReturnButton, ReturnFromModelScene);
        AddListener(_fullProjectPageButton, OpenProjectPage);
        AddListener(_compactProjectPageButton, OpenProjectPage);
        // Settings and tools buttons in both layouts all toggle the same tools panel.
        AddListener(_fullSettingsButton, ToggleToolsPanel);
        AddListener(_compactSettingsButton, ToggleToolsPanel);
        AddListener(_fullToolsButton, ToggleToolsPanel);
        AddListener(_compactToolsButton, ToggleToolsPanel);

        AddListener(_toolsPanelCloseButton, CloseToolsPanel);
        AddListener(_resetSettingsButton, ResetModelSettings);

        AddListener(_infoTabButton, ShowInfoTab);
        AddListener(_viewTabButton, ShowViewTab);
        AddListener(_worldTabButton, ShowWorldTab);
        AddListener(_animationTabButton, ShowAnimationTab);

        // Resolves icon images and the pause sprite early so the first visual refresh already has
        // them.
        EnsureAnimationIconReferences();

        AddListener(_resetViewButton, ResetView);
        AddListener(_orthographicButton, ToggleOrthographicDisplayMode);
        AddListener(_turntableButton, ToggleTurntableDisplayMode);

        AddListener(_projPosXButton, OnProjPosX);
        AddListener(_projNegXButton, OnProjNegX);
        AddListener(_projPosYButton, OnProjPosY);
        AddListener(_projNegYButton, OnProjNegY);
        AddListener(_projPosZButton, OnProjPosZ);
        AddListener(_projNegZButton, OnProjNegZ);

        if (_lightIntensitySlider != null)
        {
            _lightIntensitySlider.onValueChanged.AddListener(OnLightIntensityChanged);
        }

        if (_lightDirectionPad != null)
        {
            _lightDirectionPad.ValueChanged += OnLightDirectionPadChanged;
        }

        if (_lightColorPicker != null)
        {
            _lightColorPicker.ColorChanged += OnLightColorChanged;
        }

        if (_skyboxOptions != null)
        {
            _skyboxOptions.SelectionChanged += OnSkyboxChanged;
        }

        if (_skyboxExposureSlider != null)
        {
            _skyboxExposureSlider.onValueChanged.AddListener(OnSkyboxExposureChanged);
        }

        if (_skyboxTintPicker != null)
        {
            _skyboxTintPicker.ColorChanged += OnSkyboxTintChanged;
        }

        if (_renderModeOptions != null)
        {
            // The option list is filled before subscribing, so filling it cannot reach
            // OnRenderModeOptionChanged.
            BuildRenderModeOptions();
            _renderModeOptions.SelectionChanged += OnRenderModeOptionChanged;
            // A static event fired for any render mode controller; OnRenderTargetChanged ignores
            // every controller but the assigned one, and OnDestroy always unsubscribes.
            ModelRenderModeController.AnyTargetChanged += OnRenderTargetChanged;
            RefreshWireframeOption();
        }

        if (_materialSlotOptions != null)
        {
            RebuildMaterialSlotOptions();
            _materialSlotOptions.SelectionChanged += OnMaterialSlotChanged;
        }

        if (_materialSmoothnessSlider != null)
        {
            _materialSmoothnessSlider.onValueChanged.AddListener(OnMaterialSmoothnessChanged);
        }

        if (_materialMetallicSlider != null)
        {
            _materialMetallicSlider.onValueChanged.AddListener(OnMaterialMetallicChanged);
        }

        if (_materialNormalStrengthSlider != null)
        {
            _materialNormalStrengthSlider.onValueChanged.AddListener(OnMaterialNormalStrengthChanged);
        }

        AddListener(_materialDoubleSidedButton, ToggleMaterialDoubleSided);
        AddListener(_materialAlphaCutoutButton, ToggleMaterialAlphaCutout);

        if (_animationClipOptions != null)
        {
            _animationClipOptions.SelectionChanged += OnAnimationClipChanged;
        }

        if (_animationTimeSlider != null)
        {
            _animationTimeSlider.onValueChanged.AddListener(OnAnimationTimeChanged);
        }

        AddListener(_animationPlayPauseButton, ToggleAnimationPlayPause);
        AddListener(_animationLoopButton, ToggleAnimationLoop);

        // Positions are captured before the first hide, so the panel's authored position becomes
        // the shown position and the hide places it at the offset position.
        InitToolsPanelPositions();
        InitToolsOpenButtonPosition();
        // Info is the default tab; the pause menu and tools panel start hidden without animation
        // until ConfigureForRequest decides otherwise.
        ShowInfoTab();
        HidePauseMenuImmediate();
        HideToolsPanelImmediate();

        // Pulls controller state into the widgets last, after every handler is attached; the sync
        // lock keeps those handlers quiet meanwhile.
        SyncUiFromControllers();
        // Subscribed last; OnDestroy removes it because LocalizationSettings outlives this
        // component.
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    /// <summary>
    /// Runs every frame: the animation UI is refreshed first so the time slider follows playback,
    /// then Escape is handled.
    /// </summary>
    private void Update()
    {
        SyncAnimationUiRuntime();

        if (!_allowEscToggle)
        {
            return;
        }

        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }

        // Escape closes one thing per press: the settings canvas first if open, otherwise the
        // tools panel; it does nothing to the pause menu.
        if (_settingsCanvas != null && _settingsCanvas.IsOpen)
        {
            _settingsCanvas.CloseSettings();
            return;
        }

        if (_isToolsPanelVisible)
        {
            CloseToolsPanel();
            return;
        }
    }

    /// <summary>
    /// Must be called for each opened model after Init. It resolves the menu mode before texts and
    /// buttons, because the title depends on compact mode, then resyncs controls and sets the
    /// initial visibility.
    /// </summary>
    public void ConfigureForRequest(ModelOpenRequest request)
    {
        _currentRequest = request != null ? request.Clone() : null;
        _effectiveMenuMode = ResolveMenuMode(_currentRequest);

        ApplyTexts();
        ApplyButtons();
        RebuildSkyboxDropdown();
        SyncUiFromControllers();

        // Priority order: _keepMenuVisible shows the menu, else _hideMenuOnConfigure hides it,
        // else it is shown; the tools panel always starts hidden without tweening.
        if (_keepMenuVisible)
        {
            ShowPauseMenuImmediate();
            HideToolsPanelImmediate();
            return;
        }

        if (_hideMenuOnConfigure)
        {
            HidePauseMenuImmediate();
            HideToolsPanelImmediate();
            return;
        }

        ShowPauseMenuImmediate();
        HideToolsPanelImmediate();
    }

    /// <summary>
    /// A null label is written as an empty string to both layouts; the layout rebuild makes the
    /// containers resize to the new text length.
    /// </summary>
    public void SetCurrentModelLabel(string label)
    {
        if (_fullCurrentModelText != null)
        {
            _fullCurrentModelText.text = label ?? string.Empty;
        }

        if (_compactCurrentModelText != null)
        {
            _compactCurrentModelText.text = label ?? string.Empty;
        }

        RebuildLayoutsDelayed().Forget();
    }

    /// <summary>
    /// Writes every controller's current state into the widgets without raising change events, then
    /// rebuilds the layouts.
    /// </summary>
    public void SyncUiFromControllers()
    {
        // Locked inside try/finally so an exception from any controller still releases the lock.
        // SyncAnimationUiRuntime clears the lock itself when clips exist, so only
        // UpdateSliderTexts, which raises no events, runs after that unlocked.
        _uiSyncLocked = true;

        try
        {
            SetupSliderRanges();
            RefreshDisplayToggleVisuals();

            if (_environmentController != null)
            {
                if (_lightIntensitySlider != null)
                {
                    _lightIntensitySlider.SetValueWithoutNotify(_environmentController.GetDirectionalLightIntensity());
                }

                if (_lightDirectionPad != null)
                {
                    _lightDirectionPad.SetValueWithoutNotify(
                        _environmentController.GetDirectionalLightYaw(),
                        _environmentController.GetDirectionalLightVertical());
                }

                if (_skyboxExposureSlider != null)
                {
                    _skyboxExposureSlider.SetValueWithoutNotify(_environmentController.CurrentSkyboxExposure);
                }

                if (_lightColorPicker != null)
                {
                    // Picker Init runs while locked, so any ColorChanged it raises is ignored by
                    // OnLightColorChanged.
                    _lightColorPicker.Init(_environmentController.GetDirectionalLightColor());
                }

                if (_skyboxTintPicker != null)
                {
                    // The tint picker is only shown when the current skybox can be tinted, but its
                    // colour is loaded in both cases.
                    bool tintable = _environmentController.CanCurrentSkyboxBeTinted();
                    _skyboxTintPicker.Init(_environmentController.CurrentSkyboxTint);
                    _skyboxTintPicker.gameObject.SetActive(tintable);
                }

                // Options are rebuilt before selecting, so the index refers to the current skybox
                // list.
                RebuildSkyboxDropdown();

                if (_skyboxOptions != null)
                {
                    _skyboxOptions.SetSelectedWithoutNotify(_environmentController.CurrentSkyboxIndex);
                }
            }

            if (_renderModeController != null && _renderModeOptions != null)
            {
                // Direct cast from the enum relies on BuildRenderModeOptions listing modes in enum
                // order.
                _renderModeOptions.SetSelectedWithoutNotify((int)_renderModeController.CurrentMode);
            }

            // Runs after the selection so a blocked wireframe mode can override the selection
            // shown in the list.
            RefreshWireframeOption();

            if (_renderModeController != null)
            {
                // Slot names are rebuilt first; the parameters below belong to whichever slot is
                // current on the controller.
                RebuildMaterialSlotOptions();

                ModelRenderModeController.MaterialParameters parameters = _renderModeController.CurrentMaterialParameters;

                if (_materialSmoothnessSlider != null)
                {
                    _materialSmoothnessSlider.SetValueWithoutNotify(parameters.Smoothness);
                }

                if (_materialMetallicSlider != null)
                {
                    _materialMetallicSlider.SetValueWithoutNotify(parameters.Metallic);
                }

                if (_materialNormalStrengthSlider != null)
                {
                    _materialNormalStrengthSlider.SetValueWithoutNotify(parameters.NormalStrength);
                }

                RefreshMaterialToggleVisuals(parameters.DoubleSided);
                RefreshMaterialAlphaCutoutVisuals(parameters.AlphaCutout);
            }

            // With no clips this also hides the animation roots and resets the time slider to
            // zero.
            RebuildAnimationDropdown();
            SyncAnimationUiRuntime();
            UpdateSliderTexts();
        }
        finally
        {
            _uiSyncLocked = false;
        }

        RebuildLayoutsDelayed().Forget();
    }

    public void ShowPauseMenuImmediate()
    {
        SetPauseMenuVisible(true);
    }

    public void HidePauseMenuImmediate()
    {
        SetPauseMenuVisible(false);
    }

    /// <summary>
    /// Does nothing in Hidden mode; with _keepMenuVisible it can only show the menu, never hide it.
    /// </summary>
    public void TogglePauseMenu()
    {
        if (_effectiveMenuMode == ModelSceneMenuMode.Hidden)
        {
            return;
        }

        if (_keepMenuVisible)
        {
            SetPauseMenuVisible(true);
            return;
        }

        SetPauseMenuVisible(!_isPauseMenuVisible);
    }

    public void HideToolsPanelImmediate()
    {
        SetToolsPanelVisible(false, false);
    }

    /// <summary>
    /// Always animated; the target is the opposite of the last requested state, even if a previous
    /// tween is still running.
    /// </summary>
    public void ToggleToolsPanel()
    {
        SetToolsPanelVisible(!_isToolsPanelVisible, true);
    }

    private void CloseToolsPanel()
    {
        SetToolsPanelVisible(false, true);
    }

    private void ShowInfoTab()
    {
        SetSettingsTab(_infoTabRoot);
    }

    private void ShowViewTab()
    {
        SetSettingsTab(_viewTabRoot);
    }

    private void ShowWorldTab()
    {
        SetSettingsTab(_worldTabRoot);
    }

    private void ShowAnimationTab()
    {
        SetSettingsTab(_animationTabRoot);
    }

    /// <summary>
    /// Shows only the root passed in and marks its tab button as selected; passing null selects the
    /// info tab. When all four roots are unassigned nothing changes, including button visuals.
    /// </summary>
    private void SetSettingsTab(GameObject root)
    {
        if (_infoTabRoot == null && _viewTabRoot == null && _worldTabRoot == null && _animationTabRoot == null)
        {
            return;
        }

        if (_infoTabRoot != null)
        {
            _infoTabRoot.SetActive(root == _infoTabRoot || root == null);
        }

        if (_viewTabRoot != null)
        {
            _viewTabRoot.SetActive(root == _viewTabRoot);
        }

        if (_worldTabRoot != null)
        {
            _worldTabRoot.SetActive(root == _worldTabRoot);
        }

        if (_animationTabRoot != null)
        {
            _animationTabRoot.SetActive(root == _animationTabRoot);
        }

        SetSelectableButtonVisual(_infoTabButton, root == _infoTabRoot || root == null,
            _tabNormalSprite, _tabSelectedSprite,
            _tabNormalBackground, _tabSelectedBackground,
            _tabNormalText, _tabSelectedText,
            _tabNormalOutline, _tabSelectedOutline,
            _tabHideOutlineWhenNormal);
        SetSelectableButtonVisual(_viewTabButton, root == _viewTabRoot,
            _tabNormalSprite, _tabSelectedSprite,
            _tabNormalBackground, _tabSelectedBackground,
            _tabNormalText, _tabSelectedText,
            _tabNormalOutline, _tabSelectedOutline,
            _tabHideOutlineWhenNormal);
        SetSelectableButtonVisual(_worldTabButton, root == _worldTabRoot,
            _tabNormalSprite, _tabSelectedSprite,
            _tabNormalBackground, _tabSelectedBackground,
            _tabNormalText, _tabSelectedText,
            _tabNormalOutline, _tabSelectedOutline,
            _tabHideOutlineWhenNormal);
        SetSelectableButtonVisual(_animationTabButton, root == _animationTabRoot,
            _tabNormalSprite, _tabSelectedSprite,
            _tabNormalBackground, _tabSelectedBackground,
            _tabNormalText, _tabSelectedText,
            _tabNormalOutline, _tabSelectedOutline,
            _tabHideOutlineWhenNormal);
        RebuildLayoutsDelayed().Forget();
    }

    /// <summary>
    /// Switches one button between its normal and selected look: sprite, background colour, the
    /// first TMP label among its children (inactive ones included) and an optional Outline. The
    /// image is the button's target graphic when that is an Image, otherwise an Image on the same
    /// object.
    /// </summary>
    private void SetSelectableButtonVisual(
        Button button,
        bool selected,
        Sprite normalSprite,
        Sprite selectedSprite,
        Color normalBackground,
        Color selectedBackground,
        Color normalText,
        Color selectedText,
        Color normalOutline,
        Color selectedOutline,
        bool hideOutlineWhenNormal)
    {
        if (button == null)
        {
            return;
        }

        Image image = button.targetGraphic as Image;

        if (image == null)
        {
            image = button.GetComponent<Image>();
        }

        if (image != null)
        {
            Sprite targetSprite = selected ? selectedSprite : normalSprite;

            // A null sprite for the current state keeps the existing sprite, so colour-only
            // styling works without sprites.
            if (targetSprite != null)
            {
                image.sprite = targetSprite;
            }

            image.color = selected ? selectedBackground : normalBackground;
        }

        TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);

        if (label != null)
        {
            label.color = selected ? selectedText : normalText;
        }

        Outline outline = button.GetComponent<Outline>();

        if (outline != null)
        {
            outline.effectColor = selected ? selectedOutline : normalOutline;
            // The outline stays visible when selected; when not selected it shows only if
            // hideOutlineWhenNormal is false.
            outline.enabled = selected || !hideOutlineWhenNormal;
        }
    }

    /// <summary>
    /// Hidden mode forces false, and otherwise _keepMenuVisible forces true. Only the root matching
    /// the mode is activated, so Full and Compact are never shown together and Hidden leaves both
    /// off.
    /// </summary>
    private void SetPauseMenuVisible(bool visible)
    {
        if (_effectiveMenuMode == ModelSceneMenuMode.Hidden)
        {
            visible = false;
        }
        else if (_keepMenuVisible)
        {
            visible = true;
        }

        _isPauseMenuVisible = visible;

        if (_fullRoot != null)
        {
            _fullRoot.SetActive(visible && _effectiveMenuMode == ModelSceneMenuMode.Full);
        }

        if (_compactRoot != null)
        {
            _compactRoot.SetActive(visible && _effectiveMenuMode == ModelSceneMenuMode.Compact);
        }

        RebuildLayoutsDelayed().Forget();
    }

    /// <summary>
    /// Moves the panel between its shown and hidden positions and fades its CanvasGroup, either
    /// snapping (tween false) or animating. Returns without changing any state when no panel root
    /// is assigned.
    /// </summary>
    private void SetToolsPanelVisible(bool visible, bool tween)
    {
        if (_toolsPanelRoot == null)
        {
            return;
        }

        // Lazy initialisation covers calls made before Init, for example through a public method.
        InitToolsPanelPositions();
        InitToolsOpenButtonPosition();

        _isToolsPanelVisible = visible;

        _toolsTween?.Kill();
        _toolsTween = null;

        Vector2 targetPos = visible ? _toolsShownPos : _toolsHiddenPos;
        float targetAlpha = visible ? 1f : 0f;

        SetToolsOpenButtonSprite(visible);

        if (_toolsPanelCanvasGroup != null)
        {
            // Interaction is switched at once rather than at tween end, so a panel that is fading
            // out stops taking clicks immediately.
            _toolsPanelCanvasGroup.interactable = visible;
            _toolsPanelCanvasGroup.blocksRaycasts = visible;
        }

        // The tools and settings buttons in the menus are hidden while the panel is open and shown
        // again when it closes.
        SetOpenButtonVisible(!visible);

        if (!tween)
        {
            _toolsPanelRoot.anchoredPosition = targetPos;

            if (_toolsPanelCanvasGroup != null)
            {
                _toolsPanelCanvasGroup.alpha = targetAlpha;
            }

            RebuildLayoutsDelayed().Forget();
            return;
        }

        // SetUpdate(true) makes the sequence run on unscaled time, so the slide still plays while
        // Time.timeScale is zero.
        Sequence sequence = DOTween.Sequence()
            .SetUpdate(true);

        if (visible)
        {
            // On a new sequence Join and Append both start at time zero, and the fade is joined to
            // the move, so in either direction move and fade run together.
            sequence.Join(
                _toolsPanelRoot
                    .DOAnchorPos(targetPos, _toolsPanelTweenDuration, false)
                    .SetEase(_toolsPanelEase));

            if (_toolsPanelCanvasGroup != null)
            {
                sequence.Join(
                    _toolsPanelCanvasGroup
                        .DOFade(targetAlpha, _toolsPanelTweenDuration)
                        .SetEase(_toolsPanelEase));
            }
        }
        else
        {
            sequence.Append(
                _toolsPanelRoot
                    .DOAnchorPos(targetPos, _toolsPanelTweenDuration, false)
                    .SetEase(_toolsPanelEase));

            if (_toolsPanelCanvasGroup != null)
            {
                sequence.Join(
                    _toolsPanelCanvasGroup
                        .DOFade(targetAlpha, _toolsPanelTweenDuration)
                        .SetEase(_toolsPanelEase));
            }
        }

        // The layout rebuild waits until the slide has finished, so the final position is what
        // gets measured.
        sequence.OnComplete(() =>
        {
            RebuildLayoutsDelayed().Forget();
        });

        sequence.Play();
        _toolsTween = sequence;
    }

    /// <summary>
    /// A null request or a MenuMode equal to the enum's zero value counts as unset and yields
    /// _defaultMenuMode; any other value is used as is.
    /// </summary>
    private ModelSceneMenuMode ResolveMenuMode(ModelOpenRequest request)
    {
        if (request == null)
        {
            return _defaultMenuMode;
        }

        if (request.MenuMode == default(ModelSceneMenuMode))
        {
            return _defaultMenuMode;
        }

        return request.MenuMode;
    }

    /// <summary>
    /// Title source: blank on compact WebGL, otherwise for gallery requests the English project
    /// title or the project id when that is blank, otherwise the model id or the model path when
    /// that is blank. Without a request the title is blank.
    /// </summary>
    private void ApplyTexts()
    {
        string titleText = string.Empty;

        if (_currentRequest != null)
        {
            if (IsCompactWebGLRequest())
            {
                titleText = string.Empty;
            }
            else if (_currentRequest.OpenGallery)
            {
                titleText = !string.IsNullOrWhiteSpace(_currentRequest.ProjectTitleEn)
                    ? _currentRequest.ProjectTitleEn
                    : _currentRequest.ProjectId;
            }
            else
            {
                titleText = !string.IsNullOrWhiteSpace(_currentRequest.ModelId)
                    ? _currentRequest.ModelId
                    : _currentRequest.ModelPath;
            }
        }

        if (_fullTitleText != null)
        {
            _fullTitleText.text = titleText ?? string.Empty;
        }

        if (_compactTitleText != null)
        {
            _compactTitleText.text = titleText ?? string.Empty;
        }

        // Clears the current model label so the previous model's name does not stay on screen
        // until a new label is set.
        SetCurrentModelLabel(string.Empty);
    }

    /// <summary>
    /// Deactivates both project page buttons, and hides the return buttons for embedded sessions,
    /// where ReturnFromModelScene would not leave the scene.
    /// </summary>
    private void ApplyButtons()
    {
        if (_fullProjectPageButton != null)
        {
            _fullProjectPageButton.gameObject.SetActive(false);
        }

        if (_compactProjectPageButton != null)
        {
            _compactProjectPageButton.gameObject.SetActive(false);
        }

        bool showReturn = !ShouldSuppressReturnToHub();

        if (_fullReturnButton != null)
        {
            _fullReturnButton.gameObject.SetActive(showReturn);
        }

        if (_compactReturnButton != null)
        {
            _compactReturnButton.gameObject.SetActive(showReturn);
        }
    }

    /// <summary>
    /// Returns without opening anything when there is no request or its ProjectLink is empty or
    /// whitespace.
    /// </summary>
    private void OpenProjectPage()
    {
        if (_currentRequest == null || string.IsNullOrWhiteSpace(_currentRequest.ProjectLink))
        {
            return;
        }

        Application.OpenURL(_currentRequest.ProjectLink);
    }

    private void ReturnFromModelScene()
    {
        // Embedded sessions never leave the scene; the button only closes the menu and the tools
        // panel.
        if (ShouldSuppressReturnToHub())
        {
            HidePauseMenuImmediate();
            CloseToolsPanel();
            return;
        }

        if (_loadingCanvas != null)
        {
            // The loading screen is started before the scene return begins, filled with whatever
            // project titles and id the current request holds, or nulls when there is none.
            _loadingCanvas.StartLoadingScreen(
                false,
                null,
                _currentRequest != null ? _currentRequest.ProjectTitleRu : null,
                _currentRequest != null ? _currentRequest.ProjectTitleEn : null,
                _currentRequest != null ? _currentRequest.ProjectId : null,
                null,
                true);
        }

        ModelSceneReturner.ReturnFromModelScene().Forget();
    }

    /// <summary>
    /// True only when compact mode is in effect or requested and the runtime is the compact WebGL
    /// mode; ApplyTexts uses it to leave the title empty.
    /// </summary>
    private bool IsCompactWebGLRequest()
    {
        return (_effectiveMenuMode == ModelSceneMenuMode.Compact ||
                (_currentRequest != null && _currentRequest.MenuMode == ModelSceneMenuMode.Compact)) &&
               IsCompactWebGLRuntime();
    }

    private bool ShouldSuppressReturnToHub()
    {
        return _currentRequest != null && _currentRequest.SessionKind == SessionKind.Embedded;
    }

    /// <summary>
    /// The request's own RuntimeMode takes priority; otherwise the general config decides, and with
    /// no config the result is false.
    /// </summary>
    private bool IsCompactWebGLRuntime()
    {
        if (_currentRequest != null && _currentRequest.RuntimeMode == ClientRuntimeMode.WebGLCompact)
        {
            return true;
        }

        return _gameGeneralConfig != null &&
               _gameGeneralConfig.ResolveRuntimeMode(null) == ClientRuntimeMode.WebGLCompact;
    }

    private void ResetView()
    {
        _cameraController?.ResetView();
    }

    /// <summary>
    /// Restores every controller to its defaults, then resyncs the whole UI, since these changes
    /// bypass the widget handlers.
    /// </summary>
    private void ResetModelSettings()
    {
        if (_cameraController != null)
        {
            _cameraController.ApplyConfigDefaults();
            _cameraController.ResetView();
        }

        if (_turntableController != null)
        {
            // Auto-rotate is only enabled when a config exists and enables it; without a config
            // the turntable keeps its current speed.
            bool enabled = _gameGeneralConfig != null && _gameGeneralConfig.modelDefaultAutoRotate;
            float speed = _gameGeneralConfig != null
                ? _gameGeneralConfig.modelDefaultAutoRotateSpeed
                : _turntableController.Speed;

            _turntableController.SetEnabled(enabled);
            _turntableController.SetSpeed(speed);
        }

        _environmentController?.ApplyDefaults();

        if (_renderModeController != null)
        {
            _renderModeController.RestoreDefault();
            _renderModeController.ResetMaterialParametersToSource();
        }

        _animationController?.ResetToDefault();

        SyncUiFromControllers();
    }

    private void OnProjPosX() => GoToProjection(ModelProjectionView.PositiveX);
    private void OnProjNegX() => GoToProjection(ModelProjectionView.NegativeX);
    private void OnProjPosY() => GoToProjection(ModelProjectionView.PositiveY);
    private void OnProjNegY() => GoToProjection(ModelProjectionView.NegativeY);
    private void OnProjPosZ() => GoToProjection(ModelProjectionView.PositiveZ);
    private void OnProjNegZ() => GoToProjection(ModelProjectionView.NegativeZ);

    /// <summary>
    /// Toggle visuals are refreshed after the call so the orthographic button reflects the camera's
    /// state once the projection has been requested.
    /// </summary>
    private void GoToProjection(ModelProjectionView view)
    {
        if (_cameraController == null)
        {
            return;
        }

        _cameraController.TweenToProjection(view);
        RefreshDisplayToggleVisuals();
    }

    private void ToggleOrthographicDisplayMode()
    {
        // With no camera controller the computed value is true, the call is skipped, and the
        // refresh shows the button as not selected.
        bool nextValue = _cameraController == null || !_cameraController.IsOrthographic();
        _cameraController?.SetOrthographic(nextValue);
        RefreshDisplayToggleVisuals();
    }

    private void ToggleTurntableDisplayMode()
    {
        bool nextValue = _turntableController == null || !_turntableController.IsEnabled;
        _turntableController?.SetEnabled(nextValue);
        RefreshDisplayToggleVisuals();
    }

    private void RefreshDisplayToggleVisuals()
    {
        SetSelectableButtonVisual(_orthographicButton, _cameraController != null && _cameraController.IsOrthographic(),
            _toggleNormalSprite, _toggleSelectedSprite,
            _toggleNormalBackground, _toggleSelectedBackground,
            _toggleNormalText, _toggleSelectedText,
            _toggleNormalOutline, _toggleSelectedOutline,
            _toggleHideOutlineWhenNormal);
        SetSelectableButtonVisual(_turntableButton, _turntableController != null && _turntableController.IsEnabled,
            _toggleNormalSprite, _toggleSelectedSprite,
            _toggleNormalBackground, _toggleSelectedBackground,
            _toggleNormalText, _toggleSelectedText,
            _toggleNormalOutline, _toggleSelectedOutline,
            _toggleHideOutlineWhenNormal);
    }

    /// <summary>
    /// Each change handler follows one pattern: return while sync is locked, forward the value to
    /// the controller, then refresh the numeric labels where the control has one.
    /// </summary>
    private void OnLightIntensityChanged(float value)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _environmentController?.SetDirectionalLightIntensity(value);
        UpdateSliderTexts();
    }

    private void OnLightDirectionPadChanged(float yaw, float vertical)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        if (_environmentController != null)
        {
            _environmentController.SetDirectionalLightYaw(yaw);
            _environmentController.SetDirectionalLightVertical(vertical);
        }

        UpdateSliderTexts();
    }

    private void OnLightColorChanged(Color color)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _environmentController?.SetDirectionalLightColor(color);
    }

    /// <summary>
    /// After switching, the tint picker is shown or hidden for the new skybox, and the list is
    /// reselected without notifying so no second event fires.
    /// </summary>
    private void OnSkyboxChanged(int index)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _environmentController?.SetSkyboxIndex(index);

        if (_skyboxTintPicker != null && _environmentController != null)
        {
            _skyboxTintPicker.gameObject.SetActive(_environmentController.CanCurrentSkyboxBeTinted());
        }

        if (_skyboxOptions != null)
        {
            _skyboxOptions.SetSelectedWithoutNotify(index);
        }
    }

    private void OnSkyboxExposureChanged(float value)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _environmentController?.SetSkyboxExposure(value);
        UpdateSliderTexts();
    }

    private void OnSkyboxTintChanged(Color color)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _environmentController?.SetSkyboxTint(color);
    }

    private void OnRenderModeOptionChanged(int index)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        ApplyRenderModeIndex(index);
    }

    /// <summary>
    /// Switching slots resyncs everything, so the sliders and toggles show the newly selected
    /// slot's parameters.
    /// </summary>
    private void OnMaterialSlotChanged(int index)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _renderModeController?.SetCurrentSlot(index);
        SyncUiFromControllers();
    }

    /// <summary>
    /// Without a render mode controller the list gets null names and selection 0; SetOptions
    /// decides how it displays that.
    /// </summary>
    private void RebuildMaterialSlotOptions()
    {
        if (_materialSlotOptions == null)
        {
            return;
        }

        List<string> names = _renderModeController != null
            ? _renderModeController.GetSlotNames()
            : null;

        int selected = _renderModeController != null
            ? _renderModeController.CurrentSlot
            : 0;

        _materialSlotOptions.SetOptions(names, selected);
    }

    /// <summary>
    /// Integers that are not ModelViewerRenderMode values are ignored. After SetMode, the list is
    /// set to the mode the controller actually reports, so a mode the controller keeps from
    /// switching snaps the list back.
    /// </summary>
    private void ApplyRenderModeIndex(int index)
    {
        if (!Enum.IsDefined(typeof(ModelViewerRenderMode), index))
        {
            return;
        }

        _renderModeController?.SetMode((ModelViewerRenderMode)index);

        if (_renderModeOptions != null)
        {
            _renderModeOptions.SetSelectedWithoutNotify(_renderModeController != null
                ? (int)_renderModeController.CurrentMode
                : index);
        }
    }

    private void OnRenderTargetChanged(ModelRenderModeController controller)
    {
        if (controller == _renderModeController)
        {
            RefreshWireframeOption();
        }
    }

    /// <summary>
    /// Index 4 is the fifth entry, WIREFRAME, in BuildRenderModeOptions. When blocked, the option
    /// carries a message built from the triangle count, and if wireframe is the current mode the
    /// list displays Default; the controller's mode itself is not changed here.
    /// </summary>
    private void RefreshWireframeOption()
    {
        if (_renderModeOptions == null || _renderModeController == null)
        {
            return;
        }

        bool blocked = _renderModeController.WireframeBlocked;

        _renderModeOptions.SetOptionBlocked(
            4,
            blocked,
            blocked ? WireframeLimits.TooManyTrianglesText(_renderModeController.TriangleCount) : null);

        if (blocked && _renderModeController.CurrentMode == ModelViewerRenderMode.Wireframe)
        {
            _renderModeOptions.SetSelectedWithoutNotify((int)ModelViewerRenderMode.Default);
        }
    }

    private void OnMaterialSmoothnessChanged(float value)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _renderModeController?.SetMaterialSmoothness(value);
        UpdateSliderTexts();
    }

    private void OnMaterialMetallicChanged(float value)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _renderModeController?.SetMaterialMetallic(value);
        UpdateSliderTexts();
    }

    private void OnMaterialNormalStrengthChanged(float value)
    {
        if (_uiSyncLocked)
        {
            return;
        }

        _renderModeController?.SetMaterialNormalStrength(value);
        UpdateSliderTexts();
    }

    private void ToggleMaterialDoubleSided()
    {
        if (_uiSyncLocked)
        {
            return;
        }

        // The target is the inverse of the current slot's value; the visuals take the computed
        // value without reading it back from the controller.
        bool next = _renderModeController == null || !_renderModeController.CurrentMaterialParameters.DoubleSided;
        _renderModeController?.SetMaterialDoubleSided(next);
        RefreshMaterialToggleVisuals(next);
    }

    private void ToggleMaterialAlphaCutout()
    {
        if (_uiSyncLocked)
        {
            return;
        }

        bool next = _renderModeController == null || !_renderModeController.CurrentMaterialParameters.AlphaCutout;
        _renderModeController?.SetMaterialAlphaCutout(next);
        RefreshMaterialAlphaCutoutVisuals(next);
    }

    /// <summary>
    /// Updates the double-sided button's look and its localized ON or OFF caption; the second
    /// argument to Get is the text used when the key is missing.
    /// </summary>
    private void RefreshMaterialToggleVisuals(bool doubleSided)
    {
        SetSelectableButtonVisual(_materialDoubleSidedButton, doubleSided,
            _toggleNormalSprite, _toggleSelectedSprite,
            _toggleNormalBackground, _toggleSelectedBackground,
            _toggleNormalText, _toggleSelectedText,
            _toggleNormalOutline, _toggleSelectedOutline,
            _toggleHideOutlineWhenNormal);

        if (_materialDoubleSidedButtonText != null)
        {
            _materialDoubleSidedButtonText.text = doubleSided
                ? ModelViewLocalization.Get("model_view.material.double_sided_on", "DOUBLE SIDED: ON")
                : ModelViewLocalization.Get("model_view.material.double_sided_off", "DOUBLE SIDED: OFF");
        }
    }

    private void RefreshMaterialAlphaCutoutVisuals(bool alphaCutout)
    {
        SetSelectableButtonVisual(_materialAlphaCutoutButton, alphaCutout,
            _toggleNormalSprite, _toggleSelectedSprite,
            _toggleNormalBackground, _toggleSelectedBackground,
            _toggleNormalText, _toggleSelectedText,
            _toggleNormalOutline, _toggleSelectedOutline,
            _toggleHideOutlineWhenNormal);

        if (_materialAlphaCutoutButtonText != null)
        {
            _materialAlphaCutoutButtonText.text = alphaCutout
                ? ModelViewLocalization.Get("model_view.material.alpha_cutout_on", "ALPHA CUTOUT: ON")
                : ModelViewLocalization.Get("model_view.material.alpha_cutout_off", "ALPHA CUTOUT: OFF");
        }
    }

    /// <summary>
    /// The list order must match the ModelViewerRenderMode enum values, because selections are cast
    /// between the two; called again on locale change to retranslate.
    /// </summary>
    private void BuildRenderModeOptions()
    {
        if (_renderModeOptions == null)
        {
            return;
        }

        _renderModeOptions.SetOptions(
            new List<string>
            {
                ModelViewLocalization.Get("model_view.render_mode.default", "DEFAULT"),
                ModelViewLocalization.Get("model_view.render_mode.albedo", "ALBEDO"),
                ModelViewLocalization.Get("model_view.render_mode.normals", "NORMALS"),
                ModelViewLocalization.Get("model_view.render_mode.greyscale", "GREYSCALE"),
                ModelViewLocalization.Get("model_view.render_mode.wireframe", "WIREFRAME")
            },
            _renderModeController != null ? (int)_renderModeController.CurrentMode : (int)ModelViewerRenderMode.Default);
    }

    /// <summary>
    /// Fills the skybox list from the environment controller; with zero or fewer skyboxes the list
    /// is cleared with selection -1.
    /// </summary>
    private void RebuildSkyboxDropdown()
    {
        if (_environmentController == null)
        {
            return;
        }

        int skyboxCount = _environmentController.GetSkyboxCount();

        if (skyboxCount <= 0)
        {
            if (_skyboxOptions != null)
            {
                _skyboxOptions.SetOptions(null, -1);
            }

            return;
        }

        List<string> skyboxNames = new List<string>(skyboxCount);

        for (int i = 0; i < skyboxCount; i++)
        {
            string value = _environmentController.GetSkyboxName(i);

            // Blank names get a localized numbered fallback, e.g. index 2 becomes "Skybox 2" with
            // the default format.
            skyboxNames.Add(
                string.IsNullOrWhiteSpace(value)
                    ? ModelViewLocalization.Format("model_view.skybox_fallback_format", "Skybox {0}", i)
                    : value);
        }

        // The selection is clamped into range: with 3 skyboxes an index of 5 selects 2 and an
        // index of -1 selects 0.
        int selected = Mathf.Clamp(_environmentController.CurrentSkyboxIndex, 0, Mathf.Max(0, skyboxCount - 1));

        if (_skyboxOptions != null)
        {
            List<string> uppercaseNames = new List<string>(skyboxNames.Count);

            for (int i = 0; i < skyboxNames.Count; i++)
            {
                // Names are shown upper-case using invariant culture rules, so the result does not
                // depend on the user's locale.
                uppercaseNames.Add((skyboxNames[i] ?? ModelViewLocalization.Format("model_view.skybox_fallback_format", "Skybox {0}", i)).ToUpperInvariant());
            }

            _skyboxOptions.SetOptions(uppercaseNames, selected);
        }
    }

    /// <summary>
    /// Fills the clip list and shows or hides the animation roots. With no clips it clears the
    /// list, resets the time slider to 0 and shows the Play label.
    /// </summary>
    private void RebuildAnimationDropdown()
    {
        bool hasClips = _animationController != null && _animationController.HasClips;

        if (_animationRoots != null)
        {
            for (int i = 0; i < _animationRoots.Length; i++)
            {
                if (_animationRoots[i] != null)
                {
                    _animationRoots[i].SetActive(hasClips);
                }
            }
        }

        if (!hasClips)
        {
            if (_animationClipOptions != null)
            {
                _animationClipOptions.SetOptions(null, -1);
            }

            if (_animationPlayPauseText != null)
            {
                _animationPlayPauseText.text = ModelViewLocalization.Get("model_view.animation.play", _animationPlayLabel);
            }

            if (_animationTimeSlider != null)
            {
                _animationTimeSlider.SetValueWithoutNotify(0f);
            }

            UpdateSliderTexts();
            return;
        }

        if (_animationController == null)
        {
            return;
        }

        int clipCount = _animationController.ClipCount;
        List<string> clipNames = new List<string>(clipCount);

        for (int i = 0; i < clipCount; i++)
        {
            string value = _animationController.GetClipName(i);

            clipNames.Add(
                string.IsNullOrWhiteSpace(value)
                    ? ModelViewLocalization.Format("model_view.clip_fallback_format", "Clip {0}", i)
                    : value);
        }

        // Clamped the same way as skyboxes: with 4 clips, an index of -1 selects 0.
        int selected = Mathf.Clamp(_animationController.CurrentClipIndex, 0, Mathf.Max(0, clipCount - 1));

        if (_animationClipOptions != null)
        {
            _animationClipOptions.SetOptions(clipNames, selected);
        }
    }

    /// <summary>
    /// The selection is echoed back without notifying, then the runtime sync updates the slider,
    /// the labels and the icons for the new clip.
    /// </summary>
    private void OnAnimationClipChanged(int index)
    {
        if (_uiSyncLocked || _animationController == null)
        {
            return;
        }

        _animationController.SetClipIndex(index);

        if (_animationClipOptions != null)
        {
            _animationClipOptions.SetSelectedWithoutNotify(index);
        }

        SyncAnimationUiRuntime();
    }

    private void OnAnimationTimeChanged(float value)
    {
        if (_uiSyncLocked || _animationController == null)
        {
            return;
        }

        // The slider range is 0 to 1, so the value is passed as a normalized position in the clip.
        _animationController.SetNormalizedTime(value);
        UpdateSliderTexts();
    }

    private void ToggleAnimationPlayPause()
    {
        // With no controller or no clips the press is ignored; the buttons are also made
        // non-interactable in that state.
        if (_animationController == null || !_animationController.HasClips)
        {
            return;
        }

        if (_animationController.IsPlaying)
        {
            _animationController.Pause();
        }
        else
        {
            _animationController.Play();
        }

        SyncAnimationUiRuntime();
    }

    private void ToggleAnimationLoop()
    {
        if (_animationController == null)
        {
            return;
        }

        _animationController.SetLoopPlayback(!_animationController.LoopPlayback);
        SyncAnimationUiRuntime();
    }

    /// <summary>
    /// Called every frame from Update and after animation actions. With no clips it disables the
    /// play and loop buttons and shows the play icon with loop off; otherwise it locks sync while
    /// writing time, labels, icons and the selected clip.
    /// </summary>
    private void SyncAnimationUiRuntime()
    {
        bool hasClips = _animationController != null && _animationController.HasClips;

        if (_animationRoots != null)
        {
            for (int i = 0; i < _animationRoots.Length; i++)
            {
                if (_animationRoots[i] != null)
                {
                    _animationRoots[i].SetActive(hasClips);
                }
            }
        }

        if (!hasClips)
        {
            SetButtonInteractable(_animationPlayPauseButton, false);
            SetButtonInteractable(_animationLoopButton, false);

            RefreshAnimationPlayPauseIcon(false);
            RefreshAnimationLoopVisual(false);
            UpdateSliderTexts();
            return;
        }

        _uiSyncLocked = true;

        SetButtonInteractable(_animationPlayPauseButton, true);
        SetButtonInteractable(_animationLoopButton, true);

        if (_animationTimeSlider != null)
        {
            _animationTimeSlider.SetValueWithoutNotify(_animationController.CurrentNormalizedTime);
        }

        if (_animationPlayPauseText != null)
        {
            _animationPlayPauseText.text = _animationController.IsPlaying
                ? ModelViewLocalization.Get("model_view.animation.pause", _animationPauseLabel)
                : ModelViewLocalization.Get("model_view.animation.play", _animationPlayLabel);
        }

        RefreshAnimationPlayPauseIcon(_animationController.IsPlaying);
        RefreshAnimationLoopVisual(_animationController.LoopPlayback);

        // A negative current clip index leaves the list selection untouched.
        if (_animationClipOptions != null && _animationController.CurrentClipIndex >= 0)
        {
            _animationClipOptions.SetSelectedWithoutNotify(_animationController.CurrentClipIndex);
        }

        _uiSyncLocked = false;
        UpdateSliderTexts();
    }

    /// <summary>
    /// Falls back to the Image on the play/pause and loop buttons when icon fields are empty, and
    /// takes the icon's original sprite as the pause sprite. Only null fields are filled, so
    /// repeated calls are cheap.
    /// </summary>
    private void EnsureAnimationIconReferences()
    {
        if (_animationPlayPauseIcon == null && _animationPlayPauseButton != null)
        {
            _animationPlayPauseIcon = _animationPlayPauseButton.GetComponent<Image>();
        }

        if (_animationLoopIcon == null && _animationLoopButton != null)
        {
            _animationLoopIcon = _animationLoopButton.GetComponent<Image>();
        }

        if (_animationPauseSprite == null && _animationPlayPauseIcon != null)
        {
            _animationPauseSprite = _animationPlayPauseIcon.sprite;
        }
    }

    /// <summary>
    /// Playing shows the pause sprite; stopped shows the assigned play sprite, or else the
    /// generated one. A null result leaves the current sprite.
    /// </summary>
    private void RefreshAnimationPlayPauseIcon(bool playing)
    {
        EnsureAnimationIconReferences();

        if (_animationPlayPauseIcon == null)
        {
            return;
        }

        Sprite targetSprite = playing
            ? _animationPauseSprite
            : _animationPlaySprite != null
                ? _animationPlaySprite
                : GetGeneratedAnimationPlaySprite();

        if (targetSprite != null)
        {
            _animationPlayPauseIcon.sprite = targetSprite;
        }
    }

    private void RefreshAnimationLoopVisual(bool loopPlayback)
    {
        EnsureAnimationIconReferences();

        if (_animationLoopIcon != null)
        {
            _animationLoopIcon.color = loopPlayback
                ? _animationLoopActiveColor
                : _animationLoopNormalColor;
        }

        if (_animationLoopButtonText != null)
        {
            _animationLoopButtonText.text = loopPlayback
                ? ModelViewLocalization.Get("model_view.animation.replay_on", _animationLoopOnLabel)
                : ModelViewLocalization.Get("model_view.animation.replay_off", _animationLoopOffLabel);
        }
    }

    /// <summary>
    /// Builds once and caches a 128x128 icon: a white rounded square with a black right-pointing
    /// triangle and transparent corners. Each pixel is tested at its centre (x + 0.5, y + 0.5).
    /// </summary>
    private Sprite GetGeneratedAnimationPlaySprite()
    {
        if (_generatedAnimationPlaySprite != null)
        {
            return _generatedAnimationPlaySprite;
        }

        const int size = 128;
        _generatedAnimationPlayTexture = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            name = "GeneratedAnimationPlayIcon"
        };

        Color transparent = new Color(1f, 1f, 1f, 0f);
        Color white = Color.white;
        Color black = Color.black;

        // The corner radius is 8% of the size: 0.08 * 128 = 10.24 pixels.
        float radius = size * 0.08f;

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                bool insideRoundedRect = IsInsideRoundedRect(x + 0.5f, y + 0.5f, size, radius);

                if (!insideRoundedRect)
                {
                    _generatedAnimationPlayTexture.SetPixel(x, y, transparent);
                    continue;
                }

                // Triangle corners are (48.64, 35.84), (48.64, 92.16) and (92.16, 64), with the
                // tip pointing to the right.
                bool insideArrow = IsInsideTriangle(
                    x + 0.5f,
                    y + 0.5f,
                    size * 0.38f, size * 0.28f,
                    size * 0.38f, size * 0.72f,
                    size * 0.72f, size * 0.50f);

                _generatedAnimationPlayTexture.SetPixel(x, y, insideArrow ? black : white);
            }
        }

        // No mipmaps are rebuilt, and makeNoLongerReadable is true, which drops the CPU copy of
        // the pixels after upload.
        _generatedAnimationPlayTexture.Apply(false, true);

        // Pixels per unit equals the size, so the sprite is one unit wide, with its pivot at the
        // centre.
        _generatedAnimationPlaySprite = Sprite.Create(
            _generatedAnimationPlayTexture,
            new Rect(0f, 0f, size, size),
            new Vector2(0.5f, 0.5f),
            size);

        _generatedAnimationPlaySprite.name = "GeneratedAnimationPlayIcon";

        return _generatedAnimationPlaySprite;
    }

    /// <summary>
    /// Clamps the point into the inner rectangle shrunk by the radius, then tests its distance to
    /// that nearest point. Example with radius 10.24 and size 128: the corner pixel (0.5, 0.5) is
    /// 9.74 away on each axis, squared distance 189.7 against 104.9, so it is outside.
    /// </summary>
    private static bool IsInsideRoundedRect(float x, float y, int size, float radius)
    {
        float left = radius;
        float right = size - radius;
        float bottom = radius;
        float top = size - radius;

        float nearestX = Mathf.Clamp(x, left, right);
        float nearestY = Mathf.Clamp(y, bottom, top);

        float dx = x - nearestX;
        float dy = y - nearestY;

        return dx * dx + dy * dy <= radius * radius;
    }

    /// <summary>
    /// The point is inside, or on an edge, when the three side tests never disagree in sign; zeros
    /// are allowed, so the test works with either vertex winding.
    /// </summary>
    private static bool IsInsideTriangle(
        float px, float py,
        float ax, float ay,
        float bx, float by,
        float cx, float cy)
    {
        float d1 = TriangleSign(px, py, ax, ay, bx, by);
        float d2 = TriangleSign(px, py, bx, by, cx, cy);
        float d3 = TriangleSign(px, py, cx, cy, ax, ay);

        bool hasNegative = d1 < 0f || d2 < 0f || d3 < 0f;
        bool hasPositive = d1 > 0f || d2 > 0f || d3 > 0f;

        return !(hasNegative && hasPositive);
    }

    /// <summary>
    /// The sign of the 2D cross product tells which side of the line through a and b the point lies
    /// on.
    /// </summary>
    private static float TriangleSign(float px, float py, float ax, float ay, float bx, float by)
    {
        return (px - bx) * (ay - by) - (ax - bx) * (py - by);
    }

    /// <summary>
    /// Fixed ranges: light intensity 0 to 10, skybox exposure 0 to 8, animation time and material
    /// smoothness and metallic 0 to 1, and normal strength 0 to 2.
    /// </summary>
    private void SetupSliderRanges()
    {
        if (_lightIntensitySlider != null)
        {
            _lightIntensitySlider.minValue = 0f;
            _lightIntensitySlider.maxValue = 10f;
            _lightIntensitySlider.wholeNumbers = false;
        }

        if (_skyboxExposureSlider != null)
        {
            _skyboxExposureSlider.minValue = 0f;
            _skyboxExposureSlider.maxValue = 8f;
            _skyboxExposureSlider.wholeNumbers = false;
        }

        if (_animationTimeSlider != null)
        {
            _animationTimeSlider.minValue = 0f;
            _animationTimeSlider.maxValue = 1f;
            _animationTimeSlider.wholeNumbers = false;
        }

        if (_materialSmoothnessSlider != null)
        {
            _materialSmoothnessSlider.minValue = 0f;
            _materialSmoothnessSlider.maxValue = 1f;
            _materialSmoothnessSlider.wholeNumbers = false;
        }

        if (_materialMetallicSlider != null)
        {
            _materialMetallicSlider.minValue = 0f;
            _materialMetallicSlider.maxValue = 1f;
            _materialMetallicSlider.wholeNumbers = false;
        }

        if (_materialNormalStrengthSlider != null)
        {
            _materialNormalStrengthSlider.minValue = 0f;
            _materialNormalStrengthSlider.maxValue = 2f;
            _materialNormalStrengthSlider.wholeNumbers = false;
        }
    }

    /// <summary>
    /// Writes each slider's value with two decimals, e.g. 1.5 becomes "1.50"; a missing slider
    /// writes "0.00". ToString(format) uses the current culture, so the decimal separator can be a
    /// comma.
    /// </summary>
    private void UpdateSliderTexts()
    {
        SetValueText(_lightIntensityValueText, _lightIntensitySlider != null ? _lightIntensitySlider.value : 0f, "0.00");
        SetValueText(_skyboxExposureValueText, _skyboxExposureSlider != null ? _skyboxExposureSlider.value : 0f, "0.00");
        SetValueText(_animationTimeValueText, _animationTimeSlider != null ? _animationTimeSlider.value : 0f, "0.00");
        SetValueText(_materialSmoothnessValueText, _materialSmoothnessSlider != null ? _materialSmoothnessSlider.value : 0f, "0.00");
        SetValueText(_materialMetallicValueText, _materialMetallicSlider != null ? _materialMetallicSlider.value : 0f, "0.00");
        SetValueText(_materialNormalStrengthValueText, _materialNormalStrengthSlider != null ? _materialNormalStrengthSlider.value : 0f, "0.00");
    }

    private void SetValueText(TextMeshProUGUI target, float value, string format)
    {
        if (target != null)
        {
            target.text = value.ToString(format);
        }
    }

    /// <summary>
    /// Rebuilds every localized label: render mode names, skybox and clip fallbacks, animation
    /// captions and material toggle captions.
    /// </summary>
    private void OnSelectedLocaleChanged(UnityEngine.Localization.Locale locale)
    {
        BuildRenderModeOptions();
        RebuildSkyboxDropdown();
        RebuildAnimationDropdown();
        SyncAnimationUiRuntime();

        if (_renderModeController != null)
        {
            RefreshMaterialToggleVisuals(_renderModeController.CurrentMaterialParameters.DoubleSided);
            RefreshMaterialAlphaCutoutVisuals(_renderModeController.CurrentMaterialParameters.AlphaCutout);
        }
    }

    /// <summary>
    /// Runs once: takes the panel's current anchored position as shown and moves the hidden
    /// position up by the absolute offset. Example: shown (-20, -40) with offset 650 gives hidden
    /// (-20, 610). It also snaps the panel hidden and makes it transparent and non-interactive.
    /// </summary>
    private void InitToolsPanelPositions()
    {
        if (_toolsPosInitialized || _toolsPanelRoot == null)
        {
            return;
        }

        _toolsShownPos = _toolsPanelRoot.anchoredPosition;
        _toolsHiddenPos = _toolsShownPos + new Vector2(0f, Mathf.Abs(_toolsPanelHiddenOffsetY));
        _toolsPosInitialized = true;

        if (_toolsPanelCanvasGroup != null)
        {
            _toolsPanelCanvasGroup.alpha = 0f;
            _toolsPanelCanvasGroup.interactable = false;
            _toolsPanelCanvasGroup.blocksRaycasts = false;
        }

        _toolsPanelRoot.anchoredPosition = _toolsHiddenPos;
    }

    /// <summary>
    /// Resolves the button that opens the tools panel: the first assigned full tools, compact
    /// tools, full settings or compact settings button, when no root is set. Its Image and current
    /// sprite become the open button image and closed sprite when those fields are empty.
    /// </summary>
    private void InitToolsOpenButtonPosition()
    {
        if (_toolsOpenButtonRoot == null)
        {
            Button sourceButton = null;

            if (_fullToolsButton != null)
            {
                sourceButton = _fullToolsButton;
            }
            else if (_compactToolsButton != null)
            {
                sourceButton = _compactToolsButton;
            }
            else if (_fullSettingsButton != null)
            {
                sourceButton = _fullSettingsButton;
            }
            else if (_compactSettingsButton != null)
            {
                sourceButton = _compactSettingsButton;
            }

            if (sourceButton != null)
            {
                _toolsOpenButtonRoot = sourceButton.transform as RectTransform;
            }
        }

        if (_toolsOpenButtonImage == null && _toolsOpenButtonRoot != null)
        {
            _toolsOpenButtonImage = _toolsOpenButtonRoot.GetComponent<Image>();
        }

        if (_toolsOpenButtonRoot == null)
        {
            return;
        }

        if (_toolsOpenButtonClosedSprite == null && _toolsOpenButtonImage != null)
        {
            _toolsOpenButtonClosedSprite = _toolsOpenButtonImage.sprite;
        }
    }

    /// <summary>
    /// Scans all child buttons, including inactive ones, and fills only the empty close and reset
    /// fields by exact object name; if several share a name, the first in hierarchy order wins.
    /// </summary>
    private void EnsureToolsPanelButtonFallbacks()
    {
        if (_toolsPanelRoot == null)
        {
            return;
        }

        Button[] buttons = _toolsPanelRoot.GetComponentsInChildren<Button>(true);

        foreach (Button button in buttons)
        {
            if (button == null)
            {
                continue;
            }

            if (_toolsPanelCloseButton == null && button.name == "ModelSettingsCloseButton")
            {
                _toolsPanelCloseButton = button;
            }

            if (_resetSettingsButton == null && button.name == "ModelSettingsResetButton")
            {
                _resetSettingsButton = button;
            }
        }
    }

    private void EnsureRuntimeMaterialControls()
    {
        if (!_createMaterialControlsAtRuntime)
        {
            return;
        }

        EnsureMaterialControlsInHierarchy();
    }

    private bool EnsureMaterialControlsInHierarchy()
    {
        return false;
    }

    private TextMeshProUGUI CreateRuntimeLabel(RectTransform parent, string name, string text, float fontSize, float height)
    {
        GameObject labelObject = new GameObject(
            name,
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(TextMeshProUGUI),
            typeof(LayoutElement))
        {
            layer = parent.gameObject.layer
        };

        labelObject.transform.SetParent(parent, false);
        labelObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, height);

        LayoutElement layoutElement = labelObject.GetComponent<LayoutElement>();
        layoutElement.minHeight = height;
        layoutElement.preferredHeight = height;
        layoutElement.layoutPriority = 1;

        TextMeshProUGUI label = labelObject.GetComponent<TextMeshProUGUI>();
        CopyTextStyle(label, _lightIntensityValueText != null ? _lightIntensityValueText : _skyboxExposureValueText);
        label.text = text;
        label.fontSize = fontSize;
        label.alignment = TextAlignmentOptions.MidlineLeft;
        label.raycastTarget = false;

        return label;
    }

    private Slider CreateRuntimeSliderRow(
        RectTransform parent,
        Slider sliderTemplate,
        string rowName,
        string sliderName,
        string labelText,
        out TextMeshProUGUI valueText)
    {
        GameObject row = new GameObject(rowName, typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
        row.layer = parent.gameObject.layer;
        row.transform.SetParent(parent, false);

        LayoutElement rowLayout = row.GetComponent<LayoutElement>();
        rowLayout.minHeight = 44f;
        rowLayout.preferredHeight = 44f;
        rowLayout.layoutPriority = 1;

        HorizontalLayoutGroup rowGroup = row.GetComponent<HorizontalLayoutGroup>();
        rowGroup.spacing = 10f;
        rowGroup.childAlignment = TextAnchor.MiddleLeft;
        rowGroup.childControlWidth = true;
        rowGroup.childControlHeight = true;
        rowGroup.childForceExpandWidth = false;
        rowGroup.childForceExpandHeight = false;

        LayoutElement labelLayout = CreateRuntimeLabel(row.transform as RectTransform, rowName + "Label", labelText, 18f, 38f)
            .GetComponent<LayoutElement>();
        labelLayout.minWidth = 160f;
        labelLayout.preferredWidth = 160f;

        GameObject sliderObject = Instantiate(sliderTemplate.gameObject, row.transform);
        sliderObject.name = sliderName;
        SetLayerRecursively(sliderObject, parent.gameObject.layer);
        sliderObject.SetActive(true);

        Slider slider = sliderObject.GetComponent<Slider>();

        if (slider != null)
        {
            slider.onValueChanged.RemoveAllListeners();
        }

        LayoutElement sliderLayout = sliderObject.GetComponent<LayoutElement>();

        if (sliderLayout == null)
        {
            sliderLayout = sliderObject.AddComponent<LayoutElement>();
        }

        sliderLayout.minWidth = 120f;
        sliderLayout.flexibleWidth = 1f;
        sliderLayout.preferredHeight = 38f;

        valueText = CreateRuntimeLabel(row.transform as RectTransform, rowName + "Value", "0.00", 18f, 38f);

        LayoutElement valueLayout = valueText.GetComponent<LayoutElement>();
        valueLayout.minWidth = 58f;
        valueLayout.preferredWidth = 58f;

        return slider;
    }

    private Button CreateRuntimeDoubleSidedButton(RectTransform parent)
    {
        GameObject row = new GameObject("MaterialDoubleSidedRow", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
        row.layer = parent.gameObject.layer;
        row.transform.SetParent(parent, false);

        LayoutElement rowLayout = row.GetComponent<LayoutElement>();
        rowLayout.minHeight = 44f;
        rowLayout.preferredHeight = 44f;
        rowLayout.layoutPriority = 1;

        HorizontalLayoutGroup rowGroup = row.GetComponent<HorizontalLayoutGroup>();
        rowGroup.childAlignment = TextAnchor.MiddleLeft;
        rowGroup.childControlWidth = true;
        rowGroup.childControlHeight = true;
        rowGroup.childForceExpandWidth = false;
        rowGroup.childForceExpandHeight = false;

        GameObject buttonObject = new GameObject(
            "MaterialDoubleSidedButton",
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image),
            typeof(Button),
            typeof(LayoutElement),
            typeof(Outline));
        buttonObject.layer = parent.gameObject.layer;
        buttonObject.transform.SetParent(row.transform, false);

        LayoutElement buttonLayout = buttonObject.GetComponent<LayoutElement>();
        buttonLayout.minHeight = 40f;
        buttonLayout.preferredHeight = 40f;
        buttonLayout.flexibleWidth = 1f;

        Image image = buttonObject.GetComponent<Image>();
        image.sprite = _toggleNormalSprite;
        image.color = _toggleNormalBackground;
        image.type = _toggleNormalSprite != null ? Image.Type.Sliced : Image.Type.Simple;

        Button button = buttonObject.GetComponent<Button>();
        button.targetGraphic = image;

        Outline outline = buttonObject.GetComponent<Outline>();
        outline.effectColor = _toggleNormalOutline;
        outline.enabled = !_toggleHideOutlineWhenNormal;

        _materialDoubleSidedButtonText = CreateRuntimeLabel(buttonObject.transform as RectTransform, "Label", "DOUBLE SIDED: OFF", 18f, 38f);
        _materialDoubleSidedButtonText.alignment = TextAlignmentOptions.Midline;

        RectTransform labelRect = _materialDoubleSidedButtonText.rectTransform;
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = Vector2.zero;
        labelRect.offsetMax = Vector2.zero;

        _materialDoubleSidedButtonText.GetComponent<LayoutElement>().ignoreLayout = true;

        return button;
    }

    private void CopyTextStyle(TextMeshProUGUI target, TextMeshProUGUI template)
    {
        if (target == null || template == null)
        {
            return;
        }

        target.font = template.font;
        target.fontSharedMaterial = template.fontSharedMaterial;
        target.color = template.color;
        target.fontStyle = template.fontStyle;
        target.enableAutoSizing = template.enableAutoSizing;
        target.fontSizeMin = template.fontSizeMin;
        target.fontSizeMax = template.fontSizeMax;
    }

    private void SetLayerRecursively(GameObject root, int layer)
    {
        if (root == null)
        {
            return;
        }

        root.layer = layer;

        for (int i = 0; i < root.transform.childCount; i++)
        {
            SetLayerRecursively(root.transform.GetChild(i).gameObject, layer);
        }
    }

    /// <summary>
    /// Swaps the open button's sprite between its open and closed states; a null sprite for the
    /// state leaves the current one.
    /// </summary>
    private void SetToolsOpenButtonSprite(bool toolsVisible)
    {
        if (_toolsOpenButtonImage == null)
        {
            return;
        }

        Sprite sprite = toolsVisible ? _toolsOpenButtonOpenedSprite : _toolsOpenButtonClosedSprite;

        if (sprite != null)
        {
            _toolsOpenButtonImage.sprite = sprite;
        }
    }

    /// <summary>
    /// Hides or shows all four tools and settings buttons in both layouts together, whichever
    /// layout is active.
    /// </summary>
    private void SetOpenButtonVisible(bool visible)
    {
        SetButtonVisible(_fullToolsButton, visible);
        SetButtonVisible(_compactToolsButton, visible);
        SetButtonVisible(_fullSettingsButton, visible);
        SetButtonVisible(_compactSettingsButton, visible);
    }

    /// <summary>
    /// Fire-and-forget rebuild that waits until the LastUpdate phase of the player loop, so
    /// SetActive and text changes made this frame are in place before layouts are measured. Each
    /// call schedules its own rebuild.
    /// </summary>
    private async UniTaskVoid RebuildLayoutsDelayed()
    {
        await UniTask.Yield(PlayerLoopTiming.LastUpdate);

        // Unity's overloaded null check catches the component being destroyed while the rebuild
        // was waiting.
        if (this == null)
        {
            return;
        }

        Canvas.ForceUpdateCanvases();

        if (_layoutRoots == null)
        {
            return;
        }

        for (int i = 0; i < _layoutRoots.Length; i++)
        {
            RectTransform layoutRoot = _layoutRoots[i];

            if (layoutRoot == null)
            {
                continue;
            }

            // A failure in one root is logged and the loop moves on to the remaining roots.
            try
            {
                LayoutRebuilder.MarkLayoutForRebuild(layoutRoot);
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRoot);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ModelSceneMenuController] Layout rebuild failed for '{layoutRoot.name}': {ex}");
            }
        }
    }

    private void AddListener(Button button, UnityAction action)
    {
        if (button != null)
        {
            button.onClick.AddListener(action);
        }
    }

    private void RemoveListener(Button button, UnityAction action)
    {
        if (button != null)
        {
            button.onClick.RemoveListener(action);
        }
    }

    private void SetButtonInteractable(Button button, bool interactable)
    {
        if (button != null)
        {
            button.interactable = interactable;
        }
    }

    /// <summary>
    /// Sets both interactable and active, so a hidden button cannot be triggered by navigation
    /// either.
    /// </summary>
    private void SetButtonVisible(Button button, bool visible)
    {
        if (button == null)
        {
            return;
        }

        button.interactable = visible;
        button.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Detaches everything Init attached. The static AnyTargetChanged event is removed without a
    /// null check, because that event would otherwise keep calling into this destroyed component.
    /// Method-group delegates compare equal, so RemoveListener matches the listeners added in Init.
    /// </summary>
    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;

        // Kills any running panel tween so it stops driving the panel's RectTransform and
        // CanvasGroup after destruction.
        _toolsTween?.Kill();

        RemoveListener(_externalPauseToggleButton, TogglePauseMenu);
        RemoveListener(_externalToolsToggleButton, ToggleToolsPanel);

        RemoveListener(_fullCloseButton, HidePauseMenuImmediate);
        RemoveListener(_compactCloseButton, HidePauseMenuImmediate);
        RemoveListener(_fullReturnButton, ReturnFromModelScene);
        RemoveListener(_compactReturnButton, ReturnFromModelScene);
        RemoveListener(_fullProjectPageButton, OpenProjectPage);
        RemoveListener(_compactProjectPageButton, OpenProjectPage);
        RemoveListener(_fullSettingsButton, ToggleToolsPanel);
        RemoveListener(_compactSettingsButton, ToggleToolsPanel);
        RemoveListener(_fullToolsButton, ToggleToolsPanel);
        RemoveListener(_compactToolsButton, ToggleToolsPanel);
        RemoveListener(_toolsPanelCloseButton, CloseToolsPanel);
        RemoveListener(_resetSettingsButton, ResetModelSettings);
        RemoveListener(_infoTabButton, ShowInfoTab);
        RemoveListener(_viewTabButton, ShowViewTab);
        RemoveListener(_worldTabButton, ShowWorldTab);
        RemoveListener(_animationTabButton, ShowAnimationTab);
        RemoveListener(_resetViewButton, ResetView);
        RemoveListener(_orthographicButton, ToggleOrthographicDisplayMode);
        RemoveListener(_turntableButton, ToggleTurntableDisplayMode);
        RemoveListener(_projPosXButton, OnProjPosX);
        RemoveListener(_projNegXButton, OnProjNegX);
        RemoveListener(_projPosYButton, OnProjPosY);
        RemoveListener(_projNegYButton, OnProjNegY);
        RemoveListener(_projPosZButton, OnProjPosZ);
        RemoveListener(_projNegZButton, OnProjNegZ);
        RemoveListener(_animationPlayPauseButton, ToggleAnimationPlayPause);
        RemoveListener(_animationLoopButton, ToggleAnimationLoop);

        if (_lightIntensitySlider != null)
        {
            _lightIntensitySlider.onValueChanged.RemoveListener(OnLightIntensityChanged);
        }

        if (_lightDirectionPad != null)
        {
            _lightDirectionPad.ValueChanged -= OnLightDirectionPadChanged;
        }

        if (_lightColorPicker != null)
        {
            _lightColorPicker.ColorChanged -= OnLightColorChanged;
        }

        if (_skyboxOptions != null)
        {
            _skyboxOptions.SelectionChanged -= OnSkyboxChanged;
        }

        if (_skyboxExposureSlider != null)
        {
            _skyboxExposureSlider.onValueChanged.RemoveListener(OnSkyboxExposureChanged);
        }

        if (_skyboxTintPicker != null)
        {
            _skyboxTintPicker.ColorChanged -= OnSkyboxTintChanged;
        }

        if (_renderModeOptions != null)
        {
            _renderModeOptions.SelectionChanged -= OnRenderModeOptionChanged;
        }

        ModelRenderModeController.AnyTargetChanged -= OnRenderTargetChanged;

        if (_materialSmoothnessSlider != null)
        {
            _materialSmoothnessSlider.onValueChanged.RemoveListener(OnMaterialSmoothnessChanged);
        }

        if (_materialMetallicSlider != null)
        {
            _materialMetallicSlider.onValueChanged.RemoveListener(OnMaterialMetallicChanged);
        }

        if (_materialNormalStrengthSlider != null)
        {
            _materialNormalStrengthSlider.onValueChanged.RemoveListener(OnMaterialNormalStrengthChanged);
        }

        RemoveListener(_materialDoubleSidedButton, ToggleMaterialDoubleSided);
        RemoveListener(_materialAlphaCutoutButton, ToggleMaterialAlphaCutout);

        if (_animationClipOptions != null)
        {
            _animationClipOptions.SelectionChanged -= OnAnimationClipChanged;
        }

        if (_animationTimeSlider != null)
        {
            _animationTimeSlider.onValueChanged.RemoveListener(OnAnimationTimeChanged);
        }
    }
}
