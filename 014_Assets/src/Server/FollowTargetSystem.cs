/*
 * Each predicted, simulated entity with a FollowTarget is snapped to its target's position plus an
 * offset on every prediction tick. When the target has no LocalTransform, the follower is tagged
 * with DestroyEntity through a command buffer instead.
 */
using DORVILIN.Components.Transform;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;

namespace DORVILIN.Core.Systems
{
    [BurstCompile]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    public partial struct FollowTargetSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system updates only while FollowTarget, FollowEnable and PredictedGhost
            // components all exist in the world.
            state.RequireForUpdate<FollowTarget>();
            state.RequireForUpdate<DORVILIN.Components.Transform.FollowEnable>();            
            state.RequireForUpdate<PredictedGhost>();            
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var beginSimECS = SystemAPI.GetSingletonRW<BeginSimulationEntityCommandBufferSystem.Singleton>();
            // The begin-simulation buffer plays these commands back at the start of the next
            // simulation update, so destroy tags never take effect mid-prediction.
            var ecb = beginSimECS.ValueRW.CreateCommandBuffer(state.WorldUnmanaged);

            var followJob = new FollowJob
            {
                Ecb = ecb,

                LocalTransformLookup = SystemAPI.GetComponentLookup<LocalTransform>(),
            };
            // Schedule runs the job on a single thread, so the lookup writes and the plain command
            // buffer need no parallel-safe variants.
            state.Dependency = followJob.Schedule(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(Simulate), typeof(PredictedGhost) )]
        partial struct FollowJob : IJobEntity
        {
            [ReadOnly] public float Time;

            public ComponentLookup<LocalTransform> LocalTransformLookup;

            public EntityCommandBuffer Ecb;

            private void Execute(Entity entity, in FollowTarget target)
            {
                // A target that is gone or lacks LocalTransform fails this lookup.
                if (!LocalTransformLookup.TryGetComponent(target.TargetEntity, out var t))
                {

                    Ecb.AddComponent<DestroyEntity>(entity);
                    return; 
                }

                // FromPosition resets rotation to identity and scale to 1. For example, a target
                // at (1,0,2) with offset (0,1,0) places the follower at (1,1,2).
                LocalTransformLookup[entity] = LocalTransform.FromPosition(t.Position + target.Offset);
            }
        }
    }
}
