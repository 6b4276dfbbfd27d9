/*
 * Ghost component with three uint counters, of which only count is a GhostField.
 */
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Mechanics.Components.Network
{
    [GhostComponent]
    [DORVILINSerializableStruct]
    public struct MaterialSwitcherCounter : IComponentData
    {
        [GhostField]
        public uint count;
        /// <summary>
        /// Without GhostField, Netcode does not send currentCount or maxCount.
        /// </summary>
        public uint currentCount;
        public uint maxCount;
    }
}
