/*
 * Steers predicted, simulated physics bodies toward a target entity by adjusting their linear
 * velocity before physics initializes each step. OnUpdate first turns pending raycast results into
 * targets: it takes the ControlledCharacter of the ThirdPersonPlayer on the ray's source entity,
 * stores it as the follow target, and disables RaycastData. A parallel job then pulls each
 * follower toward its target position plus offset.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics.Systems;
using Unity.Physics;
using Unity.Transforms;
using DORVILIN.Core.Components;
using DORVILIN.Components;

namespace DORVILIN.Core.Systems
{

    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [BurstCompile]
    [UpdateBefore(typeof(PhysicsInitializeGroup))]
    public partial struct PhysFollowTargetSystem : ISystem
    {

        [BurstCompile]
        [WithAll(typeof(PredictedGhost), typeof(Simulate))]
        private partial struct PhysFollowJob : IJobEntity
        {
            [ReadOnly]
            public float DeltaTime;
            [ReadOnly]
            public ComponentLookup<LocalTransform> LocalTransformLookup;
            private void Execute(Entity entity,
                in PhysFollower follower,
                ref PhysicsVelocity velocity,
                in PhysicsMass mass)
            {
                // Followers with no target, or a target without LocalTransform, keep their
                // velocity unchanged.
                if (follower.TargetEntity == Entity.Null
                    || !LocalTransformLookup.TryGetComponent(follower.TargetEntity, out var transform))
                    return;
                float3 target = transform.Position;
                float3 origin = LocalTransformLookup[entity].Position;
                // normalizesafe yields zero when the follower is exactly at the target point, so
                // the body is braked instead of getting NaN.
                var dir = math.normalizesafe(target + follower.Offset - origin);

                var desireMoveVec = dir * follower.MaxSpeed;

                var desireVelocty = desireMoveVec - velocity.Linear;

                // Acts on the velocity error: MaxSpeed 5 along +x, current velocity 1, MoveForce
                // 2, InverseMass 0.5 gives (5-1)*2*0.5 = 4; with DeltaTime 0.02 velocity rises by
                // 0.08.
                var desiredForce = desireVelocty * follower.MoveForce * mass.InverseMass;

                velocity.Linear += desiredForce * DeltaTime;
            }
        }

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PhysFollower>();
            state.RequireForUpdate<DORVILIN.Components.Transform.FollowEnable>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var dt = state.WorldUnmanaged.Time.DeltaTime;
            foreach (var (itemFollower, itemRaycast, raycastEnable,entity) in SystemAPI.Query<RefRW<PhysFollower>, RefRO<RaycastData>, EnabledRefRW<RaycastData>>().WithEntityAccess())
            {
                itemFollower.ValueRW.TargetEntity = SystemAPI.GetComponentRO<ThirdPersonPlayer>(itemRaycast.ValueRO.EntityFrom).ValueRO.ControlledCharacter;
                // Disabling RaycastData consumes the hit, since the RefRO term only matches
                // enabled components.
                raycastEnable.ValueRW = false;
            }
            var job = new PhysFollowJob()
            {
                LocalTransformLookup = SystemAPI.GetComponentLookup<LocalTransform>(true),
                DeltaTime = dt,
            };
            // Each job instance writes only its own velocity; transforms are read-only, so
            // parallel lookups are allowed.
            state.Dependency = job.ScheduleParallel(state.Dependency);
        }

    }

}
