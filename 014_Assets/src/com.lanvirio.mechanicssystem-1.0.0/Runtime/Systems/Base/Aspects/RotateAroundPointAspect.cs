using Unity.Entities;
using Unity.Transforms;
using DORVILIN.Mechanics.Components;

namespace DORVILIN.Aspects
{
    public readonly partial struct RotateAroundPointAspect : IAspect
    {
        public readonly RefRW<LocalTransform> Transform;
        public readonly RefRW<RotateAroundPoint> RotateAroundPoint;
    }
}
