/*
 * Samples the local client's input actions each frame and writes them into the locally owned
 * player's networked input components. Movement is copied straight across. Camera look and zoom
 * are accumulated through NetworkInputUtilities.AddInputDelta. One-tick button events are cleared
 * and then set again from this frame's presses. An open UI overlay suppresses look, clicks and
 * shift changes, and on desktop a pointer over UI also suppresses look. On mobile, look comes from
 * a single claimed touch whose ID and last position persist across frames in two fields.
 */
using DORVILIN.Components;
using DORVILIN.Utilities.Network;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

[UpdateInGroup(typeof(GhostInputSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
public partial class ThirdPersonPlayerInputsSystem : SystemBase
{
    private PlayersAction _inputActions;
    private bool _isMobile;

    // Mobile-only: track which touch ID controls camera rotation
    private int _rotateTouchId = -1;
    /// <summary>
    /// Screen position of the claimed rotation touch when it was last read. It is only meaningful
    /// while _rotateTouchId is not -1, and each Moved or Stationary read subtracts it and then
    /// replaces it.
    /// </summary>
    private Vector2 _prevRotatePos;

    /// <summary>PC mouse look sensitivity (pixels per unit).</summary>
    private const float PcLookSensitivity = 0.15f;

    /// <summary>Mobile touch drag sensitivity multiplier.</summary>
    private const float MobileLookSensitivityMultiplier = 0.15f;

    [Preserve]
    protected override void OnCreate()
    {
        // The system only updates when network time exists, player input is enabled, and a locally
        // owned player with inputs is present.
        RequireForUpdate<NetworkTime>();
        RequireForUpdate<EnablePlayerInput>();
        RequireForUpdate(SystemAPI.QueryBuilder().WithAll<ThirdPersonPlayer, ThirdPersonPlayerInputs, GhostOwnerIsLocal>().Build());

        // Create the input system instance
        _inputActions = new PlayersAction();

        // Detect platform automatically
        _isMobile = Application.isMobilePlatform;
    }

    [Preserve]
    protected override void OnStartRunning()
    {
        // Enabling on start and disabling on stop ties action collection to the require-for-update
        // conditions above.
        _inputActions.Enable();
    }

    [Preserve]
    protected override void OnStopRunning()
    {
        _inputActions.Disable();
    }

    [Preserve]
    protected override void OnUpdate()
    {
        SystemAPI.GetSingletonRW<BeginFixedStepSimulationEntityCommandBufferSystem.Singleton>().ValueRW
            .CreateCommandBuffer(World.Unmanaged);


        // Check if any UI overlay is open (takes priority over GUIController)
        var isUiOverlayOpen = DORVILIN.Bootstrap.Frontend.GameMenu.IsUiOverlayOpen;

        // Check if pointer is over a UI element (PC only — EventSystem won't block mobile touch)
        var pointerOverUI = false;
        // Mobile is excluded because this parameterless check concerns the mouse pointer; touches
        // are checked per touch ID in GetMobileLookDelta.
        if (!_isMobile && EventSystem.current != null)
        {
            pointerOverUI = EventSystem.current.IsPointerOverGameObject();
        }

        // GetSingletonEntity throws unless exactly one entity has CommandTarget, so this frame
        // needs that single connection entity to exist.
        var localPlayer = SystemAPI.GetSingletonEntity<CommandTarget>();
        foreach (var (thirdPersonPlayerInput, localPlayerInput, entity) in SystemAPI
                     .Query<RefRW<ThirdPersonPlayerInputs>, RefRW<LocalPlayerInputs>>()
                     .WithAll<GhostOwnerIsLocal>()
                     .WithEntityAccess())
        {
            // Button edges are read before any overlay check, so jump and teleport still fire
            // while an overlay is open; only clicks and shift are filtered below.
            var jump = _inputActions.Player.Jump.WasPressedThisFrame();
            var teleport = _inputActions.Player.Teleport.WasPressedThisFrame();
            var clickLeft = _inputActions.Player.ClickLeft.WasPressedThisFrame();
            var clickLeftReleased = _inputActions.Player.ClickLeft.WasCompletedThisFrame();
            var clickRight = _inputActions.Player.ClickRight.WasPressedThisFrame();
            var shift = _inputActions.Player.Shift.WasPressedThisFrame();
            var shiftReleased = _inputActions.Player.Shift.WasCompletedThisFrame();

            var moveInput = (float2)_inputActions.Player.Movement.ReadValue<Vector2>();
            var lookDelta = float2.zero;

            if (!isUiOverlayOpen)
            {
                if (_isMobile)
                {
                    //Handle mobile camer rotation
                    lookDelta = GetMobileLookDelta();
                }
                else if (!pointerOverUI)
                {
                    //Handles Desktop camera rotation
                    var mouseLook = _inputActions.Player.MouseLook.ReadValue<Vector2>();
                    // A mouse delta of (20, -10) becomes a look delta of (3, -1.5).
                    lookDelta = new float2(
                        mouseLook.x * PcLookSensitivity,
                        mouseLook.y * PcLookSensitivity
                    );
                }
            }

            // Zoom is read regardless of overlay or pointer state. It is negated when applied, so
            // a scroll y of 120 adds -120 to the zoom input.
            var zoom = _inputActions.Player.MouseScroll.ReadValue<Vector2>().y;

            // Apply movement
            thirdPersonPlayerInput.ValueRW.MoveInput = moveInput;

            // Apply camera look (delta approach — never zero, just additive)
            NetworkInputUtilities.AddInputDelta(ref thirdPersonPlayerInput.ValueRW.CameraLookInput.x, lookDelta.x);
            NetworkInputUtilities.AddInputDelta(ref thirdPersonPlayerInput.ValueRW.CameraLookInput.y, lookDelta.y);

            // Apply zoom
            NetworkInputUtilities.AddInputDelta(ref thirdPersonPlayerInput.ValueRW.CameraZoomInput, -zoom);

            // Reset button events every frame — they must only persist for one tick
            // InputEvent.Set() asserts the Elapsed flag is not already set, so we
            // must clear them first to allow new events to be set.
            thirdPersonPlayerInput.ValueRW.LeftClickPressed = default;
            thirdPersonPlayerInput.ValueRW.LeftClickReleased = default;
            thirdPersonPlayerInput.ValueRW.JumpPressed = default;
            thirdPersonPlayerInput.ValueRW.TeleportPressed = default;

            // Because the events were just cleared, a set here reflects only this frame's press.
            if (jump)
            {
                thirdPersonPlayerInput.ValueRW.JumpPressed.Set();
            }
            if (teleport)
            {
                thirdPersonPlayerInput.ValueRW.TeleportPressed.Set();
            }

            if (!isUiOverlayOpen)
            {
                if (clickLeft)
                {
                    thirdPersonPlayerInput.ValueRW.LeftClickPressed.Set();
                }
                if (clickLeftReleased)
                {
                    thirdPersonPlayerInput.ValueRW.LeftClickReleased.Set();
                }
                if (clickRight)
                {
                    // Right click is recorded as a running count on LocalPlayerInputs rather than
                    // a one-tick event, so each press adds one and nothing resets it here.
                    localPlayerInput.ValueRW.RightClickCounter++;
                }
                // ShiftHold is latched: set on press, cleared on release, and kept otherwise. A
                // release that happens while an overlay is open is ignored, so the flag stays true
                // until a later release outside it.
                if (shift)
                {
                    thirdPersonPlayerInput.ValueRW.ShiftHold = true;
                }
                if (shiftReleased)
                {
                    thirdPersonPlayerInput.ValueRW.ShiftHold = false;
                }
            }


            // Points the connection's CommandTarget at this player's controlled character only
            // while the target is unset, so an existing target is left alone.
            if (EntityManager.GetComponentData<CommandTarget>(localPlayer).targetEntity == Entity.Null)
            {
                EntityManager.SetComponentData(
                    localPlayer,
                    new CommandTarget { targetEntity = SystemAPI.GetComponentRO<ThirdPersonPlayer>(entity).ValueRO.ControlledCharacter });
            }
        }
    }

    /// <summary>
    /// Reads all active touches and returns the look delta from the rotation finger.
    /// The rotation finger is the first touch that begins outside of joystick/button UI.
    /// </summary>
    private float2 GetMobileLookDelta()
    {
        // With no touchscreen, returns zero and leaves the tracking fields unchanged.
        if (Touchscreen.current == null)
            return float2.zero;

        var delta = float2.zero;

        // Use a simple loop over Touchscreen.current.touches
        var touches = Touchscreen.current.touches;
        // Every touch slot is visited, but only the claimed touch contributes movement to the
        // returned delta.
        for (int i = 0; i < touches.Count; i++)
        {
            var touch = touches[i];
            var phase = touch.phase.ReadValue();
            var touchId = touch.touchId.ReadValue();
            var position = touch.position.ReadValue();

            // Skip non-active touches
            if (!touch.press.isPressed)
            {
                // A slot that is no longer pressed and holds the claimed ID releases the claim, so
                // a new touch can take over.
                if (_rotateTouchId == touchId)
                    _rotateTouchId = -1;
                continue;
            }

            if (phase == UnityEngine.InputSystem.TouchPhase.Began)
            {
                // Only claim this touch for camera rotation if it's not over UI
                if (_rotateTouchId == -1)
                {
                    // The touch ID is passed as the pointer ID, so the EventSystem tests that
                    // specific finger against UI.
                    var isOverUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(touchId);
                    if (!isOverUI)
                    {
                        _rotateTouchId = touchId;
                        _prevRotatePos = position;
                    }
                }
            }
            else if (phase == UnityEngine.InputSystem.TouchPhase.Moved ||
                     phase == UnityEngine.InputSystem.TouchPhase.Stationary)
            {
                if (_rotateTouchId == touchId)
                {
                    // Moving from (100, 200) to (140, 190) gives posDelta (40, -10), which adds
                    // (6, -1.5) to the result.
                    var posDelta = position - _prevRotatePos;
                    _prevRotatePos = position;
                    delta.x += posDelta.x * MobileLookSensitivityMultiplier;
                    delta.y += posDelta.y * MobileLookSensitivityMultiplier;
                }
            }
            else if (phase == UnityEngine.InputSystem.TouchPhase.Ended ||
                     phase == UnityEngine.InputSystem.TouchPhase.Canceled)
            {
                // Ending or cancelling the claimed touch frees the claim for the next touch that
                // begins outside UI.
                if (_rotateTouchId == touchId)
                    _rotateTouchId = -1;
            }
        }

        return delta;
    }
}
