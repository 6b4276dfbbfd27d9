/*
 * Pulls grabbed physics bodies toward a point on a player's ray with a damped spring, before the
 * physics step runs. Each predicted body with RaycastConstantData stores the entity holding it.
 * Every frame the job reads that holder's inputs and ray data, releases the body when the left
 * button is no longer held, and otherwise nudges its linear velocity.
 */
using Unity.Jobs;
using Unity.Entities;
using Unity.Burst;
using Unity.NetCode;
using Unity.Physics;
using Unity.Collections;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Physics.Systems;
using DORVILIN.Components;
using DORVILIN.Core.Components;


namespace DORVILIN.Core.Systems
{
    [BurstCompile]
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateBefore(typeof(PhysicsInitializeGroup))]
    public partial struct PhysicsDragSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Without a PhysDragger entity and a RaycastData singleton present, OnUpdate is
            // skipped entirely.
            state.RequireForUpdate<PhysDragger>();
            state.RequireForUpdate<RaycastData>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            var ecb = SystemAPI.GetSingleton<BeginFixedStepSimulationEntityCommandBufferSystem.Singleton>()
                    .CreateCommandBuffer(state.WorldUnmanaged);

            state.Dependency = new PhysDragJob()
            {
                DeltaTime = deltaTime,

                Player = SystemAPI.GetComponentLookup<LocalPlayerInputs>(true),
                HitMarker = SystemAPI.GetComponentLookup<RayData>(true),

                EcbParallel = ecb.AsParallelWriter(),
            }.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(PredictedGhost), typeof(Simulate), typeof(RaycastConstantData))]
        private partial struct PhysDragJob : IJobEntity
        {
            [ReadOnly] public float DeltaTime;

            [ReadOnly] public ComponentLookup<LocalPlayerInputs> Player;
            [ReadOnly] public ComponentLookup<RayData> HitMarker;

            [WriteOnly] public EntityCommandBuffer.ParallelWriter EcbParallel;

            private void Execute([ChunkIndexInQuery] int index, Entity entity,
                in LocalTransform localTransform,
                ref RaycastConstantData rayHold,
                in PhysDragger dragger,
                ref PhysicsVelocity velocity)
            {
                // Bodies with no holder, or whose holder has no LocalPlayerInputs, are left
                // untouched.
                if (rayHold.entity == Entity.Null || !Player.TryGetComponent(rayHold.entity, out var player)) return;

                if (!player.isLeftClickHold)
                {
                    // Clearing the holder on release makes later frames exit at the first check
                    // until something assigns a new holder.
                    rayHold.entity = Entity.Null;
                    return;
                }

                if (!HitMarker.TryGetComponent(rayHold.entity, out var hit)) return;

                // The target sits one fifteenth of the way from ray origin to hit point: origin
                // (0,0,0) and hit (15,0,0) give target (1,0,0).
                float3 totalForce =
                    ((hit.RayOrigin + (hit.RayPoint - hit.RayOrigin) / 15f) - localTransform.Position)
                    * dragger.SpringForce;

                float3 dragForce = -velocity.Linear * dragger.Damping;
                // The force is applied straight to velocity over DeltaTime, with no division by
                // mass.
                velocity.Linear += (totalForce + dragForce) * DeltaTime;
            }
        }
    }
}
