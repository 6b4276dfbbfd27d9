/*
 * Builds the network worlds for a play type and starts their connections. Prepare creates the
 * server and/or client world, wiring in a Relay transport when relay data is given, and stores
 * both references in NetCodeWorlds. Listening and connecting are then requested by leaving
 * ServerListenRequest or ClientConnectRequest entities in a world. ConnectionRequestSystem
 * consumes them on its next update once that world has a NetworkStreamDriver.
 */
using DORVILIN.Bootstrap;
using Draviro.Compatibility.UnityNetCode;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;

namespace DORVILIN.Relay.Bootstrap
{
    // Creates the network worlds a play type needs, through the project's Draviro bootstraps, and records them in NetCodeWorlds.
    public static class NetCodeBootstrap
    {
        public static (World clientWorld, World serverWorld) Prepare(ClientServerBootstrap.PlayType playType, RelayServerData? relayData = null)
        {
            // The driver constructor is a global setting, so it is saved here and put back after
            // the worlds exist; only the worlds created in this call get the relay driver.
            var previousConstructor = NetworkStreamReceiveSystem.DriverConstructor;
            if (relayData.HasValue)
                NetworkStreamReceiveSystem.DriverConstructor = new RelayDriverConstructor(relayData.Value);
            // A server world is made unless the play type is Client, and a client world unless it
            // is Server; ClientAndServer gets both.
            World server = playType != ClientServerBootstrap.PlayType.Client ? DraviroClientServerBootstrap.CreateServerWorld("ServerWorld") : null;
            World client = playType != ClientServerBootstrap.PlayType.Server ? DraviroClientServerBootstrap.CreateClientWorld("ClientWorld") : null;
            // Restoring here keeps worlds created later elsewhere from picking up this call's
            // relay driver.
            NetworkStreamReceiveSystem.DriverConstructor = previousConstructor;
            // A single-role play type writes null into the other slot, dropping any world recorded
            // there before.
            NetCodeWorlds.ServerWorld = server;
            NetCodeWorlds.ClientWorld = client;
            // The tuple is client first, then server, the reverse of the creation order above.
            return (client, server);
        }

        private class RelayDriverConstructor : INetworkStreamDriverConstructor
        {
            /// <summary>
            /// Not readonly, because the driver builder takes it by ref.
            /// </summary>
            private RelayServerData m_RelayData;

            public RelayDriverConstructor(RelayServerData relayData) { m_RelayData = relayData; }

            public void CreateClientDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug)
            {
                DefaultDriverBuilder.RegisterClientDriver(world, ref driverStore, netDebug, ref m_RelayData);
            }

            public void CreateServerDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug)
            {
                DefaultDriverBuilder.RegisterServerDriver(world, ref driverStore, netDebug, ref m_RelayData);
            }
        }
    }

    /// <summary>
    /// One-shot requests: ConnectionRequestSystem acts on each once and then destroys its entity.
    /// </summary>
    public struct ServerListenRequest : IComponentData { public NetworkEndpoint Endpoint; }
    public struct ClientConnectRequest : IComponentData { public NetworkEndpoint Endpoint; }

    // Carries out the listen/connect requests NetCodeConnectionUtility leaves in the server and client worlds.
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial class ConnectionRequestSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            // Without a driver the request entities are left in place and tried again on the next
            // update.
            if (!SystemAPI.HasSingleton<NetworkStreamDriver>()) return;
            var driver = SystemAPI.GetSingleton<NetworkStreamDriver>();
            using var listen = EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ServerListenRequest>());
            // ToEntityArray gives a temporary copy, so destroying entities inside the loop does
            // not disturb the iteration.
            foreach (var e in listen.ToEntityArray(Allocator.Temp))
            {
                driver.Listen(EntityManager.GetComponentData<ServerListenRequest>(e).Endpoint);
                EntityManager.DestroyEntity(e);
            }
            using var connect = EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ClientConnectRequest>());
            foreach (var e in connect.ToEntityArray(Allocator.Temp))
            {
                driver.Connect(EntityManager, EntityManager.GetComponentData<ClientConnectRequest>(e).Endpoint);
                EntityManager.DestroyEntity(e);
            }
        }
    }
}
