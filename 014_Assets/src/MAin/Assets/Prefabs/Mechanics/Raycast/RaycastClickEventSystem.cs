/*
 * Handles each server hit marker that is approved and whose victim has RayInteractable with
 * RaycastData enabled. For each one it appends a Raycast event to the singleton
 * ActionOverrideEventForInput buffer, carrying the victim's current click index and instance id,
 * then advances that index cyclically. The system runs after ValidateRaycastFromServerSystem so
 * that approvals from the same frame are seen. It updates only while RayInteractable entities and
 * the event buffer both exist.
 */
using DORVILIN.Components;
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Entities;

namespace DORVILIN.Physics.Systems
{
    //a click the server has just approved on the object of a graph's Raycast event: the event of its current click port, then the next port
    [BurstCompile]
    [DisableAutoCreation]
    [UpdateAfter(typeof(ValidateRaycastFromServerSystem))]
    public partial struct RaycastClickEventSystem : ISystem
    {
        #region methods
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<RayInteractable>();
            state.RequireForUpdate<ActionOverrideEventForInput>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var manager = state.EntityManager;
            var events = SystemAPI.GetSingletonBuffer<ActionOverrideEventForInput>();
            foreach (var hitMarker in SystemAPI.Query<RefRO<ServerHitMarker>>())
            {
                var victim = hitMarker.ValueRO.Victim;
                if (!hitMarker.ValueRO.isAproved || !manager.HasComponent<RayInteractable>(victim) || !manager.IsComponentEnabled<RaycastData>(victim))
                    continue;

                var interactable = manager.GetComponentData<RayInteractable>(victim);
                events.Add(new ActionOverrideEventForInput(ActionType.Raycast, interactable.CurrentClick, manager.GetComponentData<ObjectIdentity>(victim).InstanceID));
                // The index wraps around: with CountClick 3 it goes 0, 1, 2, 0. CountClick must be
                // at least 1 for this modulo.
                interactable.CurrentClick = (interactable.CurrentClick + 1) % interactable.CountClick;
                // interactable is a copy, so it must be written back for the advanced index to be
                // kept.
                manager.SetComponentData(victim, interactable);
            }
        }
        #endregion
    }
}
