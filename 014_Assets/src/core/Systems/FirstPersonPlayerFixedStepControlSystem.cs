/*
 * Each predicted fixed step, this turns every player's network commands into movement and jump
 * state on the character that player controls, and moves that character to a respawn point when a
 * teleport command is set. OnUpdate reads the server tick and the optional respawn point singleton
 * once, then schedules one job over players that carry the Simulate tag. Inside Execute the
 * teleport runs first, so the movement step then reads the rotation that the teleport has just
 * written.
 */
using DORVILIN.Components;
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using Unity.CharacterController;

namespace DORVILIN.Systems
{
    [UpdateInGroup(typeof(PredictedFixedStepSimulationSystemGroup), OrderFirst = true)]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    [BurstCompile]
    public partial struct FirstPersonPlayerFixedStepControlSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system stays idle until network time exists and at least one entity has both a
            // player and its commands.
            state.RequireForUpdate<NetworkTime>();
            state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<FirstPersonPlayer, FirstPersonPlayerCommands>().Build());
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var networkTime = SystemAPI.GetSingleton<NetworkTime>();
            // When no respawn point exists, respawnPoint holds its default value, and
            // HasRespawnPoint keeps the job from using it.
            var hasRespawnPoint = SystemAPI.TryGetSingleton<RespawnPoint>(out var respawnPoint);

            var job = new FirstPersonPlayerFixedStepControlJob
            {
                ServerTick = networkTime.ServerTick,
                HasRespawnPoint = hasRespawnPoint,
                RespawnPoint = respawnPoint,

                LocalTransformLookup = SystemAPI.GetComponentLookup<LocalTransform>(),
                CharacterBodyLookup = SystemAPI.GetComponentLookup<KinematicCharacterBody>(),
                CharacterInterpolationLookup = SystemAPI.GetComponentLookup<CharacterInterpolation>(),
                CharacterControlLookup = SystemAPI.GetComponentLookup<FirstPersonCharacterControl>(),
            };
            // Schedule runs the job on a single thread, so it can write through lookups to the
            // controlled characters, which are entities other than the one being iterated.
            state.Dependency = job.Schedule(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(Simulate))]
        public partial struct FirstPersonPlayerFixedStepControlJob : IJobEntity
        {
            [ReadOnly] public NetworkTick ServerTick;
            [ReadOnly] public bool HasRespawnPoint;
            [ReadOnly] public RespawnPoint RespawnPoint;

            public ComponentLookup<LocalTransform> LocalTransformLookup;
            public ComponentLookup<KinematicCharacterBody> CharacterBodyLookup;
            public ComponentLookup<CharacterInterpolation> CharacterInterpolationLookup;
            public ComponentLookup<FirstPersonCharacterControl> CharacterControlLookup;
            
            void Execute(
                in FirstPersonPlayerCommands playerCommands,
                in FirstPersonPlayer player)
            {
                var teleportInput = playerCommands.TeleportPressed;
                // Respawn indexes LocalTransformLookup directly, so this check must pass before it
                // is called.
                if (teleportInput.IsSet && LocalTransformLookup.HasComponent(player.ControlledCharacter))
                {
                    Respawn(player.ControlledCharacter);
                }

                if (CharacterControlLookup.HasComponent(player.ControlledCharacter))
                {
                    var characterControl = CharacterControlLookup[player.ControlledCharacter];
                    // Indexing here expects a character that has control data to also have a
                    // LocalTransform.
                    var rotation = LocalTransformLookup[player.ControlledCharacter].Rotation;
                    // Rotating the +z axis gives the character's facing, so MoveInput.y moves
                    // along it and MoveInput.x moves sideways.
                    float3 up = math.mul(rotation, math.forward());
                    float3 right = math.mul(rotation, math.right());

                    characterControl.MoveVector = (playerCommands.MoveInput.y * up + playerCommands.MoveInput.x * right);
                    // Diagonal input is capped at length 1: with identity rotation, input (1,1)
                    // gives (1,0,1), about 1.414 long, which becomes about (0.707,0,0.707).
                    characterControl.MoveVector = MathUtilities.ClampToMaxLength(characterControl.MoveVector, 1f);


                    characterControl.MoveInput = playerCommands.MoveInput;
                    var jumpInput = playerCommands.JumpPressed;
                    characterControl.Jump = jumpInput.IsSet;
                    characterControl.GroundShiftHold = playerCommands.ShiftHold;

                    // On the ground, JumpStart is cleared every step and set to the current tick
                    // only when jump is pressed. In the air it keeps its last value, so it records
                    // the tick the jump began.
                    if (characterControl.OnGround > 0)
                    {
                        characterControl.JumpStart = NetworkTick.Invalid;

                        if (characterControl.Jump)
                        {
                            characterControl.JumpStart = ServerTick;
                        }
                    }

                    CharacterControlLookup[player.ControlledCharacter] = characterControl;
                }
            }

            void Respawn(Entity character)
            {
                var characterTransform = LocalTransformLookup[character];
                // With no respawn point the character goes to the origin and keeps its current
                // rotation.
                characterTransform.Position = HasRespawnPoint ? RespawnPoint.Position : float3.zero;
                if (HasRespawnPoint)
                {
                    characterTransform.Rotation = RespawnPoint.Rotation;
                }
                LocalTransformLookup[character] = characterTransform;

                if (CharacterBodyLookup.HasComponent(character))
                {
                    var body = CharacterBodyLookup[character];
                    // Clearing the velocity stops the character from carrying its old momentum to
                    // the new spot.
                    body.RelativeVelocity = float3.zero;
                    CharacterBodyLookup[character] = body;
                }

                if (CharacterInterpolationLookup.HasComponent(character))
                {
                    var interpolation = CharacterInterpolationLookup[character];
                    // This stops the rendered position from blending between the old and new
                    // locations.
                    interpolation.SkipNextInterpolation();
                    CharacterInterpolationLookup[character] = interpolation;
                }
            }
        }
    }
}
