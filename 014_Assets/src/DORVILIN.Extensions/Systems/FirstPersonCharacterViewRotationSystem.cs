using DORVILIN.Components;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;

namespace DORVILIN.Systems
{
    // Turns each character's view (the eyes its player's ray is cast from) by the view pitch that FirstPersonCharacterVariableUpdateSystem has just set.
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(FirstPersonCharacterVariableUpdateSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    public partial struct FirstPersonCharacterViewRotationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            foreach (var component in SystemAPI.Query<RefRO<FirstPersonCharacterComponent>>().WithAll<Simulate>())
            {
                var view = component.ValueRO.ViewEntity;
                if (!SystemAPI.HasComponent<LocalTransform>(view))
                    continue;

                SystemAPI.GetComponentRW<LocalTransform>(view).ValueRW.Rotation = component.ValueRO.ViewLocalRotation;
            }
        }
    }
}
