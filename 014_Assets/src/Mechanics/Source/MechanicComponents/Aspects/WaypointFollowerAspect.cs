/*
 * Moves an entity along a buffer of waypoints at the follower's speed, advancing the shared
 * waypoint index each time a waypoint is reached within the follower's reach distance, and at the
 * end either disables the follower or loops back to the first waypoint.
 */
using DORVILIN.Mechanics.Components;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace DORVILIN.Aspects
{
    public readonly partial struct WaypointFollowerAspect : IAspect
    {
        public readonly RefRW<WaypointFollower> Follower;
        public readonly RefRW<LocalTransform> Transform;
        public readonly RefRW<WaypointIndex> WaypointIndexer;
        public readonly EnabledRefRW<WaypointFollower> FollowerEnabled;
        public readonly DynamicBuffer<WaypointBuffer> Waypoints;

        public void Move(float deltaTime)
        {
            ref var index = ref WaypointIndexer.ValueRW;
            // With no waypoints, or an index already past the end, the entity stays put.
            if (Waypoints.Length == 0 || index.CurrentWaypointIndex >= Waypoints.Length) return;
            var target = Waypoints[index.CurrentWaypointIndex].Position;
            index.CurrentPos = target;
            ref var t = ref Transform.ValueRW;
            var offset = target - t.Position;
            var distance = math.length(offset);
            var step = Follower.ValueRO.MovementSpeed * deltaTime;
            // Clamps to the target when this frame's step would overshoot, for example speed 5 at
            // a frame time of 0.1 gives a step of 0.5, so a target 0.3 away is reached exactly;
            // this also avoids dividing by a zero distance.
            t.Position = step >= distance ? target : t.Position + offset / distance * step;
            if (math.distance(t.Position, target) > Follower.ValueRO.WaypointReachedDistance) return;
            // Increments before comparing, so the end is detected only after the last waypoint is
            // reached.
            if (++index.CurrentWaypointIndex < Waypoints.Length) return;
            if (Follower.ValueRO.ShoodStopOnEnd) FollowerEnabled.ValueRW = false;
            else index.CurrentWaypointIndex = 0;
        }
    }
}
