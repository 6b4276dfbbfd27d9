/*
 * Third-person character state as ECS components for Netcode for Entities: an orbit camera's yaw,
 * pitch and planar forward, the character's grounded flag and jump start tick, per-tick player
 * input, and grab state. Only fields marked GhostField are replicated.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

[GhostComponent]
public struct OrbitCamera : IComponentData
{
    [GhostField] public float Yaw;
    [GhostField] public float PitchAngle;
    [GhostField] public float3 PlanarForward;
}

[GhostComponent]
public struct ThirdPersonCharacterControl : IComponentData
{
    [GhostField] public byte OnGround;
    [GhostField] public NetworkTick JumpStart;
}

public struct ThirdPersonPlayerInputs : IInputComponentData
{
    [GhostField] public float2 MoveInput;
    [GhostField] public float2 CameraLookInput;
    /// <summary>
    /// Quantization 1000 keeps the zoom value to three decimal places when sent, so 0.12345 arrives
    /// as 0.123.
    /// </summary>
    [GhostField(Quantization = 1000)] public float CameraZoomInput;
    [GhostField] public bool ShiftHold;
    [GhostField] public InputEvent LeftClickPressed;
    [GhostField] public InputEvent LeftClickReleased;
    [GhostField] public InputEvent JumpPressed;
    [GhostField] public InputEvent TeleportPressed;
}

[GhostComponent]
public struct GrabberComponent : IComponentData
{
    [GhostField] public Entity grabbedEntity;
    /// <summary>
    /// Unlike grabbedEntity, these grab fields carry no GhostField, so each world keeps its own
    /// values.
    /// </summary>
    public Entity grabbedDuplicate;
    public Entity attachPoint;
    public float3 attachLocalOffset;
    public bool isGrabbing;
}
