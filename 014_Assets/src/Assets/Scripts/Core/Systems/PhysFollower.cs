/*
 * PhysFollower holds a target entity, an offset, a speed cap and a move force; FollowEnable is an
 * empty tag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Components
{
    public struct PhysFollower : IComponentData
    {
        public Entity TargetEntity;
        public float3 Offset;
        public float MaxSpeed;
        public float MoveForce;
    }
}

namespace DORVILIN.Components.Transform
{
    public struct FollowEnable : IComponentData { }
}
