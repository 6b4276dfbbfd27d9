/*
 * Component storing a respawn position as a float3 and a rotation as a quaternion.
 */
using DORVILIN.Core.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using FormerlySerializedAsAttribute = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace DORVILIN.Core.Components
{
    public struct RespawnPoint : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
    }
}
