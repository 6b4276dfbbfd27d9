using DORVILIN.Mechanics.Components;
using Unity.Entities;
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
    }
}
