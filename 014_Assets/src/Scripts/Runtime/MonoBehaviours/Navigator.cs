/*
 * Drives the hub camera while the graph tab is shown. In focused mode mouse and keyboard input
 * feed a Cinemachine free-look rig that orbits a pivot or a mark; in free mode the main camera
 * transform is moved and rotated directly. Init must run first: it resolves services through
 * ServiceLocator, subscribes to tab, rotation-button and sensitivity events, and sets _isInited,
 * and until then Update does nothing. Each frame Update passes a chain of gates and then runs
 * rotation, movement, zoom, click focus, middle-mouse panning and zoom easing in that order.
 * Selecting a project mark disables the rig and tweens the camera to a framing pose with DOTween,
 * remembering the earlier pose so that BeginExitToGraph can tween back before FocusGraphRoot
 * re-enables the orbit.
 */
using System;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;

/// <summary>
/// This class is in charge to control the camera behiavour in the hub
/// </summary>
public class Navigator : MonoBehaviour
{
    #region Inspector parameters

    /// <summary>
    /// Orbit rig whose three orbits are rescaled by ApplyScaleToCamera. It must be assigned, since
    /// paths such as ApplyScaleToCamera, Unfocus and HandleCameraRotation use it without a null
    /// check.
    /// </summary>
    [SerializeField] private CinemachineFreeLook _CMFreelook;
    /// <summary>
    /// Gain for focused orbit input. It is multiplied by _userSensitivityScale and then by
    /// Time.deltaTime for keys or by ReferenceFrameTime for mouse deltas.
    /// </summary>
    [SerializeField] private float _sensitivity = 250f;
    /// <summary>
    /// Zoom speed: each scroll step times this value times deltaTime is added to _curZ. For
    /// example, a wheel value of 0.1 gives a step of -0.1, and at 60 fps that is -0.1 * 3000 / 60 =
    /// -5 slider units.
    /// </summary>
    [SerializeField] private float _moveSpeed = 3000;
    [SerializeField] private CanvasGroup _mainCanvas;
    /// <summary>
    /// Current zoom bounds. SetTarget and SnapCameraToCardFraming overwrite them with the mark's
    /// limits, and FocusOnWorldPoint restores the copies that Init captured.
    /// </summary>
    [SerializeField] private float _minScale = 1;
    [SerializeField] private float _maxScale = 20f;

    [Header("Graph Root Focus")]
    [SerializeField] private float _graphRootPreferredScale = 12f;

    /// <summary>
    /// Inspector values of _minScale and _maxScale, copied in Init so they survive mark overrides.
    /// </summary>
    private float _defaultMinScale;
    private float _defaultMaxScale;
    /// <summary>
    /// Orbit scale currently applied to the rig. It eases toward _desiredScale by at most 6 units
    /// per second.
    /// </summary>
    private float scale = 1f;
    private float _desiredScale = 1f;
    private HubTabsController _hubTabsController;
    private CustomCursorHandler _cursorHandler;
    /// <summary>
    /// Zoom slider in -100..100. FocusOnWorldPoint maps -100 to _minScale and 100 to _maxScale with
    /// InverseLerp and Lerp.
    /// </summary>
    private float _curZ;
    /// <summary>
    /// Multiplier from user settings applied to every rotation speed. OnCameraSensitivityChanged
    /// refreshes it.
    /// </summary>
    private float _userSensitivityScale = 1f;
    
    /// <summary>
    /// Mark the camera is focused on. It is null when the target is the graph pivot or the camera
    /// is in free mode, and escape, click and selection-clearing logic all read it.
    /// </summary>
    private BaseMark _activeFocusMark;

    [Header("Card Transition (3D -> 2D approach)")]
    [SerializeField] private float _cardFramingDistanceMultiplier = 7f;
    /// <summary>
    /// Tween duration is distance divided by this speed, clamped to the min and max below. At 60
    /// units per second, 30 units take 0.5 s, 6 units give 0.1 s raised to 0.18 s, and 120 units
    /// give 2 s cut to 0.8 s.
    /// </summary>
    [SerializeField] private float _cardMoveUnitsPerSecond = 60f;
    [SerializeField] private float _cardMoveMinDuration = 0.18f;
    [SerializeField] private float _cardMoveMaxDuration = 0.8f;
    [SerializeField] private Ease _cardMoveEase = Ease.InOutCubic;

    private BaseMark[] _pointsTrace = new BaseMark[2];
    /// <summary>
    /// Sign factor applied to both focused orbit input axes.
    /// </summary>
    private int _rotationInversionCoefficient = 1;

    /// <summary>
    /// Project mark that currently has FreezeMotion set. SetFrozenMark keeps at most one mark
    /// frozen at a time.
    /// </summary>
    private ProjectMark _frozenMark = null;
    
    /// <summary>
    /// True while the rig is meant to drive the camera: at the graph pivot, on a mark or in card
    /// framing. False in free mode, where rotation and panning write the camera transform directly.
    /// </summary>
    private bool _isFocused = true;
    /// <summary>
    /// When true, HandleCameraZoom ignores the scroll wheel.
    /// </summary>
    private bool _isScrollLocked = false;
    private bool _isNavigatorMovementEnabled = true;
    
    /// <summary>
    /// Degrees per second for free-mode rotation. For mouse input it is scaled by
    /// ReferenceFrameTime rather than deltaTime.
    /// </summary>
    [SerializeField] private float _unfocusedRotationSpeed = 120f;
    /// <summary>
    /// Free-mode WASD speed in units per second. Holding Shift switches to the boosted value.
    /// </summary>
    [SerializeField] private float _movementSpeed = 15f;
    [SerializeField] private float _boostedMovementSpeed = 35f;

