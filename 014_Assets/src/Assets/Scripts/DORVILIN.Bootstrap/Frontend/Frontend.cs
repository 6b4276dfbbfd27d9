/*
 * Moves the front end into a networked session by creating netcode worlds and wiring their network
 * drivers. StartClientServer builds a server and a client world in one process. The server listens
 * on all IPv4 interfaces, and the client connects over loopback on the same port before being
 * passed to LoadGame. ConnectToServer does the same for a client joining a given address. Init
 * must run first, since these paths read the services it resolves.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using DORVILIN.Components;
using DORVILIN.Helpers;
using DORVILIN.Mechanics.Components;
using DORVILIN.UI;
using Draviro.Compatibility.UnityNetCode;
using Unity.Networking.Transport;
using UnityEngine;
using Unity.NetCode;
using Unity.Mathematics;
using System.Net.NetworkInformation;
using Draviro;


namespace DORVILIN.Bootstrap.Frontend
{
    public class Frontend : MonoBehaviour
    {
        protected AppState _appState;
        protected AppStateMachine _appStateMachine;
        protected UserSettings _userSettings;

        /// <summary>
        /// Static, so it is shared by every Frontend; DestroyLocalSimulationWorld sets it to the
        /// name of the world it disposes.
        /// </summary>
        internal static string OldFrontendWorldName = string.Empty; // Name of the World

        private const ushort k_NetworkPort = 7979; // Hardcoded network port

        protected string contentName;
        protected string remoteUrlRoot;
        protected long remoteUrlFileSize;
        protected bool isRemoteContent;
        protected bool isContentInArchive;
        protected bool isContentLoadingInProgress;

        public virtual void Init()
        {
            _appState = ServiceLocator.Resolve<AppState>();
            _appStateMachine = ServiceLocator.Resolve<AppStateMachine>();
            _userSettings = ServiceLocator.Resolve<UserSettings>();
        }

        public void StartClientServer()
        {
            // Any mode other than ClientAndServer logs the mode and returns before a world is
            // created.
            if (ClientServerBootstrap.RequestedPlayType != ClientServerBootstrap.PlayType.ClientAndServer)
            {
                Debug.Log(
                    $"Creating client/server worlds is not allowed if playmode is set to {ClientServerBootstrap.RequestedPlayType}");
                return;
            }

            _appState.LastPlayType = PlayType.OfflineMultiplayer;
            var server = DraviroClientServerBootstrap.CreateServerWorld("ServerWorld");
            var client = DraviroClientServerBootstrap.CreateClientWorld("ClientWorld", true);

            NetCodeWorlds.ServerWorld = server;
            NetCodeWorlds.ClientWorld = client;

            ushort port = ParsePortOrDefault("");
            NetworkEndpoint ep = NetworkEndpoint.AnyIpv4.WithPort(port);
            // The using declarations dispose both queries when the method ends.
            using var serverDriverQuery = server.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
            serverDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW.Listen(ep);
            ep = NetworkEndpoint.LoopbackIpv4.WithPort(port);
            using var clientDriverQuery =
                client.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
            clientDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW
                .Connect(client.EntityManager, ep);

            LoadGame(client);
        }

        protected void LoadGame(World networkWorld, Action postContentLoad = null, Action<string> stateUpdateAction = null)
        {
            _userSettings.GetNicknamePrefs();
        }

        private void PreGameSceneLoad(World networkWorld)
        {
            // Disposing the game world first can leave no default world; then the network world
            // takes its place, while an existing default world is kept.
            DestroyLocalSimulationWorld();
            if (World.DefaultGameObjectInjectionWorld == null)
            {
                World.DefaultGameObjectInjectionWorld = networkWorld;
            }


            _appStateMachine.CurrentState.ForceExit(null);
        }

        private void PostGameSceneLoad(string userName)
        {
            // Gives six hex digits with no leading # and no alpha; pure red becomes FF0000.
            var userCustomizationColor = ColorUtility.ToHtmlStringRGB(_userSettings.GetCustomizationColor());
            MonoEcsBridge.ThrowComponentIntoClientWorld(new UserInfo
                { userName = userName, userCustomizationColor = userCustomizationColor });
        }

        public void ConfigureContentForPipeline(string remoteRoot, long remoteFileSize, bool isRemoteContent,
            bool isContentInArchive, string contentName)
        {
            // Stores the content settings as given, with no checks.
            this.remoteUrlRoot = remoteRoot;
            this.remoteUrlFileSize = remoteFileSize;
            this.isRemoteContent = isRemoteContent;
            this.isContentInArchive = isContentInArchive;
            this.contentName = contentName;
        }

        public void ConnectToServer(string address, string userName)
        {
            var client = DraviroClientServerBootstrap.CreateClientWorld("ClientWorld");
            LoadGame(client);

            // With ParsePortOrDefault(""), the endpoint pairs the given address with port 7979.
            NetworkEndpoint ep = NetworkEndpoint.Parse(address, ParsePortOrDefault(""));

            using var clientDriverQuery =
                client.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
            clientDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW
                .Connect(client.EntityManager, ep);
        }


        public void DestroyLocalSimulationWorld()
        {
            foreach (var world in World.All)
            {
                // Flags must equal WorldFlags.Game exactly, so a world with any extra flag is
                // skipped.
                if (world.Flags == WorldFlags.Game)
                {
                    OldFrontendWorldName = world.Name;
                    world.Dispose();
                    // Only the first match is disposed, and the loop stops right after Dispose
                    // changes World.All.
                    break;
                }
            }
        }

        // Network port helper func
        private ushort ParsePortOrDefault(string s)
        {
            ushort result;
            // Empty, non-numeric or out-of-range text (above 65535) fails, so every caller's empty
            // string yields 7979 after a warning.
            if (!ushort.TryParse(s, out result))
            {
                Debug.LogWarning($"Unable to parse port, using default port {k_NetworkPort}");
                result = k_NetworkPort;
            }

            return result;
        }
    }
}
