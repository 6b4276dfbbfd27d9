/*
 * Bundles an entity's LocalTransform with writable RotateAroundPoint state, so each Rotate call
 * moves the transform and then advances the stored angle.
 */
using Unity.Entities;
using Unity.Transforms;
using DORVILIN.Mechanics.Components;

namespace DORVILIN.Aspects
{
    public readonly partial struct RotateAroundPointAspect : IAspect
    {
        public readonly RefRW<LocalTransform> Transform;
        public readonly RefRW<RotateAroundPoint> RotateAroundPoint;

        public void Rotate(float deltaTime)
        {
            Transform.ValueRW.TwinRotationAroundPoint(RotateAroundPoint.ValueRO, deltaTime);
            // Added after positioning, so each frame uses the previous angle.
            RotateAroundPoint.ValueRW.Angle += RotateAroundPoint.ValueRO.Speed * deltaTime;
        }
    }
}
