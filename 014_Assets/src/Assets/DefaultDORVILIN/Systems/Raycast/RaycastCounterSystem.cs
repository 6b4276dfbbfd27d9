/*
 * Each update advances, for every entity with both RaycastData and MaterialSwitcherCounter, a
 * count that wraps back once it reaches maxCount.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components.Network;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct RaycastCounterSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            var query = SystemAPI.QueryBuilder()
                .WithAll<RaycastData, MaterialSwitcherCounter>()
                .Build();
            // OnUpdate runs only while at least one entity has both components.
            state.RequireForUpdate(query);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach(var (counter, entity) in SystemAPI.Query <RefRW<MaterialSwitcherCounter>>().WithAll<RaycastData>().WithEntityAccess())
            {
                // Resetting before the increment keeps count between 1 and maxCount after each
                // update: with maxCount 3 it goes 1, 2, 3, 1.
                if (counter.ValueRO.count >= counter.ValueRO.maxCount)
                {
                    counter.ValueRW.count = 0;
                }
                counter.ValueRW.count = counter.ValueRO.count + 1;
            }
        }
    }
}
