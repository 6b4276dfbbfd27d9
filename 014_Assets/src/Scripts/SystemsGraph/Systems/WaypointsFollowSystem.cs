/*
 * Advances waypoint followers each frame by calling WaypointFollowerAspect.Move with the frame's
 * delta time. The count of entities having both WaypointFollower and WaypointIndex picks the path:
 * under ten are moved inline in a foreach, and ten or more are moved by a parallel IJobEntity
 * scheduled on the system's dependency chain.
 */
using DORVILIN.Aspects;
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.Systems.Transform
{
    [BurstCompile]
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    public partial struct WaypointsFollowSystem : ISystem, ISystemCompilerGenerated
    {
        private EntityQuery _waypointFollowerQuere;

        public void OnCreate(ref SystemState state)
        {
            _waypointFollowerQuere = SystemAPI.QueryBuilder().WithAll<WaypointFollower, WaypointIndex>().Build();
            // Skips OnUpdate entirely while no entity has both components.
            state.RequireForUpdate(_waypointFollowerQuere);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var dt = state.WorldUnmanaged.Time.DeltaTime;

            // Avoid using IJobEntity if we have a small amount of waypoint followers (it is too resource-consuming)
            if (_waypointFollowerQuere.CalculateEntityCount() < 10)
            {
                foreach (var follower in SystemAPI.Query<WaypointFollowerAspect>())
                {
                    follower.Move(dt);
                }
            }
            else
            {
                var job = new FollowJob
                {
                    DeltaTime = dt
                };
                // Storing the returned handle in state.Dependency makes later systems wait for
                // this job before touching the same components.
                state.Dependency = job.ScheduleParallel(state.Dependency);
            }
        }

        [BurstCompile]
        private partial struct FollowJob : IJobEntity
        {
            [ReadOnly] public float DeltaTime;

            public void Execute(WaypointFollowerAspect follower)
            {
                follower.Move(DeltaTime);
            }
        }
    }
}
