/*
 * Two predicted NetCode systems drive first-person characters in both server and client simulation
 * worlds. In the fixed-step predicted group, the physics system builds a processor for each
 * simulated character that has no SpawnHold and runs its PhysicsUpdate. Afterwards, in the
 * variable-rate predicted group, the variable system turns each player's look command into a
 * delta, stores it on the controlled character's control, and runs the processor's VariableUpdate.
 * Each system keeps its own update contexts, and each context is refreshed at the start of every
 * OnUpdate before any character is processed.
 */
using DORVILIN.Components;
using DORVILIN.Utilities.Network;
using Unity.CharacterController;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace DORVILIN.Systems
{
    // Moves each character by its control (after FirstPersonPlayerFixedStepControlSystem wrote it); held characters (SpawnHold) wait.
    [UpdateInGroup(typeof(PredictedFixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(FirstPersonPlayerFixedStepControlSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    public partial struct FirstPersonCharacterPhysicsUpdateSystem : ISystem
    {
        /// <summary>
        /// A per-system context passed by reference to every processor in an update. OnSystemUpdate
        /// must refresh it before the loop.
        /// </summary>
        FirstPersonCharacterUpdateContext _context;
        KinematicCharacterUpdateContext _baseContext;

        public void OnCreate(ref SystemState state)
        {
            // Every update reads PhysicsWorldSingleton, so the system waits until physics has
            // created it.
            state.RequireForUpdate<PhysicsWorldSingleton>();
            // Nothing runs until at least one entity has all three character components.
            state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<KinematicCharacterBody, FirstPersonCharacterComponent, FirstPersonCharacterControl>().Build());
            _context.OnSystemCreate(ref state);
            _baseContext.OnSystemCreate(ref state);
        }

        public void OnUpdate(ref SystemState state)
        {
            _context.OnSystemUpdate(ref state);
            // Time and the physics world go into the base context that the character controller
            // uses for its casts and its delta time.
            _baseContext.OnSystemUpdate(ref state, SystemAPI.Time, SystemAPI.GetSingleton<PhysicsWorldSingleton>());
            foreach (var (transform, body, component, control, entity) in SystemAPI.Query<RefRW<LocalTransform>, RefRW<KinematicCharacterBody>, RefRW<FirstPersonCharacterComponent>, RefRW<FirstPersonCharacterControl>>()
                         .WithAll<Simulate>().WithNone<SpawnHold>().WithEntityAccess())
                FirstPersonCharacterProcessor.For(entity, transform, body, component, control).PhysicsUpdate(ref _context, ref _baseContext);
        }
    }

    // Turns each player's look input since the last tick into the character's yaw and view pitch.
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(PredictedFixedStepSimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    public partial struct FirstPersonCharacterVariableUpdateSystem : ISystem
    {
        FirstPersonCharacterUpdateContext _context;
        KinematicCharacterUpdateContext _baseContext;

        public void OnCreate(ref SystemState state)
        {
            // Needs player entities; each character is reached only through the player's
            // ControlledCharacter.
            state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<FirstPersonPlayer, FirstPersonPlayerCommands, FirstPersonPlayerNetworkInput>().Build());
            _context.OnSystemCreate(ref state);
        }

        public void OnUpdate(ref SystemState state)
        {
            _context.OnSystemUpdate(ref state);
            foreach (var (commands, networkInput, player) in SystemAPI.Query<RefRO<FirstPersonPlayerCommands>, RefRW<FirstPersonPlayerNetworkInput>, RefRO<FirstPersonPlayer>>().WithAll<Simulate>())
            {
                var character = player.ValueRO.ControlledCharacter;
                // The delta is computed against the value stored on the previous tick, and that
                // stored value is then replaced with the current command value, so each change is
                // consumed once.
                var delta = NetworkInputUtilities.GetInputDelta(commands.ValueRO.LookYawPitchDegrees, networkInput.ValueRO.LastProcessedLookYawPitchDegrees);
                networkInput.ValueRW.LastProcessedLookYawPitchDegrees = commands.ValueRO.LookYawPitchDegrees;
                // The last processed value was already updated above this check. Input for a
                // player whose character lacks these components is therefore still consumed and is
                // not applied later.
                if (!SystemAPI.HasComponent<FirstPersonCharacterControl>(character) || !SystemAPI.HasComponent<KinematicCharacterBody>(character))
                    continue;

                // The same control reference goes to the processor, so VariableUpdate reads the
                // delta written here.
                var control = SystemAPI.GetComponentRW<FirstPersonCharacterControl>(character);
                control.ValueRW.LookYawPitchDegreesDelta = delta;
                FirstPersonCharacterProcessor.For(character, SystemAPI.GetComponentRW<LocalTransform>(character), SystemAPI.GetComponentRW<KinematicCharacterBody>(character),
                    SystemAPI.GetComponentRW<FirstPersonCharacterComponent>(character), control).VariableUpdate(ref _context, ref _baseContext);
            }
        }
    }
}
