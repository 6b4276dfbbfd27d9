/*
 * Copies each simulated entity's latest hit into a server-side or client-side marker, chosen by
 * whether the world is the server. It runs only on the first full prediction of a tick, so
 * rollback re-simulation does not write the markers again. Entities whose hit has no victim leave
 * both markers unchanged.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Physics.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    public partial struct ApplyRaycastSystem : ISystem
    {
        /// <summary>
        /// The system does not update until a NetworkTime singleton exists.
        /// </summary>
        public void OnCreate(ref SystemState state) => state.RequireForUpdate<NetworkTime>();

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            if (!SystemAPI.GetSingleton<NetworkTime>().IsFirstTimeFullyPredictingTick)
                return;

            var isServer = state.WorldUnmanaged.IsServer();
            foreach (var (hit, serverHit, clientHit) in SystemAPI.Query<RefRO<HitData>, RefRW<ServerHitMarker>, RefRW<ClientHitMarker>>().WithAll<Simulate>())
            {
                if (hit.ValueRO.Victim == Entity.Null)
                    continue;

                if (isServer)
                {
                    serverHit.ValueRW.Victim = hit.ValueRO.Victim;
                    serverHit.ValueRW.HitPoint = hit.ValueRO.HitPoint;
                    serverHit.ValueRW.HitNormal = hit.ValueRO.HitNormal;
                    serverHit.ValueRW.ServerHitTick = hit.ValueRO.Tick;
                }
                else
                {
                    // The client marker takes no hit normal; only the server copy records it.
                    clientHit.ValueRW.Victim = hit.ValueRO.Victim;
                    clientHit.ValueRW.HitPoint = hit.ValueRO.HitPoint;
                    clientHit.ValueRW.ClientHitTick = hit.ValueRO.Tick;
                }
            }
        }
    }
}
