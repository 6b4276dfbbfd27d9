/*
 * Gives systems write access to an entity's LocalTransform and read-only access to its
 * RotateToPosition data.
 */
using DORVILIN.Mechanics.Components;
using Unity.Entities;
using Unity.Transforms;

namespace DORVILIN.Aspects
{
    public readonly partial struct RotateToPositionAspect : IAspect
    {
        public readonly RefRW<LocalTransform> Transform;
        public readonly RefRO<RotateToPosition> RotateTo;
    }
}
