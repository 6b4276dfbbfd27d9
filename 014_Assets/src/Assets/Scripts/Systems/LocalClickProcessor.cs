/*
 * Keeps a held left-button flag on local player entities in step with per-tick press and release
 * events. A press sets the flag, a release clears it, and a tick with neither leaves it as it was.
 * The flag therefore spans every tick between the two edges.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Systems
{
    /// <summary>
    /// Transfers gameplay <see cref="DORVILIN.Components.FirstPersonPlayerCommands"/> click inputs onto the
    /// <see cref="LocalPlayerInputs"/> slot, guarded by <c>NetworkTime.IsFirstTimeFullyPredictingTick</c>
    /// so that re-predicted ticks do not consume the same press/release edges more than once.
    /// </summary>
    [BurstCompile]
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    public partial struct LocalClickProcessor : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // The system only runs while some entity carries the gameplay commands, the local
            // input slot and Simulate together.
            EntityQuery query = SystemAPI.QueryBuilder()
                                         .WithAll<Simulate, DORVILIN.Components.FirstPersonPlayerCommands, LocalPlayerInputs>().Build();
            state.RequireForUpdate(query);
            // OnUpdate reads NetworkTime through GetSingleton, which needs exactly one such entity
            // to exist.
            state.RequireForUpdate<NetworkTime>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // A rolled-back tick returns here, so the flag keeps whatever the first full
            // prediction of that tick set.
            if (!SystemAPI.GetSingleton<NetworkTime>().IsFirstTimeFullyPredictingTick)
                return;

            foreach ((RefRW<LocalPlayerInputs> localInput,
                      RefRO<FirstPersonPlayerCommands> gameplayCmd)
                in SystemAPI.Query<RefRW<LocalPlayerInputs>, RefRO<FirstPersonPlayerCommands>>()
                            .WithAll<Simulate>())
            {
                if (gameplayCmd.ValueRO.LeftClickPressed.IsSet)
                    localInput.ValueRW.isLeftClickHold = true;
                // Release is checked after press, so if both are set in one tick the flag ends
                // false.
                if (gameplayCmd.ValueRO.LeftClickReleased.IsSet)
                    localInput.ValueRW.isLeftClickHold = false;
            }
        }
    }
}
