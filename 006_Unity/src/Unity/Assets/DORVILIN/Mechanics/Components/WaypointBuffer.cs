/*
 * Dynamic buffer element storing one float3 position per entry; the field has no GhostField
 * attribute.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct WaypointBuffer : IBufferElementData, ITransformMotionComponent
    {
        public float3 Position;
    }
}
