/*
 * ECS component data that pairs a target Entity reference with a float3 offset.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    public struct FollowTarget : IComponentData
    {
        public float3 Offset;
        public Entity TargetEntity;
    }
}
