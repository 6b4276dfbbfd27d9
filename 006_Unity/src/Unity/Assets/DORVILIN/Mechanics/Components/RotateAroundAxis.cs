/*
 * Enableable ECS component data holding an axis and a speed; the [Serializable] attribute also
 * exposes it to Unity's serializer.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [Serializable]
    [DORVILINSerializableStruct]
    public struct RotateAroundAxis : IComponentData, IEnableableComponent, ITransformMotionComponent
    {
        public float3 Axis;
        public float  Speed;
    }
}
