/*
 * ECS component data holding a bounds box, given as center and extents, plus a scalar surface
 * offset.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct PickUpSettings : IComponentData, ITransformMotionComponent
    {
        public float3 BoundsCenter;
        public float3 BoundsExtents;
        public float  SurfaceOffset;
    }
}
