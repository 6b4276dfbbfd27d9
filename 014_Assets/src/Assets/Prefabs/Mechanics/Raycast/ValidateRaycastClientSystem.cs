/*
 * Each update, every ClientHitMarker whose ClientHitTick passes the HasTickYet check against its
 * AppliedClientTick is marked as applied and has its Victim cleared, so that hit is consumed once.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Physics.Systems
{
    
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct ValidateRaycastClientSystem : ISystem
    {
        #region methods
        public void OnCreate(ref SystemState state)
        {
            // OnUpdate is skipped while no entity has a ClientHitMarker.
            state.RequireForUpdate<ClientHitMarker>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var isServer = state.WorldUnmanaged.IsServer();
            var entityManager = state.EntityManager;
            foreach (var (hitMarker,entity) in SystemAPI.Query<RefRW<ClientHitMarker>>().WithEntityAccess())
            {
                var marker = hitMarker.ValueRO;
                if (NetCodeUtility.HasTickYet(marker.ClientHitTick, marker.AppliedClientTick))
                {
                    // Later frames now compare against this hit's tick, so the same hit is not
                    // consumed again.
                    hitMarker.ValueRW.AppliedClientTick= marker.ClientHitTick;
                    hitMarker.ValueRW.Victim = Entity.Null;
                }
            }
        }
        #endregion
    }
}