    /// <summary>
    /// Mouse axis values already measure motion per frame, so they are scaled by a fixed 1/60
    /// instead of deltaTime, which ties rotation to mouse travel. In free mode a Mouse X value of 2
    /// gives 2 * 120 / 60 = 4 degrees of yaw.
    /// </summary>
    private const float ReferenceFrameTime = 1f / 60f;
    /// <summary>
    /// Single tween slot shared by the card approach and the exit to graph. KillCardMove kills it
    /// and resets the related flags.
    /// </summary>
    private Tween _cardMoveTween;
    /// <summary>
    /// True during the card approach tween. While it is set, Update only listens for a right-click
    /// cancel.
    /// </summary>
    private bool _isCardMoving = false;
    /// <summary>
    /// Set when the approach tween completes, or at once when there is no camera transform to
    /// animate.
    /// </summary>
    private bool _cardFramingReached = false;
    private Vector3 _graphReturnPos;
    /// <summary>
    /// Camera pose captured on entering card view, used as the target of the exit tween.
    /// </summary>
    private Quaternion _graphReturnRot;
    private bool _hasGraphReturnPose = false;
    /// <summary>
    /// True during the exit tween. It blocks both Update and SetTarget.
    /// </summary>
    private bool _isExitingToGraph = false;

    /// <summary>
    /// Set by SetTarget for a ProjectMark and cleared by Unfocus and FocusOnWorldPoint. While it is
    /// true CaptureGraphReturnPose is skipped, so hopping between cards keeps the pose from before
    /// the first card.
    /// </summary>
    public bool IsLookingAtProjectCard { get; private set; } = false;
    public bool IsCardMoving => _isCardMoving;
    public bool IsCardFramingReached => _cardFramingReached;
    
    /// <summary>
    /// Set to 1 while a project mark is targeted and reset to 0 for other targets.
    /// </summary>
    private int _pointsTraceIndex = 0;
    /// <summary>
    /// Set when keyboard or middle-mouse movement switches to free mode. It suppresses scroll zoom
    /// and makes Escape cancellable.
    /// </summary>
    private bool _isMoving = false;
    private bool _isCanvasFadingOut = false;
    
    /// <summary>
    /// Chooses the left (true) or right mouse button for rotation. With left-button rotation, left
    /// clicks no longer select marks.
    /// </summary>
    private bool _useLeftMouseForRotation = false;
    /// <summary>
    /// True while Q or E rotation is active. It takes priority over mouse rotation and middle-mouse
    /// drags.
    /// </summary>
    private bool _isRotatingWithKeyboard = false;
    
    /// <summary>
    /// Press-time mouse position and camera position. Each drag frame places the camera at an
    /// offset from these values instead of accumulating deltas.
    /// </summary>
    private Vector3 _middleMouseStartPos;
    private Vector3 _initialCameraPosition;
    private bool _isMiddleMouseDragging = false;

    /// <summary>
    /// Set only at the end of Init. Update and CanHandleEscapeCancel do nothing until then.
    /// </summary>
    private bool _isInited = false;
    private bool _isGraphTabSelected = false;   
    [SerializeField] private Button _backButton;
    [SerializeField] private GameObject _postProcessVolume;

    /// <summary>
    /// External gate set through SetInputSuppressed that stops both Update and escape handling.
    /// </summary>
    private bool _isInputSuppressed = false;
    /// <summary>
    /// One-shot flag consumed by the next SetTarget so that it snaps instead of tweening.
    /// </summary>
    private bool _instantNextTarget = false;
    /// <summary>
    /// GameObject created at runtime as the LookAt and Follow target when focusing a world point.
    /// FocusOnWorldPoint creates it on first use.
    /// </summary>
    private Transform _graphCenterPivot;
    private UserSettings _userSettings;
    private PanelService _panelService;
    private SoundManager _soundManager;
    /// <summary>
    /// Point given by SetGraphRoot. Once _hasGraphRoot is set, FocusGraphRoot prefers it over the
    /// pivot's last position.
    /// </summary>
    private Vector3 _graphRootWorldPoint;
    private bool _hasGraphRoot = false;

    [Header("Mobile Touch Input")]
    [SerializeField] private bool _enableTouchInput = true;
    [SerializeField] [Min(1f)] private float _touchRotatePixelsForAxis = 120f;
    [SerializeField] [Min(0.0001f)] private float _touchPanUnitsPerPixel = 0.0065f;
    [SerializeField] [Min(1f)] private float _touchPinchPixelsForScrollUnit = 200f;
    [SerializeField] [Min(0.0001f)] private float _touchUnfocusedDollyUnitsPerPixel = 0.01f;
    [SerializeField] [Range(0.05f, 0.5f)] private float _touchTapMaxTime = 0.22f;
    [SerializeField] [Min(1f)] private float _touchTapMaxMove = 14f;
    private Vector2 _touch1StartPos;
    private float _touch1StartTime;
    private bool _touch1WasDragging = false;
    private bool _wasTwoFingerGestureLastFrame = false;

    private Camera _mainCamera;
    private Transform _mainCamTransform;
    
