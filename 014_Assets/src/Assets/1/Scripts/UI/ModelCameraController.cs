/*
 * Drives an orbit camera around a pivot for inspecting a model: yaw, pitch, the pivot position and
 * a scalar "scale" (orbit distance in perspective, orthographicSize in orthographic) fully
 * describe the view, and ApplyTransform rebuilds the camera pose from them. LateUpdate reads
 * mouse, keyboard and touch input, gates it on UI hover and text entry, and edits those values.
 * Zoom input only changes a desired scale, which the actual scale eases toward every frame.
 * Framing calls fit the remembered bounds by projecting its corners onto the camera axes, widening
 * scale limits and clip planes to suit the model. Projection tweens animate the same values
 * through a DOTween sequence that most input handlers kill. Init must run before
 * ApplyConfigDefaults, which reads the config Init resolves.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;

public class ModelCameraController : MonoBehaviour
{
    /// <summary>
    /// When true, mouse presses that begin over UI and touches landing on UI do not move the
    /// camera.
    /// </summary>
    [SerializeField]
    private bool _blockInputWhenPointerOverUi = true;
    /// <summary>
    /// Camera whose transform, projection and clip planes are driven here; LateUpdate and most
    /// public calls do nothing while it is unassigned.
    /// </summary>
    [SerializeField]
    private Camera _camera;
    /// <summary>
    /// Orbit target; Init creates a new scene object for it when none is assigned.
    /// </summary>
    [SerializeField]
    private Transform _pivot;

    [Header("Mobile Touch Input")]
    [SerializeField]
    private bool _enableTouchInput = true;
    /// <summary>
    /// Pixels one finger must drag for a 90-degree turn; 500 gives 0.18 degrees per pixel before
    /// the user sensitivity scale.
    /// </summary>
    [SerializeField, Min(1f)]
    private float _touchRotatePixelsForQuarterTurn = 500f;
    /// <summary>
    /// Pinch pixels that change the desired scale by one unit before ZoomDistanceFactor; spreading
    /// fingers 160 px at factor 1 lowers desired scale by 1.
    /// </summary>
    [SerializeField, Min(1f)]
    private float _touchPinchPixelsForScaleUnit = 160f;
    [SerializeField, Min(0.01f)]
    private float _touchPanScale = 1f;

    /// <summary>
    /// Fallback tuning values; ApplyConfigDefaults overwrites all of them from the config.
    /// </summary>
    private float _rotationSensitivity = 500f;
    private float _moveSpeed = 15f;
    private float _boostedMoveSpeed = 35f;
    private float _zoomSpeed = 3000f;
    private float _zoomFollowSpeed = 20f;
    private float _minScale = 1f;
    private float _maxScale = 20f;
    /// <summary>
    /// Limits ClampScale actually uses: reset to the configured range, then widened by
    /// RefreshDynamicScaleLimits each time bounds are framed.
    /// </summary>
    private float _effectiveMinScale = 1f;
    private float _effectiveMaxScale = 20f;
    private float _fitPadding = 1.2f;
    private float _projectionTweenDuration = 0.35f;

    private GameGeneralConfig _config = null;

    /// <summary>
    /// Orbit angles in degrees. Input handlers clamp pitch to -89..89, but a projection tween
    /// toward a Y axis can leave it at ±90.
    /// </summary>
    private float _yaw = 25f;
    private float _pitch = 20f;
    /// <summary>
    /// Current scale and the target it eases toward in FollowDesiredScale; perspective reads it as
    /// orbit distance, orthographic as orthographicSize.
    /// </summary>
    private float _scale = 8f;
    private float _desiredScale = 8f;
    /// <summary>
    /// Remembers where the current mouse press began, so a drag started on UI stays blocked after
    /// leaving it and a drag started in the viewport keeps working over UI.
    /// </summary>
    private bool _pressStartedOverUi = false;
    private bool _panning = false;
    private Vector3 _lastPanMouse = Vector3.zero;

    // Tracks whether camera is rendering orthographically. Independent of focal length.
    private bool _isOrthographic = false;

    /// <summary>
    /// Set by outside code while a finger drags the model; single-finger rotation is skipped while
    /// it is true.
    /// </summary>
    public bool ExternalDragActive { get; set; }

    /// <summary>
    /// Last framed bounds, valid only once _hasBounds is set; used by reset, zoom stepping,
    /// orthographic pull-back and refits.
    /// </summary>
    private Bounds _lastBounds = new Bounds();
    private bool _hasBounds = false;
    private Tween _projectionTween = null;
    /// <summary>
    /// Rotation multiplies mouse axis deltas by this constant instead of Time.deltaTime, so a given
    /// mouse movement turns the same angle at any frame rate.
    /// </summary>
    private const float ReferenceFrameTime = 1f / 60f;
    private UserSettings _userSettings = null;
    private float _userSensitivityScale = 1f;
    /// <summary>
    /// Scale at which movement speed and zoom step factor are 1; at scale 16 WASD moves twice as
    /// fast.
    /// </summary>
    private const float ZoomReferenceScale = 8f;

    /// <summary>
    /// Shared buffer for UI raycasts, cleared and refilled on each PointerOverScrollableUi call.
    /// </summary>
    private static readonly System.Collections.Generic.List<RaycastResult> _scrollHits =
        new System.Collections.Generic.List<RaycastResult>();
    /// <summary>
    /// Post-processing state to restore when leaving the transparent background; captured on
    /// entering it and updated by RequestPostProcessing while transparent.
    /// </summary>
    private bool _urpPostWasOn = true;

    /// <summary>
    /// Resolves config and user settings through the service locator and subscribes to sensitivity
    /// changes; OnDestroy removes that subscription.
    /// </summary>
    public void Init()
    {
        _config = ServiceLocator.Resolve<GameGeneralConfig>();
        if (_pivot == null)
        {
            GameObject pivotObj = new GameObject("ModelCameraPivot");
            _pivot = pivotObj.transform;
        }
        // Needs _config, resolved just above.
        ApplyConfigDefaults();

        _userSettings = ServiceLocator.Resolve<UserSettings>();
        _userSensitivityScale = UserSettings.CameraSensitivityToScale(
            _userSettings.GetCameraSensitivity());
        _userSettings.CameraSensitivityChanged += OnCameraSensitivityChanged;
    }

    /// <summary>
    /// Copies tuning from the config and resets the effective scale limits to the configured range,
    /// discarding any widening from earlier framings. It also sets the projection mode on the
    /// camera without refitting the scale.
    /// </summary>
    public void ApplyConfigDefaults()
    {
        _rotationSensitivity = _config.modelCameraRotationSensitivity;
        _moveSpeed = _config.modelCameraMoveSpeed;
        _boostedMoveSpeed = _config.modelCameraBoostedMoveSpeed;
        _zoomSpeed = _config.modelCameraZoomSpeed;
        // The floor keeps the follow speed positive so FollowDesiredScale always makes progress.
        _zoomFollowSpeed = Mathf.Max(0.01f, _config.modelCameraZoomFollowSpeed);
        _minScale = _config.modelCameraMinScale;
        _maxScale = _config.modelCameraMaxScale;
        _effectiveMinScale = _minScale;
        _effectiveMaxScale = _maxScale;
        _fitPadding = _config.modelCameraFitPadding;
        _projectionTweenDuration = _config.modelCameraTweenDuration;
        _isOrthographic = _config.modelDefaultUseOrthographic;

        if (_camera != null)
        {
            _camera.orthographic = _isOrthographic;
            _camera.useOcclusionCulling = false;
        }
    }

    private void LateUpdate()
    {
        if (_camera == null || _pivot == null)
        {
            return;
        }

        // Any active touch switches to touch mode: mouse rotation, movement, zoom and pan are all
        // skipped, and UI checks happen per finger in IsTouchOverUi.
        bool touchMode = Input.touchCount > 0;
        bool pointerOverUi = !touchMode && _blockInputWhenPointerOverUi &&
            EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        bool typingBlocks = PointerRouter.TypingInField();

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            _pressStartedOverUi = pointerOverUi;
        }

        bool mouseButtonHeld = Input.GetMouseButton(0) || Input.GetMouseButton(1);
        // While a button is held, blocking depends on where the press began, not where the cursor
        // is now; a right-drag started in the viewport keeps rotating as the cursor crosses a
        // panel.
        bool blockMouseMovement = (mouseButtonHeld ? _pressStartedOverUi : pointerOverUi) || typingBlocks;

        if (touchMode)
        {
            HandleTouchInput();
        }
        else
        if (!blockMouseMovement)
        {
            HandleRotation();
            HandleMovement();
        }

        // Zoom needs the cursor off UI right now and, if a button is held, a press that did not
        // start on UI.
        if (!touchMode && !pointerOverUi && !typingBlocks && (!mouseButtonHeld || !_pressStartedOverUi))
        {
            HandleZoom();
        }

        if (!touchMode)
        {
            // The flag only blocks starting a pan; a pan already in progress continues over UI.
            HandlePan(pointerOverUi || typingBlocks);
        }

        // Runs every frame even without input so the scale keeps easing toward its target.
        ApplyTransform();

        if (!typingBlocks && Input.GetKeyDown(KeyCode.R))
        {
            ResetView();
        }

        if (!typingBlocks && Input.GetKeyDown(KeyCode.Space))
        {
            // Moves only the pivot to the world origin; angles and scale are kept.
            GoToPoint(Vector3.zero);
        }
    }

    /// <summary>
    /// Fits the bounds along the current view direction. Unlike FrameBoundsFromDirection it does
    /// not stop a running projection tween.
    /// </summary>
    public void FrameBounds(Bounds bounds, bool immediate)
    {
        _lastBounds = bounds;
        _hasBounds = true;
        Vector3 forward = GetForwardFromAngles(_yaw, _pitch);
        FrameBoundsForDirection(bounds, forward, immediate);
    }

    public void FrameBoundsFromDirection(Bounds bounds, Vector3 forward, bool immediate)
    {
        if (_camera == null || _pivot == null)
        {
            return;
        }

        StopProjectionTween();
        FrameBoundsForDirection(bounds, forward, immediate);
    }

    /// <summary>
    /// Refits the last framed bounds with an immediate scale jump and recentres the pivot on them;
    /// does nothing before the first framing.
    /// </summary>
    public void ResetView()
    {
        if (!_hasBounds)
        {
            return;
        }

        // Re-fit with the current angles and project, regardless of what's shown.
        Vector3 forward = GetForwardFromAngles(_yaw, _pitch);
        FrameBoundsForDirection(_lastBounds, forward, true);
    }

    /// <summary>
    /// Turns a camera pose into pivot and angles: the pivot goes _scale units ahead of the given
    /// position along the rotation's forward, so in perspective the camera lands back on that
    /// position. Roll is dropped since only yaw and pitch are kept, and a non-positive fov keeps
    /// the current field of view.
    /// </summary>
    public void ApplyPose(Vector3 position, Quaternion rotation, float fov)
    {
        if (_camera == null || _pivot == null)
        {
            return;
        }

        StopProjectionTween();

        if (fov > 0f)
        {
            _camera.fieldOfView = fov;
        }

        Vector3 forward = rotation * Vector3.forward;
        DirectionToAngles(forward, out _yaw, out _pitch);
        // A pose looking straight down (pitch 90) becomes 89 here.
        _pitch = Mathf.Clamp(_pitch, -89f, 89f);

        // For perspective, scale = orbit distance. For orthographic, the position is unreliable
        // (focal-independent), so we keep our current scale as the orbit radius.
        float scale = Mathf.Max(0.01f, _scale);
        _pivot.position = position + forward * scale;
        // Cancels any pending zoom easing so the camera does not drift off the applied pose.
        _desiredScale = _scale;
        ApplyTransform();
    }

    /// <summary>
    /// Switches projection and, with bounds known, refits both scale values at once, because the
    /// same number means a distance in perspective but a half-height in orthographic. Without
    /// bounds the old value is simply reinterpreted.
    /// </summary>
    public void SetOrthographic(bool value)
    {
        _isOrthographic = value;
        if (_camera != null)
        {
            _camera.orthographic = value;
        }
        // Re-fit scale to view dimensions since the perspective/orthographic interpretation differs.
        if (_hasBounds)
        {
            Vector3 forward = GetForwardFromAngles(_yaw, _pitch);
            _desiredScale = ClampScale(CalculateScaleForDirection(_lastBounds, forward, _isOrthographic));
            _scale = _desiredScale;
        }
        ApplyTransform();
    }

    public bool IsOrthographic()
    {
        return _isOrthographic;
    }

    public float GetCurrentScale()
    {
        return _scale;
    }

    public void SetBackgroundMode(ModelViewerBackgroundMode mode, Color color)
    {
        if (_camera == null)
        {
            return;
        }

        // Transparent clears to zero-alpha black and forces post-processing off.
        bool transparent = mode == ModelViewerBackgroundMode.Transparent;
        switch (mode)
        {
            case ModelViewerBackgroundMode.Skybox:
                _camera.clearFlags = CameraClearFlags.Skybox;
                break;
            case ModelViewerBackgroundMode.Transparent:
                _camera.clearFlags = CameraClearFlags.SolidColor;
                _camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
                break;
            case ModelViewerBackgroundMode.Color:
                _camera.clearFlags = CameraClearFlags.SolidColor;
                _camera.backgroundColor = color;
                break;
        }

        var urpData = _camera.GetUniversalAdditionalCameraData();
        if (urpData != null)
        {
            // The current post-processing state is saved only on the transition into transparent
            // mode, so repeated transparent calls don't overwrite it with the forced-off value.
            if (transparent && !IsTransparentBackground)
            {
                _urpPostWasOn = urpData.renderPostProcessing;
            }

            // In the other modes post-processing is set to the saved value, which starts as true.
            urpData.renderPostProcessing = !transparent && _urpPostWasOn;
        }

        IsTransparentBackground = transparent;
    }

    public bool IsTransparentBackground { get; private set; }

    /// <summary>
    /// While the background is transparent the request is only stored, to be applied when
    /// SetBackgroundMode leaves transparent mode.
    /// </summary>
    public void RequestPostProcessing(bool on)
    {
        if (_camera == null)
        {
            return;
        }

        var urpData = _camera.GetUniversalAdditionalCameraData();
        if (urpData == null)
        {
            return;
        }

        if (IsTransparentBackground)
        {
            _urpPostWasOn = on;
            return;
        }

        urpData.renderPostProcessing = on;
    }

    /// <summary>
    /// Re-aims the orbit without moving the pivot. A near-zero direction is ignored; with bounds
    /// known, the desired scale is refitted for the new direction, snapped when immediate and eased
    /// otherwise. A running projection tween is not stopped.
    /// </summary>
    public void SetLookDirection(Vector3 direction, bool immediate)
    {
        if (direction.sqrMagnitude < 0.0001f)
        {
            return;
        }

        DirectionToAngles(direction.normalized, out _yaw, out _pitch);

        if (_hasBounds)
        {
            _desiredScale = ClampScale(CalculateScaleForDirection(_lastBounds, direction.normalized, _isOrthographic));
        }

        if (immediate)
        {
            _scale = _desiredScale;
        }
        ApplyTransform();
    }

    /// <summary>
    /// Moves only the pivot; angles and scale are unchanged.
    /// </summary>
    public void GoToPoint(Vector3 point)
    {
        if (_pivot == null)
        {
            return;
        }

        _pivot.position = point;
        ApplyTransform();
    }

    /// <summary>
    /// Duration is floored at 0.01 seconds.
    /// </summary>
    public void TweenToProjection(ModelProjectionView view)
    {
        Vector3 forward = GetProjectionForward(view);
        TweenToProjection(forward, Mathf.Max(0.01f, _projectionTweenDuration));
    }

    public void TweenToProjection(Vector3 forward, float duration)
    {
        if (_camera == null || _pivot == null)
        {
            return;
        }

        StopProjectionTween();
        // Switching first refits the scale in orthographic terms for the current direction, so the
        // tween starts from a valid orthographic size.
        SetOrthographic(true);

        forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
        DirectionToAngles(forward, out float finalYaw, out float finalPitch);
        float startYaw = _yaw;
        // Target yaw is the start plus the shortest signed difference, so the turn takes the short
        // way: start 170, final -170 gives DeltaAngle 20 and target 190 rather than a 340-degree
        // sweep; OnComplete normalises 190 back to -170.
        float yawDelta = startYaw + Mathf.DeltaAngle(startYaw, finalYaw);
        float finalScale = _desiredScale;
        Vector3 finalPivot = _pivot.position;
        if (_hasBounds)
        {
            finalPivot = _lastBounds.center;
            finalScale = ClampScale(CalculateScaleForDirection(_lastBounds, forward, true));
        }

        // SetUpdate(true) runs the sequence on unscaled time, independent of Time.timeScale.
        Sequence seq = DOTween.Sequence().SetUpdate(true);
        seq.Join(DOTween.To(() => _yaw, x => _yaw = x, yawDelta, duration).SetEase(Ease.OutCubic));
        seq.Join(DOTween.To(() => _pitch, x => _pitch = x, finalPitch, duration).SetEase(Ease.OutCubic));
        // Only the desired scale is tweened; the actual scale follows through FollowDesiredScale
        // inside ApplyTransform on each update.
        seq.Join(DOTween.To(() => _desiredScale, x => _desiredScale = x, finalScale, duration).SetEase(Ease.OutCubic));
        // Also tween pivot position to bounds center so the framing converges on the projection axis.
        seq.Join(DOTween.To(() => _pivot.position, x => _pivot.position = x, finalPivot, duration).SetEase(Ease.OutCubic));
        seq.OnUpdate(ApplyTransform);
        // Snaps every value to its exact final state, including _scale, in case the eased follow
        // has not caught up.
        seq.OnComplete(() =>
        {
            _yaw = NormalizeAngle(_yaw);
            _pitch = finalPitch;
            _desiredScale = finalScale;
            _scale = finalScale;
            ApplyTransform();
        });
        seq.Play();
        // Stored so input and framing calls can kill it through StopProjectionTween.
        _projectionTween = seq;
    }

    /// <summary>
    /// Right-button drag orbits. With Mouse X 2, sensitivity 500 and user scale 1, yaw grows by 2 ×
    /// 500 / 60 ≈ 16.7 degrees.
    /// </summary>
    private void HandleRotation()
    {
        if (!Input.GetMouseButton(1))
        {
            return;
        }

        StopProjectionTween();
        float mouseX = Input.GetAxis("Mouse X");
        float mouseY = Input.GetAxis("Mouse Y");
        _yaw += mouseX * _rotationSensitivity * _userSensitivityScale * ReferenceFrameTime;
        _pitch -= mouseY * _rotationSensitivity * _userSensitivityScale * ReferenceFrameTime;
        _pitch = Mathf.Clamp(_pitch, -89f, 89f);
    }

    /// <summary>
    /// WASD moves the pivot along the camera's flattened right and forward axes, Q/E along world
    /// up; Shift selects the boosted speed.
    /// </summary>
    private void HandleMovement()
    {
        float horizontal = Input.GetAxis("Horizontal"); // A/D
        float vertical = Input.GetAxis("Vertical"); // W/S
        float vertical2 = 0f; // Q/E
        if (Input.GetKey(KeyCode.E))
        {
            vertical2 = vertical2 + 1f;
        }
        if (Input.GetKey(KeyCode.Q))
        {
            vertical2 = vertical2 - 1f;
        }

        if (Mathf.Abs(horizontal) < 0.0001f && Mathf.Abs(vertical) < 0.0001f && Mathf.Abs(vertical2) < 0.0001f)
        {
            return;
        }

        StopProjectionTween();
        float speed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? _boostedMoveSpeed : _moveSpeed;
        // Speed grows with zoom distance: base 15 at scale 4 gives 7.5 units per second; the
        // factor is clamped to 0.05..50.
        speed *= Mathf.Clamp(_scale / ZoomReferenceScale, 0.05f, 50f);
        Transform camTransform = _camera.transform;
        Vector3 forward = camTransform.forward;
        Vector3 right = camTransform.right;
        // Dropping the vertical part keeps W/S level when the camera is pitched; looking straight
        // down collapses forward, so world forward is the fallback.
        forward.y = 0f;
        right.y = 0f;
        forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
        right = right.sqrMagnitude > 0.0001f ? right.normalized : Vector3.right;
        _pivot.position += (forward * vertical + right * horizontal + Vector3.up * vertical2) * speed * Time.deltaTime;
    }

    /// <summary>
    /// Middle-button pan. A pan only starts on the exact frame the button goes down and not while
    /// blocked; that frame just records the cursor, and later frames pan by its movement.
    /// </summary>
    private void HandlePan(bool blockStart)
    {
        if (!Input.GetMouseButton(2))
        {
            _panning = false;
            return;
        }

        if (!_panning)
        {
            if (blockStart || !Input.GetMouseButtonDown(2))
            {
                return;
            }
            _panning = true;
            _lastPanMouse = Input.mousePosition;
            StopProjectionTween();
            return;
        }

        Vector3 currentMouse = Input.mousePosition;
        Vector3 mouseDelta = currentMouse - _lastPanMouse;
        _lastPanMouse = currentMouse;

        if (mouseDelta.sqrMagnitude < 1e-6f)
        {
            return;
        }

        PanByScreenDelta(mouseDelta);
    }

    /// <summary>
    /// Converts a screen drag into world units at the pivot's depth: visible height is 2 ×
    /// orthographicSize in orthographic and 2 × distance × tan(fov/2) in perspective. With size 5
    /// on a 1000 px screen that is 0.01 units per pixel, so a 100 px drag right shifts the pivot 1
    /// unit left and the model follows the cursor.
    /// </summary>
    public void PanByScreenDelta(Vector2 pixels)
    {
        if (_camera == null || _pivot == null || pixels.sqrMagnitude < 1e-6f)
        {
            return;
        }

        StopProjectionTween();
        float viewHeight = Mathf.Max(1f, Screen.height);
        float worldUnitsPerPixel;
        if (_isOrthographic)
        {
            float orthographicSize = Mathf.Max(0.01f, _scale);
            worldUnitsPerPixel = (orthographicSize * 2f) / viewHeight;
        }
        else
        {
            float distance = Mathf.Max(0.01f, _scale);
            float fovRad = _camera.fieldOfView * Mathf.Deg2Rad * 0.5f;
            worldUnitsPerPixel = (2f * distance * Mathf.Tan(fovRad)) / viewHeight;
        }

        Transform camTransform = _camera.transform;
        _pivot.position -=
            (camTransform.right * pixels.x + camTransform.up * pixels.y) * worldUnitsPerPixel;
    }

    // Scales a dolly step by the distance to the target: a near point gets a
    // small step (fine detail), a far point a large one (fast travel), which
    // also keeps small models from collapsing to a blob as they're approached.
    // Orthographic framing uses _scale alone; for perspective, the distance is
    // the scale minus the framed bounds' radius, floored so a zoom always
    // moves a little.
    private float ZoomDistanceFactor()
    {
        float distance = _desiredScale;
        if (!_isOrthographic && _hasBounds)
        {
            float radius = _lastBounds.extents.magnitude;
            // Example: desired scale 10 with radius 6 gives distance 4 and factor 0.5; at desired
            // scale 6 the floor gives 0.12 and factor 0.015.
            distance = Mathf.Max(_desiredScale - radius, _desiredScale * 0.02f);
        }
        return Mathf.Clamp(distance / ZoomReferenceScale, 0.01f, 1000f);
    }

    // Checks whether the pointer is currently over some UI element that
    // actually wants scroll input (a scroll rect or scrolling panel) — not
    // just any UI, which would needlessly disable zooming over passive UI
    // like tooltips or info labels.
    private static bool PointerOverScrollableUi()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            return false;
        }

        var pointer = new PointerEventData(eventSystem) { position = Input.mousePosition };
        _scrollHits.Clear();
        eventSystem.RaycastAll(pointer, _scrollHits);
        for (int i = 0; i < _scrollHits.Count; i++)
        {
            GameObject hit = _scrollHits[i].gameObject;
            // GetEventHandler also searches the hit object's parents, so any child of a scroll
            // view counts as scrollable.
            if (hit != null &&
                ExecuteEvents.GetEventHandler<IScrollHandler>(hit) != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Positive wheel input lowers the desired scale, zooming in. Wheel 0.1 with speed 3000, dt
    /// 1/60 and factor 1 gives a step of -5. FollowDesiredScale runs here and again in
    /// ApplyTransform, so the scale advances twice on wheel frames.
    /// </summary>
    private void HandleZoom()
    {
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Abs(wheel) < 0.0001f)
        {
            return;
        }

        if (PointerOverScrollableUi())
        {
            return;
        }

        StopProjectionTween();
        float delta = -wheel * _zoomSpeed * Time.deltaTime * ZoomDistanceFactor();
        _desiredScale = ClampScale(_desiredScale + delta);
        FollowDesiredScale();
    }

    /// <summary>
    /// One finger rotates on moving frames; two fingers pinch-zoom and pan by their midpoint
    /// motion. With three or more touches only the first two are read.
    /// </summary>
    private void HandleTouchInput()
    {
        if (!_enableTouchInput)
        {
            return;
        }

        int touchCount = Input.touchCount;
        if (touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            if (ExternalDragActive)
            {
                return; // Active model-drag finger; the drag owns this touch.
            }

            if (IsTouchOverUi(touch))
            {
                return;
            }

            if (touch.phase != TouchPhase.Moved)
            {
                return;
            }

            StopProjectionTween();
            ApplyTouchRotation(touch.deltaPosition);
            return;
        }

        if (touchCount < 2)
        {
            return;
        }

        Touch first = Input.GetTouch(0);
        Touch second = Input.GetTouch(1);
        if (IsTouchOverUi(first) || IsTouchOverUi(second))
        {
            return;
        }

        StopProjectionTween();
        // Last frame's positions are rebuilt from deltaPosition to measure how the finger gap
        // changed.
        Vector2 previousFirst = first.position - first.deltaPosition;
        Vector2 previousSecond = second.position - second.deltaPosition;
        float previousDistance = (previousFirst - previousSecond).magnitude;
        float currentDistance = (first.position - second.position).magnitude;
        float pinchDeltaPixels = currentDistance - previousDistance;
        if (Mathf.Abs(pinchDeltaPixels) > 0.01f)
        {
            ApplyTouchZoom(pinchDeltaPixels);
        }

        Vector2 midpointDelta = (first.deltaPosition + second.deltaPosition) * 0.5f;
        if (midpointDelta.sqrMagnitude > 0.01f)
        {
            ApplyTouchPan(midpointDelta);
        }
    }

    /// <summary>
    /// Checks the given finger, since the parameterless IsPointerOverGameObject refers to the mouse
    /// pointer.
    /// </summary>
    private bool IsTouchOverUi(in Touch touch)
    {
        return _blockInputWhenPointerOverUi &&
            EventSystem.current != null &&
            EventSystem.current.IsPointerOverGameObject(touch.fingerId);
    }

    /// <summary>
    /// The same per-pixel rate drives pitch. At 500 pixels per quarter turn, a 100 px drag turns 18
    /// degrees; no frame-time factor is applied because touch deltas are already pixel distances.
    /// </summary>
    private void ApplyTouchRotation(Vector2 deltaPixels)
    {
        float yawPerPixel = 90f / Mathf.Max(1f, _touchRotatePixelsForQuarterTurn);
        _yaw += deltaPixels.x * yawPerPixel * _userSensitivityScale;
        _pitch -= deltaPixels.y * yawPerPixel * _userSensitivityScale;
        _pitch = Mathf.Clamp(_pitch, -89f, 89f);
    }

    /// <summary>
    /// Spreading fingers gives a positive pinch delta and lowers the desired scale, zooming in.
    /// </summary>
    private void ApplyTouchZoom(float pinchDeltaPixels)
    {
        float delta = -(pinchDeltaPixels / Mathf.Max(1f, _touchPinchPixelsForScaleUnit)) *
            ZoomDistanceFactor();
        _desiredScale = ClampScale(_desiredScale + delta);
        FollowDesiredScale();
    }

    /// <summary>
    /// Moves the pivot against the finger motion, scaled by the touch pan multiplier.
    /// </summary>
    private void ApplyTouchPan(Vector2 deltaPixels)
    {
        if (_camera == null)
        {
            return;
        }

        float worldUnitsPerPixel = GetTouchPanWorldUnitsPerPixel();
        Vector3 worldDelta = (-_camera.transform.right * deltaPixels.x -
                              _camera.transform.up * deltaPixels.y) *
            (worldUnitsPerPixel * _touchPanScale);
        _pivot.position += worldDelta;
    }

    /// <summary>
    /// Reads the camera's actual orthographicSize or camera-to-pivot distance, which after
    /// ApplyTransform equal the values PanByScreenDelta derives from _scale.
    /// </summary>
    private float GetTouchPanWorldUnitsPerPixel()
    {
        float screenHeight = Mathf.Max(1f, Screen.height);
        if (_camera.orthographic)
        {
            return (_camera.orthographicSize * 2f) / screenHeight;
        }

        float distance = Mathf.Max(0.01f,
            Vector3.Distance(_camera.transform.position, _pivot.position));
        float height = 2f * distance * Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
        return height / screenHeight;
    }

    /// <summary>
    /// Rebuilds the camera pose from pivot, angles and scale. It is called from input, framing and
    /// tween updates.
    /// </summary>
    private void ApplyTransform()
    {
        // Advance the (possibly animated) desired scale first so zoom follows are applied
        // every frame regardless of which call path triggered the redraw.
        FollowDesiredScale();

        Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
        Vector3 forward = rotation * Vector3.forward;

        if (_camera.orthographic)
        {
            // Orthographic projection is focal-independent: orthographicSize defines the
            // visible vertical extent in world units, and the horizontal extent is derived
            // from the camera aspect. The position along the view axis is pulled back far
            // enough that nothing gets clipped.
            float orthoSize;
            if (_hasBounds)
            {
                // Pull back by the bounds' full depth along the view axis, plus one world unit of slack.
                GetProjectedHalfExtents(_lastBounds, forward,
                    out float hw, out float hh, out float hd);
                // The local named orthoSize is only the pull-back distance; with half-depth 3 the
                // camera sits 7 units behind the pivot. The real orthographicSize comes from
                // _scale below.
                orthoSize = Mathf.Max(1f, hd * 2f + 1f);
            }
            else
            {
                orthoSize = Mathf.Max(1f, _scale * 2f);
            }

            _camera.transform.position = _pivot.position - forward * orthoSize;
            _camera.transform.rotation = rotation;
            _camera.orthographicSize = Mathf.Max(0.01f, _scale);
        }
        else
        {
            Vector3 position = _pivot.position - forward * Mathf.Max(0.01f, _scale);
            _camera.transform.position = position;
            _camera.transform.rotation = rotation;
        }
    }

    /// <summary>
    /// Limits are widened before clamping so a very large or very small model's fit scale isn't cut
    /// to the configured range; the clip planes are sized from the unclamped fit.
    /// </summary>
    private void FrameBoundsForDirection(Bounds bounds, Vector3 forward, bool immediate)
    {
        _lastBounds = bounds;
        _hasBounds = true;
        _pivot.position = bounds.center;
        DirectionToAngles(forward, out _yaw, out _pitch);

        float scale = CalculateScaleForDirection(bounds, forward, _isOrthographic);
        RefreshDynamicScaleLimits(bounds, scale);
        ApplyDynamicClipPlanes(bounds, scale);
        _desiredScale = ClampScale(scale);
        if (immediate)
        {
            _scale = _desiredScale;
        }
        ApplyTransform();
    }

    /// <summary>
    /// Returns 5 without a camera.
    /// </summary>
    private float CalculateScaleForDirection(Bounds bounds, Vector3 forward, bool orthographic)
    {
        if (_camera == null)
        {
            return 5f;
        }

        GetProjectedHalfExtents(bounds, forward, out float halfWidth, out float halfHeight, out float halfDepth);

        if (orthographic)
        {
            // orthographicSize is the visible half-height in world units when there is enough
            // vertical room; horizontal extent is derived by the camera aspect. Pick whichever
            // dimension (height or width / aspect) needs the larger orthographicSize so the
            // model fits regardless of projection direction.
            float requiredHalfHeight = halfHeight;
            float requiredHalfWidth = _camera.aspect > 0.0001f ? halfWidth / _camera.aspect : halfWidth;
            // Example: half-height 2, half-width 4, aspect 16/9 gives 4 / 1.78 ≈ 2.25, larger than
            // 2, so with padding 1.2 the size is 2.7. Padding is floored at 1, so the fit is never
            // tighter than exact.
            return Mathf.Max(requiredHalfHeight, requiredHalfWidth) * Mathf.Max(1f, _fitPadding);
        }

        float vFov = _camera.fieldOfView * Mathf.Deg2Rad;
        // Horizontal field of view derived from the vertical one and the aspect ratio.
        float hFov = 2f * Mathf.Atan(Mathf.Tan(vFov * 0.5f) * _camera.aspect);

        // The camera sits at pivot - forward * scale. Size the distance so height fits the
        // vertical FOV, width fits the horizontal FOV, and the depth extent doesn't push
        // geometry behind the near plane.
        float fitDistanceByHeight = halfHeight / Mathf.Max(0.0001f, Mathf.Tan(vFov * 0.5f));
        float fitDistanceByWidth = halfWidth / Mathf.Max(0.0001f, Mathf.Tan(hFov * 0.5f));
        // Half-depth is added because the distance is measured to the bounds' centre, while the
        // nearest face sits half-depth closer to the camera.
        return (Mathf.Max(fitDistanceByHeight, fitDistanceByWidth) + halfDepth) * Mathf.Max(1f, _fitPadding);
    }

    /// <summary>
    /// Follow speed grows with the remaining gap but never drops below the base speed. A gap of 10
    /// at speed 20 gives 200 units per second, about 3.3 units in a 60 fps frame, so the approach
    /// slows as it closes. MoveTowards never overshoots the target.
    /// </summary>
    private void FollowDesiredScale()
    {
        float scaleDelta = Mathf.Abs(_desiredScale - _scale);
        float followSpeed = Mathf.Max(_zoomFollowSpeed, scaleDelta * _zoomFollowSpeed);
        _scale = Mathf.MoveTowards(_scale, _desiredScale, Time.deltaTime * followSpeed);
    }

    private float ClampScale(float value)
    {
        // Ordering min and max keeps the range valid even if the limits end up swapped.
        float min = Mathf.Min(_effectiveMinScale, _effectiveMaxScale);
        float max = Mathf.Max(_effectiveMinScale, _effectiveMaxScale);
        return Mathf.Clamp(value, min, max);
    }

    private void RefreshDynamicScaleLimits(Bounds bounds, float fitScale)
    {
        float safeFitScale = Mathf.Max(0.0001f, fitScale);
        float boundingRadius = Mathf.Max(0.0001f, bounds.extents.magnitude);

        // Example: fit 100, radius 40, config 1..20 gives min(1, 2) = 1 and max(20, 800, 160) =
        // 800; a fit of 0.5 would drop the minimum to 0.01.
        _effectiveMinScale = Mathf.Min(_minScale, safeFitScale * 0.02f);
        _effectiveMaxScale = Mathf.Max(_maxScale, safeFitScale * 8.0f, boundingRadius * 4.0f);
    }

    private void ApplyDynamicClipPlanes(Bounds bounds, float fitScale)
    {
        if (_camera == null)
        {
            return;
        }

        float boundingRadius = Mathf.Max(0.0001f, bounds.extents.magnitude);
        // Example: radius 10 and fit 30 give far max(1000, 140) = 1000 and near 10/10000 = 0.001;
        // a radius of 5000 raises near to the 0.3 cap.
        float dynamicFar = Mathf.Max(1000f, fitScale + boundingRadius * 6f + 50f);
        float dynamicNear = Mathf.Clamp(boundingRadius / 10000f, 0.001f, 0.3f);

        _camera.nearClipPlane = dynamicNear;
        _camera.farClipPlane = dynamicFar;
    }

    // Projects the bounds' 8 corners (as offsets from the center) onto the
    // camera's right / up / forward axes. The returned half-extents tell us
    // how many world units the AABB occupies along the camera's own axes,
    // which is the only honest measure of "width / height / depth" when the
    // camera forward isn't aligned to any world axis.
    private void GetProjectedHalfExtents(Bounds bounds, Vector3 forward,
        out float halfWidth, out float halfHeight, out float halfDepth)
    {
        Vector3 center = bounds.center;
        Vector3 extents = bounds.extents;
        // Camera axes come from LookRotation with world up, matching the roll-free orientation
        // ApplyTransform builds from yaw and pitch.
        Quaternion cameraFromWorld = Quaternion.LookRotation(
            forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward,
            Vector3.up);
        Vector3 right = cameraFromWorld * Vector3.right;
        Vector3 up = cameraFromWorld * Vector3.up;
        Vector3 view = cameraFromWorld * Vector3.forward;

        halfWidth = 0f;
        halfHeight = 0f;
        halfDepth = 0f;

        for (int sx = -1; sx <= 1; sx += 2)
        {
            for (int sy = -1; sy <= 1; sy += 2)
            {
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    Vector3 corner = center + Vector3.Scale(extents, new Vector3(sx, sy, sz));
                    Vector3 offset = corner - center;
                    // Taking the largest absolute projection over all eight corners gives the
                    // half-extent along each camera axis.
                    float rightDist = Mathf.Abs(Vector3.Dot(offset, right));
                    float upDist = Mathf.Abs(Vector3.Dot(offset, up));
                    float viewDist = Mathf.Abs(Vector3.Dot(offset, view));
                    if (rightDist > halfWidth) halfWidth = rightDist;
                    if (upDist > halfHeight) halfHeight = upDist;
                    if (viewDist > halfDepth) halfDepth = viewDist;
                }
            }
        }
    }

    /// <summary>
    /// Inverse of GetForwardFromAngles: yaw is measured from +Z toward +X, and pitch is positive
    /// when looking down, matching Euler X rotation. (1,0,0) gives yaw 90 and pitch 0; (0,-1,0)
    /// gives pitch 90 and yaw 0.
    /// </summary>
    private void DirectionToAngles(Vector3 direction, out float yaw, out float pitch)
    {
        direction = direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.forward;
        yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        float horizontalMag = new Vector2(direction.x, direction.z).magnitude;
        pitch = -Mathf.Atan2(direction.y, horizontalMag) * Mathf.Rad2Deg;
    }

    private Vector3 GetForwardFromAngles(float yaw, float pitch)
    {
        return Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward;
    }

    /// <summary>
    /// Each view looks from the named axis back toward the origin; PositiveX looks along -X.
    /// </summary>
    private Vector3 GetProjectionForward(ModelProjectionView view)
    {
        switch (view)
        {
            case ModelProjectionView.PositiveX: return Vector3.left;
            case ModelProjectionView.NegativeX: return Vector3.right;
            case ModelProjectionView.PositiveY: return Vector3.down;
            case ModelProjectionView.NegativeY: return Vector3.up;
            case ModelProjectionView.PositiveZ: return Vector3.back;
            case ModelProjectionView.NegativeZ: return Vector3.forward;
            default: return Vector3.forward;
        }
    }

    /// <summary>
    /// Wraps into -180..180, e.g. 190 becomes -170.
    /// </summary>
    private float NormalizeAngle(float value)
    {
        while (value > 180f) value -= 360f;
        while (value < -180f) value += 360f;
        return value;
    }

    private void StopProjectionTween()
    {
        if (_projectionTween == null)
        {
            return;
        }

        // Kill without completing skips the OnComplete snapping, leaving values wherever the tween
        // had reached.
        _projectionTween.Kill();
        _projectionTween = null;
    }
    private void OnCameraSensitivityChanged(float rawSensitivity)
    {
        _userSensitivityScale = UserSettings.CameraSensitivityToScale(rawSensitivity);
    }

    /// <summary>
    /// Killing the tween stops its callbacks, which touch this component and the pivot, after
    /// destruction; it also drops the settings subscription made in Init.
    /// </summary>
    private void OnDestroy()
    {
        StopProjectionTween();
        if (_userSettings != null)
        {
            _userSettings.CameraSensitivityChanged -= OnCameraSensitivityChanged;
        }
    }
}
