/*
 * Netcode replicates Vector as a ghost field; the need flag has no GhostField attribute and is not
 * replicated.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using DORVILIN.Editor.Attributes;

namespace DORVILIN.Core.Components
{
    [GhostComponent]
    public struct MovingPlatformSingletone : IComponentData
    {
        [GhostField]
        public float3 Vector;
        public bool need;
       
    }
}
