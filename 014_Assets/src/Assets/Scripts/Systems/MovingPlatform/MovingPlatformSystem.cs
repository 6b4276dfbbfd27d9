/*
 * Each frame, before the physics step, overwrites the linear and angular velocity of every
 * simulated entity that has the platform, velocity, mass and transform components, so the physics
 * step then moves the platform using those values.
 */
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using static Unity.Mathematics.math;

namespace DORVILIN.Systems
{
    [UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
    public partial struct MovingPlatformSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var platform in SystemAPI.Query<RefRW<MovingPlatform>, RefRW<PhysicsVelocity>, RefRW<MovingPlatformSingletone>, PhysicsMass, LocalTransform>().WithAll<Simulate>().WithEntityAccess())
            {
                var (mover, velocity, singletone, mass, localTransform, entity) = platform;
                var platformRot = localTransform.Rotation;
                // The inverse of the platform's current rotation turns both velocities below into
                // the platform's own frame instead of world axes.
                var platformRotInv = inverse(platformRot);

                var platformVelocity = math.mul(quaternion.RotateY(mover.ValueRO.moveSpeedRotation * SystemAPI.Time.DeltaTime), LocalTransform.Identity.Position);

                velocity.ValueRW.Linear = math.rotate(platformRotInv, platformVelocity);
                // Spins about the forward axis of the stored CurrentRotation, scaled by
                // moveSpeedRotation, so doubling that speed doubles the spin rate.
                velocity.ValueRW.Angular = math.rotate(platformRotInv, math.forward(mover.ValueRO.CurrentRotation)) * mover.ValueRO.moveSpeedRotation;
            }
        }
    }
}
