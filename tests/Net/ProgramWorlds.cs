using System;
using DORVILIN.Components;
using Draviro.Compatibility.UnityNetCode;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using Xunit;

namespace DORVILIN.Tests.Net
{
    // The server and client worlds as the program makes them (DraviroClientServerBootstrap, as NetCodeBootstrap.Prepare does: the project's
    // bootstraps and MetaverseBootstrap's super-systems), the client connected to the server over loopback and both in game.
    public sealed class ProgramWorlds : IDisposable
    {
        static ushort s_Port = 17510;
        public readonly World Server, Client;
        public EntityManager S => Server.EntityManager;
        public EntityManager C => Client.EntityManager;

        public ProgramWorlds()
        {
            _ = typeof(FirstPersonPlayer).Assembly; // NetCode finds serializers in loaded assemblies
            if (!ServiceLocator.TryResolve(out AppState _)) ServiceLocator.RegisterGlobal(new AppState()); // as the game's Bootstrapper does
            Server = DraviroClientServerBootstrap.CreateServerWorld("ServerWorld");
            Client = DraviroClientServerBootstrap.CreateClientWorld("ClientWorld");
            var ep = NetworkEndpoint.LoopbackIpv4.WithPort(s_Port++);
            Assert.True(Query(S, typeof(NetworkStreamDriver)).GetSingletonRW<NetworkStreamDriver>().ValueRW.Listen(ep));
            Query(C, typeof(NetworkStreamDriver)).GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(C, ep);
            Tick(2);
            foreach (var em in new[] { S, C })
                foreach (var c in Query(em, typeof(NetworkId)).ToEntityArray(Allocator.Temp)) em.AddComponent<NetworkStreamInGame>(c);
        }

        public void Dispose() { Client.Dispose(); Server.Dispose(); }

        public static EntityQuery Query(EntityManager em, params ComponentType[] t) => em.CreateEntityQuery(t);
        public void Tick(int n) { for (int i = 0; i < n; i++) { Server.Update(); Client.Update(); } }
    }
}
