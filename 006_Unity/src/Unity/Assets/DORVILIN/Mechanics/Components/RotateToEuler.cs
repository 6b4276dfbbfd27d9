/*
 * Enableable ECS component data holding target Euler angles, a per-axis float3 threshold and a
 * scalar speed.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct RotateToEuler: IComponentData, IEnableableComponent, ITransformMotionComponent
    {
        public float3 TargetEuler;
        public float3 Threshold;
        public float  Speed;
    }
}
