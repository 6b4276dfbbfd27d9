/*
 * RaycastData stores an entity reference and is enableable, so it can be switched on and off
 * without a structural change; RaycastConstantData holds another entity.
 */
using Unity.Entities;
using Unity.Burst;
using DORVILIN.Core.Components;


namespace DORVILIN.Core.Components
{
    [DORVILINSerializableStruct(StateOnly = true)]
    public partial struct RaycastData : IComponentData,IEnableableComponent
    {
        public Entity EntityFrom;
    }
    public partial struct RaycastConstantData : IComponentData
    {
        public Entity entity;
    }

  
}