    /// <summary>
    /// Cached Camera.main, fetched again whenever the cache compares equal to null, which includes
    /// a destroyed camera under Unity's null semantics.
    /// </summary>
    private Camera MainCamera
    {
        get
        {
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }
            return _mainCamera;
        }
    }
     
    /// <summary>
    /// Cached transform of MainCamera, or null when there is no main camera. Every caller checks
    /// for null before moving the camera.
    /// </summary>
    private Transform MainCamTransform
    {
        get
        {
            if (_mainCamTransform == null)
            {
                var cam = MainCamera;
                _mainCamTransform = cam != null ? cam.transform : null;
            }
            return _mainCamTransform;
        }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Wires the navigator to its services and settings. _isInited is set last, so Update stays
    /// idle until every dependency has been resolved.
    /// </summary>
    public void Init()
    {
        _hubTabsController = ServiceLocator.Resolve<HubTabsController>();
        _hubTabsController.OnTabSelected += ReactToTabChange;

        _userSettings = ServiceLocator.Resolve<UserSettings>();
        _panelService = ServiceLocator.Resolve<PanelService>();
        _soundManager = ServiceLocator.Resolve<SoundManager>();
        _cursorHandler = ServiceLocator.Resolve<CustomCursorHandler>();
        // Applies the stored rotation button now, then subscribes so later settings changes apply
        // live.
        bool useLeftMouse = _userSettings.GetRotationButton() == 1;
        SetRotationButton(useLeftMouse ? 1 : 0);
        _userSettings.SettingsRotateButtonChanged += SetRotationButton;
        _userSensitivityScale = ComputeUserSensitivityScale(_userSettings.GetCameraSensitivity());
        _userSettings.CameraSensitivityChanged += OnCameraSensitivityChanged;
        
        _curZ = 0;

        // Captures the Inspector bounds before any mark can override them.
        _defaultMinScale = _minScale;
        _defaultMaxScale = _maxScale;

        // The back button stays hidden until a project card is focused, and clicking it runs
        // UnfocusCurrent.
        if (_backButton != null)
        {
            _backButton.onClick.AddListener(UnfocusCurrent);
            _backButton.gameObject.SetActive(false);
        }

        _mainCamera = Camera.main;
        _mainCamTransform = _mainCamera != null ? _mainCamera.transform : null;

        // Both handlers run fire-and-forget, so Init returns without waiting for the update check
        // or the permission prompt.
        VersionHandler().Forget();
        PermissionHandler().Forget();
        _isInited = true;
    }

    public void SetInputSuppressed(bool suppressed)
    {
        _isInputSuppressed = suppressed;
    }

    /// <summary>
    /// Makes the next SetTarget jump straight to its end state. For a project mark it snaps to card
    /// framing; for other marks it applies the scale at once and cuts the rig.
    /// </summary>
    public void RequestInstantNextTarget()
    {
        _instantNextTarget = true;
    }

    /// <summary>
    /// Once called, FocusGraphRoot always uses this point, and nothing here clears it.
    /// </summary>
    public void SetGraphRoot(Vector3 worldPoint)
    {
        _graphRootWorldPoint = worldPoint;
        _hasGraphRoot = true;
    }

    /// <summary>
    /// Applies the same gates as Update, then answers true only when there is something to cancel:
    /// a focused mark, free mode, movement, a drag, card view or keyboard rotation. Sitting at the
    /// graph root with no input gives false, so other Escape handlers can take the key.
    /// </summary>
    public bool CanHandleEscapeCancel()
    {
        if (!_isInited || !_isGraphTabSelected)
        {
            return false;
        }

        if (_panelService != null && _panelService.IsBusy)
        {
            return false;
        }

        if (_hubTabsController != null && _hubTabsController.IsSettingsOpen)
        {
            return false;
        }

        if (_isInputSuppressed)
        {
            return false;
        }

        return _activeFocusMark != null ||
               !_isFocused ||
               _isMoving ||
               _isMiddleMouseDragging ||
               IsLookingAtProjectCard ||
               _isRotatingWithKeyboard;
    }

    /// <summary>
    /// Releases the cursor lock held by keyboard rotation or a middle drag before returning to the
    /// root, so the cursor is not left locked and hidden.
    /// </summary>
    public void HandleEscapeCancel()
    {
        if (_isRotatingWithKeyboard)
        {
            _isRotatingWithKeyboard = false;
            Cursor.lockState = CursorLockMode.None;
            _cursorHandler.ToggleCursor(true);
        }

        if (_isMiddleMouseDragging)
        {
            _isMiddleMouseDragging = false;
            Cursor.lockState = CursorLockMode.None;
            _cursorHandler.ToggleCursor(true);
        }

        FocusGraphRoot();
        _soundManager.PlayButtonClickSound();
    }

    /// <summary>
    /// Stops any card tween and unfreezes the frozen mark before refocusing. With clearSelectionUI
    /// false the selection UI is left as is, though FocusOnWorldPoint still sets _activeFocusMark
    /// to null without calling Deselect.
    /// </summary>
    public void FocusGraphRoot(bool clearSelectionUI = true)
    {
        KillCardMove();
        SetFrozenMark(null);

        if (clearSelectionUI)
        {
            ClearActiveSelectionAndUI();
        }

        // Fallback order: the root set by SetGraphRoot, then the pivot's current position, then
        // the world origin.
        Vector3 worldPoint = _hasGraphRoot
            ? _graphRootWorldPoint
            : (_graphCenterPivot != null ? _graphCenterPivot.position : Vector3.zero);
        FocusOnWorldPoint(worldPoint);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// When the permissions handler reports ToAskPerm, waits one second before requesting. The
    /// callback runs in both cases once that is done.
    /// </summary>
    public async UniTask PermissionHandler(Action callback = null)
    {
        var aph = ServiceLocator.Resolve<AndroidPermissionsHandler>();

        if (aph != null && aph.ToAskPerm)
        {
            await UniTask.Delay(1000);
            aph.HandleMobilePermissions(); 
        }
        
        callback?.Invoke();
    }

    /// <summary>
    /// Awaits the client update check only when a ClientUpdateHandler was resolved.
    /// </summary>
    public async UniTask VersionHandler()
    {
        var cuh = ServiceLocator.Resolve<ClientUpdateHandler>();

        if (cuh != null)
        {
            await cuh.CheckForUpdate();
        }
    }

    /// <summary>
    /// Takes an int to match the settings event signature: 1 selects the left button and any other
    /// value the right.
    /// </summary>
    public void SetRotationButton(int isLeftMouse)
    {
        _useLeftMouseForRotation = isLeftMouse == 1;
    }

    #endregion

    #region Camera Control

    /// <summary>
    /// The gates run cheapest first. Any open panel, settings screen, suppression or exit tween
    /// makes the frame ignore input entirely.
    /// </summary>
    private void Update()
    {
        if (!_isInited || !_isGraphTabSelected)
        {
            return;
        }

        if (_panelService != null && _panelService.IsBusy)
        {
            return;
        }

        if (_hubTabsController != null && _hubTabsController.IsSettingsOpen)
        {
            return;
        }

        if (_isInputSuppressed)
        {
            return;
        }

        if (_isExitingToGraph)
        {
            return;
        }

        // During the card approach only the right-click cancel is read, so no other input writes
        // the camera while the tween owns it.
        if (_isCardMoving)
        {
            HandleCardMoveCancelInput();
            return;
        }

        // TryConsume is evaluated last, so the Escape key is claimed only when this navigator will
        // act on it. Escape is ignored while Q or E rotation holds the cursor.
        if (Input.GetKeyDown(KeyCode.Escape) &&
            !_isRotatingWithKeyboard &&
            !EscapeKeyGuard.IsHandledThisFrame &&
            CanHandleEscapeCancel() &&
            EscapeKeyGuard.TryConsume())
        {
            HandleEscapeCancel();
            return;
        }

        // Rotation runs before movement. Zoom is skipped while moving because movement has already
        // switched to free mode with the rig disabled.
        HandleRotationInput();
        HandleCameraRotation();
        if (_isNavigatorMovementEnabled)
        {
            HandleCameraMovement();
        }

        if (!_isMoving)
        {
            HandleCameraZoom();
        }
        
        HandleFocusChange();
        HandleMiddleMouseMovement();
        // Runs last so that a scale target set this frame starts easing at once.
        UpdateZoomSmoothing();
    }

    private void ReactToTabChange(TabSelected tabSelected)
    {
        _isGraphTabSelected = tabSelected == TabSelected.Graph;
    }

    /// <summary>
    /// Moves the pivot to the point, retargets the rig onto it, restores the default zoom bounds
    /// and jumps to the preferred scale without easing.
    /// </summary>
    public void FocusOnWorldPoint(Vector3 worldPoint)
    {
        if (_CMFreelook == null)
        {
            return;
        }

        if (_graphCenterPivot == null)
        {
            GameObject pivotGo = new GameObject("GraphCenterPivot");
            _graphCenterPivot = pivotGo.transform;
        }

        _graphCenterPivot.position = worldPoint;
        _activeFocusMark = null;
        _pointsTraceIndex = 0;
        IsLookingAtProjectCard = false;

        _CMFreelook.LookAt = _graphCenterPivot;
        _CMFreelook.Follow = _graphCenterPivot;
        _CMFreelook.enabled = true;
        _isFocused = true;

        _minScale = _defaultMinScale;
        _maxScale = _defaultMaxScale;

        // With a preferred scale of 12 and bounds 1..20, normalizedZoom is 11/19 ≈ 0.579 and _curZ
        // ≈ 15.8, so later scrolling continues from the matching slider position.
        float preferredScale = Mathf.Clamp(_graphRootPreferredScale, _minScale, _maxScale);
        _desiredScale = preferredScale;
        scale = preferredScale;

        float normalizedZoom = Mathf.InverseLerp(_minScale, _maxScale, preferredScale);
        _curZ = Mathf.Lerp(-100f, 100f, normalizedZoom);
        ApplyScaleToCamera();

        if (_backButton != null)
            _backButton.gameObject.SetActive(false);

        // Makes Cinemachine cut to the new pose instead of damping from the previous camera state.
        _CMFreelook.PreviousStateIsValid = false;
    }

    /// <summary>
    /// Stores the mark in the second slot of _pointsTrace.
    /// </summary>
    public void SetMidlePoint(BaseMark middle)
    {
        _pointsTrace[1] = middle;
    }

    /// <summary>
    /// Starts or stops keyboard rotation (Q / E) and locks or releases the cursor accordingly.
    /// </summary>
    private void HandleRotationInput()
    {
        bool qPressed = Input.GetKeyDown(KeyCode.Q);
        bool ePressed = Input.GetKeyDown(KeyCode.E);
        bool qReleased = Input.GetKeyUp(KeyCode.Q);
        bool eReleased = Input.GetKeyUp(KeyCode.E);

        // Pressing either key starts rotation. Releasing one key ends it only when the other is
        // not held, so Q to E hand-offs stay continuous.
        if ((qPressed || ePressed) && !_isRotatingWithKeyboard)
        {
            _isRotatingWithKeyboard = true;
            Cursor.lockState = CursorLockMode.Locked;
            _cursorHandler.ToggleCursor(false);
        }
        else if ((qReleased || eReleased) && 
                 !Input.GetKey(KeyCode.Q) && 
                 !Input.GetKey(KeyCode.E))
        {
            _isRotatingWithKeyboard = false;
            Cursor.lockState = CursorLockMode.None;
            _cursorHandler.ToggleCursor(true);
        }
    }

    /// <summary>
    /// Applies camera rotation from mouse / keyboard input.
    /// - Focused: drives the free-look input axes.
    /// - Free mode: rotates the main camera directly (yaw around world up, pitch around its local axis).
    /// </summary>
    private void HandleCameraRotation()
    {
        // The chosen mouse button counts as rotation only while keyboard rotation is inactive.
        bool isRotatingWithMouse = _useLeftMouseForRotation 
            ? Input.GetMouseButton(0) && !_isRotatingWithKeyboard
            : Input.GetMouseButton(1) && !_isRotatingWithKeyboard;
        
        if (_isFocused)
        {
            float verticalAxis = Input.GetAxis("Vertical");
            // A Vertical axis value alone also enters this branch. Without Q or E it then reads
            // the mouse axes, which are zero when the mouse is still.
            if (isRotatingWithMouse || _isRotatingWithKeyboard || Mathf.Abs(verticalAxis) > 0.001f)
            {
                float horizontalInput = 0f;
                
                if (_isRotatingWithKeyboard)
                {
                    // Q gives -1, E gives +1, and both held cancel to 0. Holding E at sensitivity
                    // 250 and scale 1 at 60 fps writes about 4.17 to the X axis input.
                    horizontalInput = 
                        (Input.GetKey(KeyCode.Q) ? -1f : 0f) +
                        (Input.GetKey(KeyCode.E) ? 1f : 0f);
                    
                    _CMFreelook.m_XAxis.m_InputAxisValue = 
                        _rotationInversionCoefficient * horizontalInput * _sensitivity * 
                        _userSensitivityScale * Time.deltaTime;

                    _CMFreelook.m_YAxis.m_InputAxisValue = 0f;
                }
                else
                {
                    // Mouse deltas are negated before reaching the rig axes.
                    float mouseX = -Input.GetAxis("Mouse X");
                    float mouseY = -Input.GetAxis("Mouse Y");
                    
                    _CMFreelook.m_XAxis.m_InputAxisValue = _rotationInversionCoefficient * mouseX * _sensitivity * _userSensitivityScale * ReferenceFrameTime;

                    _CMFreelook.m_YAxis.m_InputAxisValue = _rotationInversionCoefficient * mouseY * _sensitivity * _userSensitivityScale * ReferenceFrameTime;
                }
            }
            else
            {
                // The axes are zeroed when there is no input, so the orbit stops instead of
                // keeping the last value.
                _CMFreelook.m_XAxis.m_InputAxisValue = 0f;
                _CMFreelook.m_YAxis.m_InputAxisValue = 0f;
            }            
        }
        else
        {
            if (isRotatingWithMouse || _isRotatingWithKeyboard)
            {
                // The cursor is locked and hidden every frame that free rotation is active.
                Cursor.lockState = CursorLockMode.Locked;
                _cursorHandler.ToggleCursor(false);
                
                float yawDelta;
                float pitchDelta;

                if (_isRotatingWithKeyboard)
                {
                    float horizontalInput = 
                        (Input.GetKey(KeyCode.Q) ? -1f : 0f) +
                        (Input.GetKey(KeyCode.E) ? 1f : 0f);
                    
                    yawDelta = horizontalInput * _unfocusedRotationSpeed * _userSensitivityScale * Time.deltaTime;
                    pitchDelta = 0f;
                }
                else
                {
                    yawDelta = Input.GetAxis("Mouse X") * _unfocusedRotationSpeed * _userSensitivityScale * ReferenceFrameTime;
                    pitchDelta = Input.GetAxis("Mouse Y") * _unfocusedRotationSpeed * _userSensitivityScale * ReferenceFrameTime;
                }

                Transform camT = MainCamTransform;
                if (camT == null)
                {
                    return;
                }
                // Yaw turns around world up and pitch around the camera's own axis, which keeps
                // the horizon level.
                camT.Rotate(Vector3.up, yawDelta, Space.World);
                camT.Rotate(Vector3.left, pitchDelta, Space.Self);
            }
            else if (!_isMiddleMouseDragging)
            {
                // The cursor is released when idle, unless a middle drag still holds it.
                Cursor.lockState = CursorLockMode.None;
                _cursorHandler.ToggleCursor(true);
            }
        }
    }

    private void HandleMiddleMouseMovement()
    {
        // A middle press is ignored during keyboard rotation. The press records the start points
        // for the drag.
        if (Input.GetMouseButtonDown(2) && !_isRotatingWithKeyboard)
        {
            _isMiddleMouseDragging = true;
            _middleMouseStartPos = Input.mousePosition;
            var camHere = MainCamTransform;
            _initialCameraPosition = camHere != null ? camHere.position : Vector3.zero;
            Cursor.lockState = CursorLockMode.Locked;
            _cursorHandler.ToggleCursor(false);
        }

        if (Input.GetMouseButtonUp(2))
        {
            _isMiddleMouseDragging = false;

            // Keyboard rotation still needs the lock, so the release only frees the cursor when Q
            // or E is not held.
            if (!_isRotatingWithKeyboard)
            {
                Cursor.lockState = CursorLockMode.None;
                _cursorHandler.ToggleCursor(true);
            }
        }

        if (_isMiddleMouseDragging)
        {
            Transform cam = MainCamTransform;
            if (cam == null)
            {
                return;
            }

            // The offset is 0.01 world units per pixel along the camera's right and up, inverted.
            // Moving the mouse 100 px to the right moves the camera 1 unit to its left.
            Vector3 mouseDiff = Input.mousePosition - _middleMouseStartPos;
            Vector3 movementDirection = new Vector3(-mouseDiff.x, -mouseDiff.y, 0) * 0.01f;

            Vector3 worldMovement = (cam.right * movementDirection.x) + 
                                   (cam.up * movementDirection.y);

            cam.position = _initialCameraPosition + worldMovement;

            // The first drag frame switches to free mode, so the rig stops overriding the manual
            // position.
            if (!_isMoving)
            {
                Unfocus();
                _isMoving = true;
            }
        }
    }

    private void HandleCameraMovement()
    {
        float horizontalInput = Input.GetAxis("Horizontal");
        float verticalInput = Input.GetAxis("Vertical");

        // Small axis values below 0.01 are treated as no input.
        if (Mathf.Abs(horizontalInput) > 0.01f || Mathf.Abs(verticalInput) > 0.01f)
        {
            if (!_isMoving)
            {
                Unfocus();
                _isMoving = true;
            }

            float currentSpeed = 
                (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                ? _boostedMovementSpeed 
                : _movementSpeed;

            Transform cam = MainCamTransform;
            if (cam == null)
            {
                return;
            }
            // Uses the camera's forward vector, so W and S move along the view direction including
            // its vertical tilt. Full W at speed 15 and 60 fps moves 0.25 units per frame.
            Vector3 moveDirection = 
                (cam.forward * verticalInput + cam.right * horizontalInput)
                * currentSpeed * Time.deltaTime;

            cam.position += moveDirection;
        }
        else if (!_isMiddleMouseDragging)
        {
            // The movement flag clears once the keys are released, unless a middle drag is still
            // moving the camera.
            _isMoving = false;
        }
    }

    /// <summary>
    /// Handles camera zoom via the mouse scroll wheel.
    /// </summary>
    private void HandleCameraZoom()
    {
        float scrollInput = 0f;
        if (!_isScrollLocked)
        {
            scrollInput = Input.GetAxis("Mouse ScrollWheel");
        }

        // The wheel value is negated, so scrolling up gives a negative step and moves _curZ toward
        // -100, the _minScale end.
        float step = scrollInput != 0 ? -scrollInput : 0f;
        ApplyZoomStep(step);
    }

    /// <summary>
    /// Applies one zoom step in scroll wheel units and updates the orbit scale.
    /// </summary>
    private void ApplyZoomStep(float step)
    {
        // Tiny steps return early, leaving UpdateZoomSmoothing to finish any easing in progress.
        if (Mathf.Abs(step) <= 1e-6f)
        {
            return;
        }

        float currentZoomSpeed = _moveSpeed;
        _curZ += step * currentZoomSpeed * Time.deltaTime;
        // The slider is clamped so it cannot drift past the ends and stall zooming back.
        _curZ = Mathf.Clamp(_curZ, -100f, 100f);

        // The target scale is computed from the clamped slider and the current bounds through
        // FUtils.ReMapping. The applied scale then moves at most 6 * deltaTime toward it.
        _desiredScale = FUtils.ReMapping(_curZ, -100f, 100f, _minScale, _maxScale);
        scale = Mathf.MoveTowards(scale, _desiredScale, Time.deltaTime * 6f);

        ApplyScaleToCamera();
    }

    private void UpdateZoomSmoothing()
    {
        // Eases only while the rig is enabled and focused. In free mode and card view scale
        // changes are not applied.
        if (!_isFocused || _CMFreelook == null || !_CMFreelook.enabled)
        {
            return;
        }

        if (Mathf.Abs(scale - _desiredScale) <= 0.0001f)
        {
            return;
        }

        // At 60 fps the scale moves 0.1 per frame, so going from 1 to 12 takes about 110 frames,
        // roughly 1.8 s.
        scale = Mathf.MoveTowards(scale, _desiredScale, Time.deltaTime * 6f);
        ApplyScaleToCamera();
    }

    /// <summary>
    /// Writes the current scale to the heights and radii of the three free-look orbits.
    /// </summary>
    private void ApplyScaleToCamera()
    {
        // The top and bottom orbits sit at ±10 × scale with radius scale, and the middle ring has
        // radius 7 × scale. At scale 2 the heights are 20/0/-20 and the radii 2/14/2.
        _CMFreelook.m_Orbits[0].m_Height = 10f * scale;
        _CMFreelook.m_Orbits[0].m_Radius = 1f * scale;

        _CMFreelook.m_Orbits[1].m_Height = 0;
        _CMFreelook.m_Orbits[1].m_Radius = 7f * scale;

        _CMFreelook.m_Orbits[2].m_Height = -10f * scale;
        _CMFreelook.m_Orbits[2].m_Radius = 1f * scale;
    }

    /// <summary>
    /// Handles focus changes based on mouse input.
    /// Left mouse button: Focus on the project mark under cursor.
    /// Right mouse button on the focused project mark: return to the graph root.
    /// </summary>
    private void HandleFocusChange()
    {
        // A left click selects only when the left button is not used for rotation, or while Q or E
        // rotation frees it. A right click is ignored during keyboard rotation.
        bool leftClick = Input.GetMouseButtonDown(0) && (!_useLeftMouseForRotation || _isRotatingWithKeyboard);
        bool rightClick = Input.GetMouseButtonDown(1) && !_isRotatingWithKeyboard;

        BaseMark mark = null;

        if (leftClick || rightClick)
        {
            Camera cam = MainCamera;
            if (cam == null)
            {
                return;
            }

            // Only the nearest hit is considered, and the mark must sit on the hit collider's own
            // GameObject.
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                BaseMark hitMark = hit.collider.GetComponent<BaseMark>();
                if (hitMark != null)
                {
                    mark = hitMark;
                }
            }
        }

        // A left click on a different mark is consumed even when that mark is not a ProjectMark,
        // so nothing else reacts to it.
        if (leftClick && mark != null && _activeFocusMark != mark)
        {
            if (mark is ProjectMark)
            {
                SetTarget(mark, true);
            }
            return;
        }

        // A right click on the already focused project card returns to the graph root.
        if (rightClick && !_isRotatingWithKeyboard && _activeFocusMark is ProjectMark && mark == _activeFocusMark)
        {
            FocusGraphRoot();
            _soundManager.PlayButtonClickSound();
            return;
        }
    }

    /// <summary>
    /// Used by the back button and by the right-click cancel during a card approach. It tweens back
    /// to the saved graph pose.
    /// </summary>
    public void UnfocusCurrent()
    {
        _soundManager.PlayButtonClickSound();
        BeginExitToGraph(null);
    }

    /// <summary>
    /// Switches to free mode: detaches and disables the orbital free-look cam
    /// and clears the selection UI.
    /// </summary>
    private void Unfocus()
    {
        // Stops any card tween and unfreezes the frozen mark, then detaches and disables the rig
        // so free-mode code can move the camera transform.
        KillCardMove();
        SetFrozenMark(null);
        _CMFreelook.LookAt = null;
        _CMFreelook.Follow = null;
        IsLookingAtProjectCard = false;
        _isFocused = false;
        _CMFreelook.enabled = false;

        ExitUIFocusMode();
    }

    private void ExitUIFocusMode()
    {
        // Uses Unity's bool conversion, so a destroyed mark is skipped.
        if (_activeFocusMark)
        {
            if (_activeFocusMark is ProjectMark)
            {
                _hubTabsController?.DeselectProject();
            }

            _activeFocusMark.Deselect();
            _activeFocusMark = null;
        }
    }

    /// <summary>
    /// Clears project/group selection UI and graph tab highlight without enabling free-look orbit.
    /// </summary>
    private void ClearActiveSelectionAndUI()
    {
        // With no active mark, the tabs controller is still asked to deselect any project so its
        // UI is cleared.
        if (_activeFocusMark != null)
        {
            if (_activeFocusMark is ProjectMark)
            {
                _hubTabsController?.DeselectProject();
            }

            _activeFocusMark.Deselect();
            _activeFocusMark = null;
            return;
        }

        _hubTabsController?.DeselectProject();
    }

    /// <summary>
    /// Sets which mark to focus on.
    /// </summary>
    /// <param name="mark"></param>
    /// <param name="isFromMarkClick">A flag to indicate if the call come from the a mark click</param>
    public void SetTarget(BaseMark mark, bool isFromMarkClick)
    {
        // Rejects null and group marks, click-driven calls where the pointer is obstructed, and
        // any call during the exit tween.
        if (mark == null)
        {
            return;
        }

        if (mark is GroupMark)
        {
            return;
        }

        if (isFromMarkClick && !mark.IsPointerOnMarkNotObstructed())
        {
            return;
        }

        if (_isExitingToGraph)
        {
            return;
        }

        // The previous mark is deselected before being replaced. Re-targeting the same mark skips
        // Deselect.
        if (_activeFocusMark && _activeFocusMark != mark)
        {
            _activeFocusMark.Deselect();
        }

        _activeFocusMark = mark;

        // The mark's zoom limits replace the current bounds until FocusOnWorldPoint restores the
        // defaults.
        _maxScale = mark.MaxZoomDistance;
        _minScale = mark.MinZoomDistance;

        if (mark is ProjectMark projectMark)
        {
            // The pose is captured only on the first card, so returning from a chain of cards
            // lands on the graph view from before the first card.
            if (!IsLookingAtProjectCard)
            {
                CaptureGraphReturnPose();
            }

            IsLookingAtProjectCard = true;

            SetMidlePoint(projectMark.GroupMark);
            _pointsTraceIndex = 1;

            if (_backButton)
            {
                _backButton.gameObject.SetActive(true);
            }

            _isFocused = true;

            // Freezes the card's motion so that it stays put while the camera frames it.
            SetFrozenMark(projectMark);
            if (_instantNextTarget)
            {
                _instantNextTarget = false;
                SnapCameraToCardFraming(mark);
            }
            else
            {
                BeginCardMove(mark);
            }
        }
        else
        {
            // Non-project marks are orbited with the rig, starting at _curZ -80, which is 10% of
            // the way from the min end of the range.
            _CMFreelook.LookAt = mark.transform;
            _CMFreelook.Follow = mark.transform;
            IsLookingAtProjectCard = false;

            _pointsTraceIndex = 0;

            _isFocused = true;
            _CMFreelook.enabled = true;

            _curZ = Mathf.Clamp(-80, -100f, 100f);
            _desiredScale = FUtils.ReMapping(_curZ, -100f, 100f, _minScale, _maxScale);

            // The instant path applies the scale and cuts the rig. Otherwise UpdateZoomSmoothing
            // eases toward _desiredScale over the next frames.
            if (_instantNextTarget)
            {
                _instantNextTarget = false;
                scale = _desiredScale;
                ApplyScaleToCamera();
                _CMFreelook.PreviousStateIsValid = false;
            }
        }
    }

    private void BeginCardMove(BaseMark mark)
    {
        Transform camT = MainCamTransform;
        // With no camera there is nothing to animate, so framing is flagged as reached at once.
        if (camT == null)
        {
            SnapCameraToCardFraming(mark);
            _cardFramingReached = true;
            return;
        }

        // KillCardMove also clears _isExitingToGraph, so a new approach overrides an exit tween in
        // progress.
        KillCardMove();

        // The rig is disabled so it does not overwrite the transform writes made by the tween.
        if (_CMFreelook != null)
        {
            _CMFreelook.enabled = false;
        }

        Vector3 origin = mark.transform.position;
        Vector3 fromPos = camT.position;
        Quaternion fromRot = camT.rotation;

        // Keeps the camera's current bearing from the mark. When the camera sits on the mark, it
        // backs off along its own view direction instead.
        Vector3 dir = fromPos - origin;
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = -camT.forward;
        }
        dir.Normalize();

        // Stop at MinZoomDistance * multiplier from the mark.
        float stopDistance = Mathf.Max(0.1f, mark.MinZoomDistance * _cardFramingDistanceMultiplier);
        Vector3 targetPos = origin + dir * stopDistance;
        Quaternion targetRot = Quaternion.LookRotation(origin - targetPos, Vector3.up);

        float totalDist = Vector3.Distance(fromPos, targetPos);
        float duration = Mathf.Clamp(totalDist / Mathf.Max(0.01f, _cardMoveUnitsPerSecond),
                                     _cardMoveMinDuration,
                                     _cardMoveMaxDuration);

        _isCardMoving = true;
        _cardFramingReached = false;
        // Tweens a 0..1 parameter with unclamped lerp and slerp, so overshooting eases can pass
        // the end pose. SetLink kills the tween when this GameObject is destroyed.
        _cardMoveTween = DOVirtual.Float(0f, 1f, duration, p =>
            {
                if (camT == null)
                {
                    return;
                }

                camT.position = Vector3.LerpUnclamped(fromPos, targetPos, p);
                camT.rotation = Quaternion.SlerpUnclamped(fromRot, targetRot, p);
            })
            .SetEase(_cardMoveEase)
            .OnComplete(() =>
            {
                _isCardMoving = false;
                _cardFramingReached = true;
            })
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    /// <summary>
    /// Applies the same framing geometry as BeginCardMove in a single frame, and also updates the
    /// zoom bounds and the focused flag.
    /// </summary>
    private void SnapCameraToCardFraming(BaseMark mark)
    {
        if (mark == null)
        {
            return;
        }

        KillCardMove();

        if (_CMFreelook != null)
        {
            _CMFreelook.enabled = false;
        }

        _minScale = mark.MinZoomDistance;
        _maxScale = mark.MaxZoomDistance;
        _isFocused = true;

        Transform camT = MainCamTransform;
        if (camT == null)
        {
            return;
        }

        Vector3 origin = mark.transform.position;
        Vector3 dir = camT.position - origin;
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = -camT.forward;
        }
        dir.Normalize();

        float stopDistance = Mathf.Max(0.1f, mark.MinZoomDistance * _cardFramingDistanceMultiplier);
        camT.position = origin + dir * stopDistance;
        camT.rotation = Quaternion.LookRotation(origin - camT.position, Vector3.up);
    }

    /// <summary>
    /// Keeps the rig off so that the camera stays at the card pose.
    /// </summary>
    public void CommitCardFocus()
    {
        if (_CMFreelook != null)
        {
            _CMFreelook.enabled = false;
        }
    }

    private void CaptureGraphReturnPose()
    {
        Transform camT = MainCamTransform;
        if (camT == null)
        {
            return;
        }

        _graphReturnPos = camT.position;
        _graphReturnRot = camT.rotation;
        _hasGraphReturnPose = true;
    }

    private void SetFrozenMark(ProjectMark mark)
    {
        // Setting the same mark again does nothing. Otherwise the previous mark is unfrozen before
        // the new one is frozen.
        if (_frozenMark == mark)
        {
            return;
        }

        if (_frozenMark != null)
        {
            _frozenMark.FreezeMotion = false;
        }

        _frozenMark = mark;

        if (_frozenMark != null)
        {
            _frozenMark.FreezeMotion = true;
        }
    }

    public void BeginExitToGraph(Action onArrived)
    {
        Transform camT = MainCamTransform;
        // Without a camera or a saved pose, the camera goes straight to the root and onArrived
        // runs at once.
        if (camT == null || !_hasGraphReturnPose)
        {
            FocusGraphRoot();
            onArrived?.Invoke();
            return;
        }

        KillCardMove();
        // The flag is set after KillCardMove, because KillCardMove clears it.
        _isExitingToGraph = true;

        if (_CMFreelook != null)
        {
            _CMFreelook.enabled = false;
        }

        if (_backButton)
        {
            _backButton.gameObject.SetActive(false);
        }

        Vector3 fromPos = camT.position;
        Quaternion fromRot = camT.rotation;
        Vector3 targetPos = _graphReturnPos;
        Quaternion targetRot = _graphReturnRot;
        float totalDist = Vector3.Distance(fromPos, targetPos);
        float duration = Mathf.Clamp(totalDist / Mathf.Max(0.01f, _cardMoveUnitsPerSecond),
                                     _cardMoveMinDuration,
                                     _cardMoveMaxDuration);

        // On completion the flag is cleared and FocusGraphRoot hands the camera back to the rig
        // around the graph root, then onArrived runs.
        _cardMoveTween = DOVirtual.Float(0f, 1f, duration, p =>
            {
                if (camT == null)
                {
                    return;
                }

                camT.position = Vector3.LerpUnclamped(fromPos, targetPos, p);
                camT.rotation = Quaternion.SlerpUnclamped(fromRot, targetRot, p);
            })
            .SetEase(_cardMoveEase)
            .OnComplete(() =>
            {
                _isExitingToGraph = false;
                FocusGraphRoot();
                onArrived?.Invoke();
            })
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    /// <summary>
    /// Resets all three movement flags even when no tween exists, so callers can use it as a
    /// general reset.
    /// </summary>
    private void KillCardMove()
    {
        if (_cardMoveTween != null)
        {
            _cardMoveTween.Kill();
            _cardMoveTween = null;
        }

        _isCardMoving = false;
        _cardFramingReached = false;
        _isExitingToGraph = false;
    }

    /// <summary>
    /// A right click during the approach tweens back to the graph pose unless keyboard rotation is
    /// active.
    /// </summary>
    private void HandleCardMoveCancelInput()
    {
        if (Input.GetMouseButtonDown(1) && !_isRotatingWithKeyboard)
        {
            UnfocusCurrent();
        }
    }

    private float ComputeUserSensitivityScale(float rawSensitivity)
    {
        return UserSettings.CameraSensitivityToScale(rawSensitivity);
    }

    private void OnCameraSensitivityChanged(float rawSensitivity)
    {
        _userSensitivityScale = ComputeUserSensitivityScale(rawSensitivity);
    }

    /// <summary>
    /// Unsubscribes from long-lived services so they do not call back into a destroyed navigator.
    /// </summary>
    private void OnDestroy()
    {
        if (_hubTabsController != null)
        {
            _hubTabsController.OnTabSelected -= ReactToTabChange;
        }

        if (_userSettings != null)
        {
            _userSettings.SettingsRotateButtonChanged -= SetRotationButton;
            _userSettings.CameraSensitivityChanged -= OnCameraSensitivityChanged;
        }

        if (_backButton)
        {
            _backButton.onClick.RemoveListener(UnfocusCurrent);
        }
    }

    #endregion
}
