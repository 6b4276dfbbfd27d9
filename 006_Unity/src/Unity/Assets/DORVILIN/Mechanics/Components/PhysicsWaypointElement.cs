/*
 * Dynamic buffer element holding one float3 position per entry; Netcode replicates Position
 * because it is a GhostField.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct PhysicsWaypointElement : IBufferElementData, IPhysicsMotionComponent
    {
        [GhostField]
        public float3 Position;
    }
}
