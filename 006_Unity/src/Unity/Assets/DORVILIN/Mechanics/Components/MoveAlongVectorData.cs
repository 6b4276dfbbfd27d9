/*
 * ECS component data with a direction, speed, maximum distance and travelled distance. Its enabled
 * bit lets it be toggled per entity without adding or removing the component.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct MoveAlongVectorData : IComponentData, IEnableableComponent, ITransformMotionComponent
    {
        public float3 Direction;
        public float  Speed;
        public float  MaxDistance;
        public float  DistanceTraveled;
    }
}
