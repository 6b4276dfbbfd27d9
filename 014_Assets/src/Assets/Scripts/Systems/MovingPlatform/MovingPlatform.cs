/*
 * ECS data for a rotating platform: its turn speed and current rotation.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Core.Components
{
    public struct MovingPlatform : IComponentData
    {
        public float moveSpeedRotation;
        public quaternion CurrentRotation;
    }
}
