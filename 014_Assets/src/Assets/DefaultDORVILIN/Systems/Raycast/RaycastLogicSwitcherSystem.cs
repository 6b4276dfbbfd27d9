/*
 * Consumes raycast hits. For each entity whose RaycastData is enabled, it advances
 * MaterialSwitcherCounter by one and then disables RaycastData, so each hit counts once. Not
 * created automatically.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components.Network;
using Unity.Burst;
using Unity.Entities;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct RaycastLogicSwitcherSystem : ISystem
    {
        public void OnCreate(ref SystemState state) => state.RequireForUpdate<RaycastData>();

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var (counter, hit) in SystemAPI.Query<RefRW<MaterialSwitcherCounter>, EnabledRefRW<RaycastData>>())
            {
                if (!hit.ValueRO)
                    continue;
                // Wraps back to 1 after maxCount: with maxCount 3 the count goes 1, 2, 3, 1.
                counter.ValueRW.count = counter.ValueRO.count >= counter.ValueRO.maxCount ? 1 : counter.ValueRO.count + 1;
                hit.ValueRW = false;
            }
        }
    }
}
