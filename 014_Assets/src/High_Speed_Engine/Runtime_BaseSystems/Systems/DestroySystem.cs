/*
 * Destroys every entity that has DestroyEntity by queueing its destruction into the
 * end-of-simulation command buffer, so removal happens when that buffer plays back after the rest
 * of this frame's simulation.
 */
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Core.Systems
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public partial struct DestroySystem : ISystem
    {
        EntityQuery quere;


        public void OnCreate(ref SystemState state)
        {
            // OnUpdate is skipped in frames that have no DestroyEntity entity.
            state.RequireForUpdate<DestroyEntity>();
            quere = SystemAPI.QueryBuilder().WithAll<DestroyEntity>().Build();
        }


        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var commandBuffer = SystemAPI.GetSingletonRW<EndSimulationEntityCommandBufferSystem.Singleton>()
                .ValueRW
                .CreateCommandBuffer(state.WorldUnmanaged);

            // A Temp copy of the matching entities, which is released automatically at the end of
            // the frame.
            var entityArray = quere.ToEntityArray(Unity.Collections.Allocator.Temp);

            foreach (var entity in entityArray)
                commandBuffer.DestroyEntity(entity);
        }
    }
}
