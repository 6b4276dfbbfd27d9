/*
 * Bundles an entity's writable LocalTransform with its read-only RotateAroundAxis settings, so one
 * call can turn the transform each frame by delta time.
 */
using Unity.Entities;
using Unity.Transforms;
using DORVILIN.Mechanics.Components;

namespace DORVILIN.Aspects
{
    public readonly partial struct RotateAroundAxisAspect : IAspect
    {
        public readonly RefRW<LocalTransform> Transform;
        public readonly RefRO<RotateAroundAxis> AxisRotate;

        public void Rotate(float deltaTime) => Transform.ValueRW.TwinLocalRotationAroundAxis(AxisRotate.ValueRO, deltaTime);
    }
}
