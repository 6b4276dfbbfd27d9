/*
 * Each update copies the Vector of every MovingPlatformController entity that also has RaycastData
 * into the MovingPlatformSingletone and sets its need flag.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components.Network;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct PlatformControllerServerSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Both requirements hold OnUpdate back until a controller and the singleton exist, so
            // GetSingletonRW below has an entity to read.
            state.RequireForUpdate<MovingPlatformController>();
            state.RequireForUpdate<MovingPlatformSingletone>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var singleTon = SystemAPI.GetSingletonRW<MovingPlatformSingletone>();
            foreach (var movingData in SystemAPI.Query<RefRO<MovingPlatformController>>().WithAll<RaycastData>())
            {
                // With several matching entities each one overwrites the previous, so the last one
                // iterated wins.
                singleTon.ValueRW.Vector = movingData.ValueRO.Vector;
                singleTon.ValueRW.need = true;
                Debug.Log("WTFFFFF");
            }
        }
    }
}
