using System;
using DORVILIN.Components;
using DORVILIN.Host;
using Draviro.Compatibility.UnityNetCode;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DORVILIN.Tests.Net
{
    // The server and client worlds as the program makes them (DraviroClientServerBootstrap, as NetCodeBootstrap.Prepare does: the project's
    // bootstraps and MetaverseBootstrap's super-systems), the client connected to the server over loopback and both in game.
    public sealed class ProgramWorlds : IDisposable
    {
        /// <summary>
        /// Each instance listens on the next port (17510, 17511, …), so successive worlds never
        /// share one.
        /// </summary>
        static ushort s_Port = 17510;
        public readonly World Server, Client;
        public EntityManager S => Server.EntityManager;
        public EntityManager C => Client.EntityManager;

        // In the room (inRoom): the client enters it as the program does (ContentLoadService, GameMenu): the user in the client world, the host's
        // content scene loaded (its sub-scene bakes the room's content into both worlds), the scenes set up and the player's input on; the program's
        // entry request then puts the connection in game and the server spawns the client's player from the content's PlayerPrefab.
        public ProgramWorlds(bool inRoom = false)
        {
            _ = typeof(FirstPersonPlayer).Assembly; // NetCode finds serializers in loaded assemblies
            if (!ServiceLocator.TryResolve(out AppState _)) ServiceLocator.RegisterGlobal(new AppState()); // as the game's Bootstrapper does
            Server = DraviroClientServerBootstrap.CreateServerWorld("ServerWorld");
            Client = DraviroClientServerBootstrap.CreateClientWorld("ClientWorld");
            var ep = NetworkEndpoint.LoopbackIpv4.WithPort(s_Port++);
            // The test stops here if the server cannot listen on the port.
            Assert.True(Query(S, typeof(NetworkStreamDriver)).GetSingletonRW<NetworkStreamDriver>().ValueRW.Listen(ep));
            Query(C, typeof(NetworkStreamDriver)).GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(C, ep);
            // Two ticks let the connection complete, so the NetworkId entities queried below
            // exist.
            Tick(2);
            if (inRoom)
            {
                EnterRoom();
                return;
            }
            // Outside a room, both ends of the connection are put in game directly.
            foreach (var em in new[] { S, C })
                foreach (var c in Query(em, typeof(NetworkId)).ToEntityArray(Allocator.Temp)) em.AddComponent<NetworkStreamInGame>(c);
        }

        /// <summary>
        /// Empty unless a room was entered, so Dispose has nothing to destroy otherwise.
        /// </summary>
        GameObject[] m_Content = { };
        void EnterRoom()
        {
            Scenes.Register(null);
            C.AddComponentData(C.CreateEntity(), new UserInfo { userName = "Player" });
            SceneManager.LoadScene("ContentScene", LoadSceneMode.Additive);
            // A non-async additive load only completes on the next engine frame.
            EngineLoop.Frame();
            // The content's roots are kept so Dispose can destroy them.
            m_Content = GameObject.Find("Content").scene.GetRootGameObjects();
            foreach (var em in new[] { C, S }) em.AddComponentData(em.CreateEntity(), new ClientSceneInitDone { isDone = true });
            C.CreateEntity(typeof(EnablePlayerInput));
            // Waits at most 20 ticks for the client's player; the server side is then asserted.
            for (int i = 0; i < 20 && Query(C, typeof(FirstPersonPlayer)).IsEmpty; i++) Tick(1);
            Assert.False(Query(S, typeof(FirstPersonPlayer)).IsEmpty, "the room's player never spawned");
        }

        // The player's left click, as the host's `key Mouse0` command gives it: the button down for a frame, then frames for the click to reach the server.
        public void Click()
        {
            Input.StandInPressKey(KeyCode.Mouse0);
            for (int i = 0; i < 4; i++) EngineLoop.Frame();
        }

        /// <summary>
        /// Content objects are destroyed before the worlds, the client world before the server.
        /// </summary>
        public void Dispose() { foreach (var root in m_Content) UnityEngine.Object.DestroyImmediate(root); Client.Dispose(); Server.Dispose(); }

        public static EntityQuery Query(EntityManager em, params ComponentType[] t) => em.CreateEntityQuery(t);
        /// <summary>
        /// Each tick runs the server first, then the client.
        /// </summary>
        public void Tick(int n) { for (int i = 0; i < n; i++) { Server.Update(); Client.Update(); } }
    }
}
