/*
 * Approves hit markers on first-person player entities and passes each approved hit to the
 * victim's raycast components, pointing them at the shooting entity. A marker that fails the tick
 * check is flagged unapproved instead.
 */
using DORVILIN.Components;
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Entities;

namespace DORVILIN.Physics.Systems
{
    
    
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct ValidateRaycastFromServerSystem : ISystem
    {
        #region fields
        ComponentLookup<RaycastData> _raycasts;
        ComponentLookup<RaycastConstantData> _holdRaycasts;
        #endregion

        #region methods
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<ServerHitMarker>();
            // These lookups are read-only and serve only HasComponent checks; all writes go
            // through EntityManager.
            _raycasts = SystemAPI.GetComponentLookup<RaycastData>(true);
            _holdRaycasts = SystemAPI.GetComponentLookup<RaycastConstantData>(true);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var manager = state.EntityManager;
            
            // Lookups must be refreshed each update before use, or their type handles are stale.
            _raycasts.Update(ref state);
            _holdRaycasts.Update(ref state);
            //server aproving
            foreach (var (hitMarker, player, entity)in SystemAPI.Query<RefRW<ServerHitMarker>, RefRO<FirstPersonPlayer>>().WithEntityAccess())
            {
                var marker = hitMarker.ValueRO;
                // The flag is reset on every frame this check fails, so approval holds only for
                // the frame a hit is processed.
                if (!NetCodeUtility.HasTickYet(marker.ServerHitTick, marker.AppliedClientTick))
                {
                    hitMarker.ValueRW.isAproved = false;
                    continue;
                }

                if (_raycasts.HasComponent(marker.Victim))
                { 
                    // RaycastData is enableable; it is switched on together with setting
                    // EntityFrom, which records the shooter.
                    manager.SetComponentEnabled<RaycastData>(marker.Victim, true);
                    manager.SetComponentData(marker.Victim, new RaycastData()
                    {
                        EntityFrom = entity,
                    });
                }
                if (_holdRaycasts.HasComponent(marker.Victim))
                {
                    manager.SetComponentData(marker.Victim, new RaycastConstantData()
                    {
                        entity = entity,
                    });
                }
                // Storing the tick keeps the hit from being forwarded again on later frames.
                hitMarker.ValueRW.AppliedClientTick = marker.ServerHitTick;
                hitMarker.ValueRW.isAproved= true;
            }
        }
        #endregion
    }
}
