/*
 * Server-only system created disabled; once enabled it updates only when a network id, an in-game
 * connection and a RaycastRpcQueueRequest all exist.
 */
using DORVILIN.NetCode;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Legacy
{
    [BurstCompile]
	[UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct RaycastRpcQueueSchedulerSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.Enabled = false;
            state.RequireForUpdate<NetworkId>();
            state.RequireForUpdate<NetworkStreamInGame>();
            // All three requirements must be met together for OnUpdate to run.
            state.RequireForUpdate<RaycastRpcQueueRequest>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state){}
    }
}
