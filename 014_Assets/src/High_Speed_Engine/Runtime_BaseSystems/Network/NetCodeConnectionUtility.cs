/*
 * Starts NetCode sessions as a host, a dedicated server or a client, either through relay data or
 * on an address that is parsed from a string. Each public entry point first has
 * NetCodeBootstrap.Prepare build the worlds for its play type. It then passes the endpoints to
 * RequestServerListen and RequestClientConnect, which find the matching world in World.All and
 * create a request entity in it. The order matters: both helpers throw if Prepare has not already
 * created a world with the needed flags. The address-based overloads parse every endpoint before
 * any world is made, so a bad address throws before Prepare runs.
 */
using System;
using DORVILIN.Relay.Bootstrap;
using Unity.Entities;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;
using Unity.NetCode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DORVILIN.Utilities.Network
{
    public struct NetCodeConnectionUtility
    {
        /// <summary>
        /// Builds the client and server worlds. With relay data it also picks a port, so the local
        /// client connects to the local server over loopback. With null relay data the worlds are
        /// prepared, but no listen or connect request is made.
        /// </summary>
        public static (World clientWorld, World serverWorld) RequestHost(RelayServerData? relayData)
        {
            var worlds = NetCodeBootstrap.Prepare(ClientServerBootstrap.PlayType.ClientAndServer, relayData);

            if (relayData.HasValue == true)
            {
                // Random.Range with int arguments excludes its upper bound, so this gives 1001 to
                // 30000, which always fits a ushort. The same port is used for listening and for
                // the loopback connection.
                ushort port = (ushort)(Random.Range(1000, 30000) + 1);
                RequestServerListen(NetworkEndpoint.AnyIpv4.WithPort(port));
                RequestClientConnect(NetworkEndpoint.LoopbackIpv4.WithPort(port));
            }

            return worlds;
        }


        public static (World client, World server) RequestHost(string listenAddress, string connectAddress, ushort port, NetworkFamily family)
        {
            // Both endpoints share one port and one address family.
            if (!NetworkEndpoint.TryParse(listenAddress, port, out NetworkEndpoint listenEndpoint, family))
                throw new InvalidOperationException($"Invalid network endpoint: {family}::{listenAddress}:{port}.");

            if (!NetworkEndpoint.TryParse(connectAddress, port, out NetworkEndpoint connectEndpoint, family))
                throw new InvalidOperationException($"Invalid network endpoint: {family}::{connectAddress}:{port}.");

            var worlds = NetCodeBootstrap.Prepare(ClientServerBootstrap.PlayType.ClientAndServer);

            RequestServerListen(listenEndpoint);
            RequestClientConnect(connectEndpoint);

            return worlds;
        }


        public static World RequestServer(RelayServerData relayData)
        {
            var worlds = NetCodeBootstrap.Prepare(ClientServerBootstrap.PlayType.Server, relayData);
            // Listens on AnyIpv4 without setting a port, unlike the relay host path, which picks
            // one.
            RequestServerListen(NetworkEndpoint.AnyIpv4);
            return worlds.serverWorld;
        }


        public static World RequestServer(string listenAddress, ushort port, NetworkFamily family)
        {
            if (!NetworkEndpoint.TryParse(listenAddress, port, out NetworkEndpoint endpoint, family))
                throw new InvalidOperationException($"Invalid network endpoint: {family}::{listenAddress}:{port}.");

            var worlds = NetCodeBootstrap.Prepare(ClientServerBootstrap.PlayType.Server);

            RequestServerListen(endpoint);

            return worlds.serverWorld;
        }


        public static World RequestClient(RelayServerData relayData)
        {
            var worlds = NetCodeBootstrap.Prepare(ClientServerBootstrap.PlayType.Client, relayData);
            // Connects to the endpoint carried in the relay data rather than to a parsed address.
            RequestClientConnect(relayData.Endpoint);
            return worlds.clientWorld;
        }


        public static World RequestClient(string connectAddress, ushort port, NetworkFamily family)
        {
            if (!NetworkEndpoint.TryParse(connectAddress, port, out NetworkEndpoint endpoint, family))
                throw new InvalidOperationException($"Invalid network endpoint: {family}::{connectAddress}:{port}.");

            var worlds = NetCodeBootstrap.Prepare(ClientServerBootstrap.PlayType.Client);

            RequestClientConnect(endpoint);

            return worlds.clientWorld;
        }


        private static void RequestServerListen(NetworkEndpoint endpoint)
        {
            EntityManager entityManager = default;
            foreach(var world in World.All)
            {
                // Flags are compared for exact equality, not tested bit by bit, so a world with
                // extra flags is skipped. If several worlds match, the last one in World.All is
                // used.
                if (world.Flags == WorldFlags.GameServer)
                    entityManager = world.EntityManager;
            }
            
            if (entityManager == default)
                throw new InvalidOperationException($"No server world found.");

            // The listen is only recorded as an entity in the server world. The log below reports
            // that request, not an open socket.
            var requestEntity = entityManager.CreateEntity(typeof(ServerListenRequest));
            entityManager.SetComponentData(requestEntity, new ServerListenRequest { Endpoint = endpoint });

            Debug.Log($"Listening on {endpoint}");
        }


        private static void RequestClientConnect(NetworkEndpoint endpoint)
        {
            EntityManager entityManager = default;
            foreach (var world in World.All)
            {
                // Uses the same lookup as RequestServerListen, but for a world whose flags are
                // exactly GameClient.
                if (world.Flags == WorldFlags.GameClient)
                    entityManager = world.EntityManager;
            }

            if (entityManager == default)
                throw new InvalidOperationException($"No client world found.");

            var requestEntity = entityManager.CreateEntity(typeof(ClientConnectRequest));
            entityManager.SetComponentData(requestEntity, new ClientConnectRequest { Endpoint = endpoint });

            Debug.Log($"Connecting on {endpoint}");
        }
    }
}
