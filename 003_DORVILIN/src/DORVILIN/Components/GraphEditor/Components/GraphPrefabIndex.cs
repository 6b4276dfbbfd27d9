/*
 * Component holding a single integer index for an entity.
 */
using Unity.Entities;

namespace DORVILIN.Mechanics.Components
{
    public struct GraphPrefabIndex : IComponentData
    {
        public int Value;
    }
}
