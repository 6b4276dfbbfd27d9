/*
 * Declares the replicated first-person player and character components: the player's identity and
 * link to its character, per-tick input commands, look angles, control state, server hit markers,
 * a spawn hold timer and a chat RPC. Only GhostField members travel with ghost snapshots; other
 * fields stay local to each world.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace DORVILIN.Components
{
    [GhostComponent]
    public struct FirstPersonPlayer : IComponentData
    {
        [GhostField] public FixedString32Bytes UserName;
        [GhostField] public FixedString32Bytes CustomizationColor;
        [GhostField] public Entity ControlledCharacter;
    }

    /// <summary>
    /// As an input component, Netcode buffers it per tick on the owning client and sends it to the
    /// server.
    /// </summary>
    public struct FirstPersonPlayerCommands : IInputComponentData
    {
        [GhostField] public float2 MoveInput;
        [GhostField] public float2 LookYawPitchDegrees;
        /// <summary>
        /// InputEvent records presses as counts, so a press made between simulation ticks is not
        /// lost.
        /// </summary>
        [GhostField] public InputEvent JumpPressed;
        [GhostField] public InputEvent LeftClickPressed;
        [GhostField] public InputEvent LeftClickReleased;
        [GhostField] public InputEvent TeleportPressed;
        [GhostField] public Entity HoverTarget;
        [GhostField] public float HoverDistance;
        [GhostField] public bool ShiftHold;
    }

    /// <summary>
    /// Sent only to clients that predict this ghost.
    /// </summary>
    [GhostComponent(SendTypeOptimization = GhostSendType.OnlyPredictedClients)]
    public struct FirstPersonPlayerNetworkInput : IComponentData
    {
        [GhostField] public float2 LastProcessedLookYawPitchDegrees;
    }

    [GhostComponent]
    public struct OwningPlayer : IComponentData
    {
        [GhostField] public Entity Entity;
    }

    [GhostComponent]
    public struct FirstPersonCharacterComponent : IComponentData
    {
        public float MinViewAngle;
        public float MaxViewAngle;
        public Entity ViewEntity;
        /// <summary>
        /// Sent in thousandths of a degree; interpolated clients smooth it and extrapolate past the
        /// last snapshot.
        /// </summary>
        [GhostField(Quantization = 1000, Smoothing = SmoothingAction.InterpolateAndExtrapolate)] public float CharacterYDegrees;
        [GhostField(Quantization = 1000, Smoothing = SmoothingAction.InterpolateAndExtrapolate)] public float ViewPitchDegrees;
        public quaternion ViewLocalRotation;
    }

    [GhostComponent]
    public struct FirstPersonCharacterControl : IComponentData
    {
        public float3 MoveVector;
        public float2 MoveInput;
        public float2 LookYawPitchDegreesDelta;
        public bool Jump;
        public bool GroundShiftHold;
        [GhostField] public byte OnGround;
        [GhostField] public NetworkTick JumpStart;
    }

    [GhostComponent]
    public struct ServerHitMarker : IComponentData
    {
        [GhostField] public Entity Victim;
        [GhostField(Quantization = 1000)] public float3 HitPoint;
        /// <summary>
        /// HitNormal, AppliedClientTick and isAproved carry no GhostField, so they are never
        /// replicated.
        /// </summary>
        public float3 HitNormal;
        [GhostField] public NetworkTick ServerHitTick;
        public NetworkTick AppliedClientTick;
        public bool isAproved;
    }

    /// <summary>
    /// GhostEnabledBit replicates only the enabled state; Elapsed is not sent.
    /// </summary>
    [GhostComponent, GhostEnabledBit]
    public struct SpawnHold : IComponentData, IEnableableComponent
    {
        public float Elapsed;
    }

    public struct PlayerChatRpc : IRpcCommand
    {
        public int SenderNetworkId;
        public FixedString64Bytes Nickname;
        public FixedString512Bytes Message;
    }
}
