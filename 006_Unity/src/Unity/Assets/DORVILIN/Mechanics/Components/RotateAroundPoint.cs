/*
 * Enableable ECS component data holding a center point, an axis, a radius, a speed and an angle,
 * all as plain values.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct RotateAroundPoint : IComponentData, IEnableableComponent, ITransformMotionComponent
    {
        public float3 CenterPoint;
        public float3 Axis;
        public float  Radius;
        public float  Speed;
        public float  Angle;
    }
}
