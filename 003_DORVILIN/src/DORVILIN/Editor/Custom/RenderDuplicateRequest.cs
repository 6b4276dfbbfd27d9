/*
 * Two buffer element types: one holds a start position and an overlay flag, and the other holds an
 * entity reference.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Components
{
    public struct RenderDuplicateRequest : IBufferElementData
    {
        public float3 InitPostion;
        public bool IsOverlay;
    }

    public struct RenderableDuplicateReference : IBufferElementData
    {
        public Entity Dublicate;
    }
}
