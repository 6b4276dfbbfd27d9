/*
 * Component with two unsigned click counters, CountClick and CurrentClick, both zero by default.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Burst;
using DORVILIN.Core.Components;



namespace DORVILIN.Core.Components
{

    [DORVILINSerializableStruct]
    public partial struct RayInteractable : IComponentData
    {
        public uint CountClick;
        public uint CurrentClick;
    }
}
