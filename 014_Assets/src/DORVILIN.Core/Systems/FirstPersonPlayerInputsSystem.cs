/*
 * Each input tick on the client, this system turns the local player's input into values on that
 * player's networked commands component. Movement is read directly. Look comes from mouse deltas
 * on desktop or from a tracked finger drag on mobile, in both cases scaled by the user's camera
 * sensitivity. That scale is cached through an event subscription made in OnStartRunning and
 * removed in OnDestroy. One-shot flags are cleared and re-set every update, while shift-hold and
 * the mobile touch tracking carry over between updates.
 */
using DORVILIN.Bootstrap;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Utilities.Network;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;

namespace DORVILIN.Systems
{
    [UpdateInGroup(typeof(GhostInputSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    public partial class FirstPersonPlayerInputsSystem : SystemBase
    {
        private PlayersAction _inputActions;
        private bool _isMobile;
        /// <summary>
        /// -1 means no touch is steering the camera; otherwise it holds the id of the touch that
        /// currently does, kept across updates.
        /// </summary>
        private int _rotateTouchId = -1;
        /// <summary>
        /// Last screen position of the tracked touch; each drag delta is measured against it.
        /// </summary>
        private Vector2 _prevRotatePos;

        /// <summary>Mouse: pixel deltas from <see cref="PlayersAction.PlayerActions.MouseLook"/>.</summary>
        private const float PcLookSensitivity = 0.15f;

        /// <summary>Mobile: scale applied to touch drag deltas.</summary>
        private const float MobileLookSensitivityMultiplier = 0.15f;

        /// <summary>Mouse + mobile: scale derived from the user's camera sensitivity setting.</summary>
        private float _userLookScale = 1f;
        /// <summary>
        /// Stays null until ServiceLocator can provide it.
        /// </summary>
        private UserSettings _userSettings;

        protected override void OnCreate()
        {
            RequireForUpdate<NetworkTime>();
            RequireForUpdate<EnablePlayerInput>();
            RequireForUpdate(SystemAPI.QueryBuilder().WithAll<GhostOwnerIsLocal, FirstPersonPlayer, FirstPersonPlayerCommands>().Build());
            _inputActions = new PlayersAction();
            // Checked once here; it chooses between the touch look path and the mouse look path.
            _isMobile = Application.isMobilePlatform;
        }

        protected override void OnStartRunning()
        {
            _inputActions.Enable();

            // Bind user sensitivity once it's available (no per-frame setting lookup).
            if (_userSettings == null && ServiceLocator.TryResolve(out UserSettings resolvedSettings))
            {
                _userSettings = resolvedSettings;
                _userSettings.CameraSensitivityChanged += OnCameraSensitivityChanged;
            }

            if (_userSettings != null)
            {
                // Applies the current value now, because the event only reports later changes.
                OnCameraSensitivityChanged(_userSettings.GetCameraSensitivity());
            }
        }


        protected override void OnStopRunning()
        {
            _inputActions.Disable();
        }

        protected override void OnDestroy()
        {
            if (_userSettings != null)
            {
                // Unsubscribing stops the settings object from calling back into a destroyed
                // system.
                _userSettings.CameraSensitivityChanged -= OnCameraSensitivityChanged;
            }
            _userSettings = null;
        }


        private void OnCameraSensitivityChanged(float rawSensitivity)
        {
            // The resulting scale multiplies both mouse and touch look deltas.
            _userLookScale = UserSettings.CameraSensitivityToScale(rawSensitivity);
        }

        protected override void OnUpdate()
        {
            SystemAPI.GetSingletonRW<BeginFixedStepSimulationEntityCommandBufferSystem.Singleton>().ValueRW
                .CreateCommandBuffer(World.Unmanaged);

            bool uiOpen = GameMenu.IsUiOverlayOpen;
            bool pointerOverUi = false;
            // Mobile skips this check; there, touches are checked against the UI per touch id in
            // GetMobileLookDelta.
            if (!_isMobile && EventSystem.current != null)
            {
                pointerOverUi = EventSystem.current.IsPointerOverGameObject();
            }

            // GetSingletonEntity requires exactly one entity with CommandTarget to exist.
            Entity commandTargetEntity = SystemAPI.GetSingletonEntity<CommandTarget>();

            foreach (var (fpCommands, localInputs, playerEntity) in SystemAPI
                         .Query<RefRW<FirstPersonPlayerCommands>, RefRW<LocalPlayerInputs>>()
                         .WithAll<GhostOwnerIsLocal>()
                         .WithEntityAccess())
            {
                bool jump = _inputActions.Player.Jump.WasPressedThisFrame();
                bool teleport = _inputActions.Player.Teleport.WasPressedThisFrame();
                bool leftClick = _inputActions.Player.ClickLeft.WasPressedThisFrame();
                bool leftClickRelease = _inputActions.Player.ClickLeft.WasCompletedThisFrame();
                bool rightClick = _inputActions.Player.ClickRight.WasPressedThisFrame();
                bool shiftClick = _inputActions.Player.Shift.WasPressedThisFrame();
                bool shiftReleased = _inputActions.Player.Shift.WasCompletedThisFrame();

                // Caps the vector length at 1, so a diagonal of (1, 1), length about 1.414,
                // becomes about (0.707, 0.707) and diagonal movement is not faster.
                float2 moveInput = Vector2.ClampMagnitude(_inputActions.Player.Movement.ReadValue<Vector2>(), 1);
                float2 lookPitchYawDelta = float2.zero;
                if (!uiOpen)
                {
                    if (_isMobile)
                    {
                        lookPitchYawDelta += GetMobileLookDelta();
                    }
                    else if (!pointerOverUi)
                    {
                        Vector2 mouseLook = _inputActions.Player.MouseLook.ReadValue<Vector2>();
                        // Example: a mouse delta of (10, -4) pixels with a user scale of 1 gives a
                        // look delta of (1.5, -0.6).
                        float lookScale = PcLookSensitivity * _userLookScale;
                        lookPitchYawDelta += new float2(mouseLook.x * lookScale, mouseLook.y * lookScale);
                    }
                }

                fpCommands.ValueRW.MoveInput = moveInput;
                // Look is passed by reference to NetworkInputUtilities.AddInputDelta, unlike
                // movement, which is assigned directly.
                NetworkInputUtilities.AddInputDelta(ref fpCommands.ValueRW.LookYawPitchDegrees, lookPitchYawDelta);
                // These one-shot flags are cleared on every update before being set, so a press is
                // reported only in the update where it happened. ShiftHold is not cleared here.
                fpCommands.ValueRW.LeftClickPressed = default;
                fpCommands.ValueRW.LeftClickReleased = default;
                fpCommands.ValueRW.JumpPressed = default;
                fpCommands.ValueRW.TeleportPressed = default;
                if (jump)
                {
                    fpCommands.ValueRW.JumpPressed.Set();
                }

                // Hover is queried with the default CursorTriggerMode even while UI is open.
                CursorTriggerUtility.TryGetHover(EntityManager, playerEntity, default(CursorTriggerMode),
                    out Entity hoverTarget, out float hoverDistance);
                fpCommands.ValueRW.HoverTarget = hoverTarget;
                // Distance is forced to 0 when nothing is hovered, so a value from the hover query
                // is not sent with no target.
                fpCommands.ValueRW.HoverDistance = hoverTarget == Entity.Null ? 0f : hoverDistance;

                // Jump and teleport are set whether or not UI is open, unlike the clicks below.
                if (teleport)
                {
                    fpCommands.ValueRW.TeleportPressed.Set();
                }

                // Click / shift intents only while UI isn't capturing the input.
                if (!uiOpen)
                {
                    if (leftClick)
                    {
                        fpCommands.ValueRW.LeftClickPressed.Set();
                    }

                    if (leftClickRelease)
                    {
                        fpCommands.ValueRW.LeftClickReleased.Set();
                    }

                    if (rightClick)
                    {
                        // Right click is sent as a counter that rises by one per press, rather
                        // than as a flag.
                        localInputs.ValueRW.RightClickCounter++;
                    }

                    if (shiftClick)
                    {
                        // ShiftHold is latched true on press and false on release. A release that
                        // happens while uiOpen is true is not seen here, so the value stays true
                        // until a later release.
                        fpCommands.ValueRW.ShiftHold = true;
                    }

                    if (shiftReleased)
                    {
                        fpCommands.ValueRW.ShiftHold = false;
                    }
                }

                // The command target is set only while it is empty, and it points at the
                // controlled character rather than the player entity.
                if (EntityManager.GetComponentData<CommandTarget>(commandTargetEntity).targetEntity == Entity.Null)
                {
                    EntityManager.SetComponentData(commandTargetEntity, new CommandTarget
                    {
                        targetEntity = SystemAPI.GetComponentRO<FirstPersonPlayer>(playerEntity)
                            .ValueRO.ControlledCharacter
                    });
                }
            }
        }

        /// <summary>Finger drag on first touch whose press started on an empty screen spot (not on a UI element).</summary>
        private float2 GetMobileLookDelta()
        {
            var touchscreen = Touchscreen.current;
            if (touchscreen == null)
            {
                // No touchscreen means no look input, and the tracking state is left unchanged.
                return float2.zero;
            }

            float2 delta = float2.zero;
            var touches = touchscreen.touches;
            // All touch slots are scanned, but only the one matching _rotateTouchId adds to the
            // delta.
            for (var i = 0; i < touches.Count; i++)
            {
                TouchControl touchControl = touches[i];
                TouchPhase phase = touchControl.phase.ReadValue();
                int id = touchControl.touchId.ReadValue();
                Vector2 pos = touchControl.position.ReadValue();

                // A slot that is no longer pressed frees the tracking if it held the tracked id.
                if (!touchControl.press.isPressed)
                {
                    if (_rotateTouchId == id)
                    {
                        _rotateTouchId = -1;
                    }

                    continue;
                }

                if (phase == TouchPhase.Began)
                {
                    // A touch is claimed only when none is tracked and the press did not start
                    // over UI; touches that begin while another is tracked are ignored.
                    if (_rotateTouchId == -1 &&
                         (EventSystem.current == null ||
                         !EventSystem.current.IsPointerOverGameObject(id)))
                    {
                        _rotateTouchId = id;
                        _prevRotatePos = pos;
                    }
                    continue;
                }

                // Stationary is included and simply adds zero. Example: previous (100, 200), now
                // (110, 195), user scale 1 gives d = (10, -5) and a delta of (1.5, -0.75).
                if ((phase == TouchPhase.Moved || phase == TouchPhase.Stationary) && _rotateTouchId == id)
                {
                    Vector2 d = pos - _prevRotatePos;
                    _prevRotatePos = pos;
                    delta.x += d.x * MobileLookSensitivityMultiplier * _userLookScale;
                    delta.y += d.y * MobileLookSensitivityMultiplier * _userLookScale;
                    continue;
                }

                // Ending or cancelling the tracked touch frees the slot for the next touch that
                // begins on empty screen.
                if ((phase == TouchPhase.Ended || phase == TouchPhase.Canceled) && _rotateTouchId == id)
                {
                    _rotateTouchId = -1;
                }
            }

            // Only the tracked touch contributes, so a second finger never adds look movement.
            return delta;
        }
    }
}
