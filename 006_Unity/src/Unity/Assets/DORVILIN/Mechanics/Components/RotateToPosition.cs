/*
 * Enableable ECS component data holding a target position, a rotation speed and two bool flags,
 * SmoothRotation and ShoodStopOnRotationComplete.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct RotateToPosition : IComponentData, IEnableableComponent, ITransformMotionComponent
    {
        public float3 TargetPos;
        public float RotationSpeed;
        public bool SmoothRotation;
        public bool ShoodStopOnRotationComplete;
    }
}
