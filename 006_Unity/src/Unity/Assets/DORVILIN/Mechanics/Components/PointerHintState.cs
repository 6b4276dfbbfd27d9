/*
 * Enableable component data for the client world only, holding a fixed-capacity string and a
 * two-dimensional offset.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct(World = DORVILINComponentWorld.Client)]
    public struct PointerHintState : IComponentData, IEnableableComponent
    {
        public FixedString128Bytes Text;
        public float2              Offset;
    }
}
