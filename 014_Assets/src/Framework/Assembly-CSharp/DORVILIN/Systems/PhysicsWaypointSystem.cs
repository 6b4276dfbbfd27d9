/*
 * Moves physics bodies along a buffer of waypoint positions by setting each body's velocity toward
 * its current point at the follower's speed. OnUpdate runs only for physics world index 0 with a
 * positive delta time. It then chains three parallel jobs on the system dependency. MoveJob
 * computes velocity from the follower and its buffer. StopJob zeroes velocity where the follower
 * component is disabled, and MissingRouteJob zeroes it where a follower has no waypoint buffer.
 * The follower's Index carries route progress from one frame to the next.
 */
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace DORVILIN.Systems
{
    /// <summary>
    /// Физичексикое поведение движения между нодами, важно учитывать LENGTH между ними.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
    [BurstCompile]
    public partial struct PhysicsWaypointSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Updates are skipped until at least one follower and the physics world singleton
            // exist.
            state.RequireForUpdate<PhysicsWaypointFollower>();
            state.RequireForUpdate<PhysicsWorldSingleton>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var physicsWorld = SystemAPI.GetSingleton<PhysicsWorldSingleton>().PhysicsWorldIndex;
            // Only physics world index 0 is driven; any other index returns without scheduling
            // jobs.
            if (physicsWorld.Value != 0)
            {
                return;
            }

            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            // A zero delta would make invDeltaTime in MoveJob infinite, so the frame is skipped.
            if (deltaTime <= 0f)
            {
                return;
            }

            // Each job is scheduled after the previous one through state.Dependency, so they never
            // write the same velocities at once.
            state.Dependency = new MoveJob { DeltaTime = deltaTime }.ScheduleParallel(state.Dependency);
            state.Dependency = new StopJob().ScheduleParallel(state.Dependency);
            state.Dependency = new MissingRouteJob().ScheduleParallel(state.Dependency);
        }

        //Этот job выполняется ТОЛЬКО если follower ЕСТЬ, а waypoint НЕТ.
        [BurstCompile]
        [WithAll(typeof(Simulate), typeof(PhysicsWaypointFollower))]
        [WithNone(typeof(PhysicsWaypointElement))]
        private partial struct MissingRouteJob : IJobEntity
        {
            private void Execute(ref PhysicsVelocity velocity)
            {
                velocity = default;
            }
        }

        [BurstCompile]
        [WithAll(typeof(Simulate))]
        [WithDisabled(typeof(PhysicsWaypointFollower))]
        private partial struct StopJob : IJobEntity
        {
            private void Execute(ref PhysicsVelocity velocity)
            {
                velocity = default;
            }
        }

        [BurstCompile]
        [WithAll(typeof(Simulate))]
        private partial struct MoveJob : IJobEntity
        {
            public float DeltaTime;

            private void Execute(
                ref PhysicsWaypointFollower follower,
                ref PhysicsVelocity velocity,
                in PhysicsMass mass,
                in LocalTransform transform,
                in DynamicBuffer<PhysicsWaypointElement> points)
            {
                // Velocity is cleared first so that every early return below leaves the body at
                // rest.
                velocity = default;

                if (points.Length == 0 ||
                    follower.Speed <= 0f ||
                    !math.isfinite(follower.Speed) ||
                    !math.isfinite(follower.ReachedDistance) ||
                    follower.ReachedDistance < 0f)
                {
                    return;
                }

                if (follower.Index < 0)
                {
                    follower.Index = 0;
                }

                // The floor means a ReachedDistance of 0 still counts a point within 0.0001 units
                // as reached.
                var reachDistance = math.max(follower.ReachedDistance, 0.0001f);

                //Motion Interpolation для ровного пролета между нодами.
                for (var guard = 0; guard < points.Length; guard++)
                {
                    // The guard allows at most points.Length passes, so a looping route whose
                    // points are all within reach cannot spin forever; after that, velocity stays
                    // zero.
                    if (follower.Index >= points.Length)
                    {
                        if (!follower.Loop)
                        {
                            return;
                        }

                        follower.Index = 0;
                    }

                    var target = points[follower.Index].Position;
                    if (!math.all(math.isfinite(target)))
                    {
                        return;
                    }

                    var delta = target - transform.Position;
                    var distance = math.length(delta);
                    if (!math.isfinite(distance))
                    {
                        return;
                    }

                    // A reached point advances Index, and the next point is tried in the same
                    // frame.
                    if (distance <= reachDistance)
                    {
                        follower.Index += 1;
                        continue;
                    }

                    // Example: Speed 5 and DeltaTime 0.02 give a step of 0.1; if the point is only
                    // 0.05 away, the step is clamped to 0.05 so the body stops on the point
                    // instead of overshooting.
                    var moveDistance = math.min(follower.Speed * DeltaTime, distance);
                    // The target keeps the current rotation, so the requested motion differs only
                    // in position.
                    var next = new RigidTransform(transform.Rotation, transform.Position + delta * (moveDistance / distance));
                    var invDeltaTime = 1f / DeltaTime;

                    // The result is the velocity that brings the body from its current pose to
                    // next in one step, using its mass properties.
                    velocity = PhysicsVelocity.CalculateVelocityToTarget(
                        in mass,
                        in transform.Position,
                        in transform.Rotation,
                        in next,
                        invDeltaTime);
                    return;
                }
            }
        }
    }
}
