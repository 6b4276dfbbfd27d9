using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using DORVILIN.Editor.Attributes.Components;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct WaypointBuffer : IBufferElementData, ITransformMotionComponent
    {
        public float3 Position;
    }
}
