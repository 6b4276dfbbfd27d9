/*
 * Drives relay hosting and joining as a small state machine that Update advances once per frame.
 * StartHost, StartJoin and SoloServerLaunch store a request DTO and set a connection state.
 * Hosting registers a HostServer system and then a ConnectingPlayer system in the simulation group
 * of World.All[0]. Once a system reports a valid relay endpoint, Update creates the netcode worlds
 * through NetCodeConnectionUtility and passes the join code to the new world as a JoinCode entity.
 * GetRelayProgress turns RoomLaunchState into a label and a progress fraction for display, and
 * ReturnDefaultHubState destroys the systems and resets all state.
 */
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.RelaySupport;
using DORVILIN.Utilities.Network;
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay;
using Unity.Services.Relay.Http;
using Unity.Services.Relay.Models;
using UnityEngine;
using static Unity.Services.Relay.Relay;

namespace DORVILIN.Relay.Bootstrap
{
    public class RelayFrontend : Frontend
    {
        /// <summary>
        /// Set by the setup steps in this class and read by GetRelayProgress; other code can also
        /// write it through the public setter.
        /// </summary>
        public RoomLaunchState RoomLaunchState { get { return _roomLaunchState; } set { _roomLaunchState = value; } }

        /// <summary>
        /// Maps each launch state to a display label and a progress fraction. The table is built in
        /// Init, so GetRelayProgress needs Init to have run first.
        /// </summary>
        private Dictionary<RoomLaunchState, (string, float)> _clientStateStringKeyValue;
        private RoomLaunchState _roomLaunchState;
        private RoomServerRequestDTO _currentServerRequestDTO;
        /// <summary>
        /// Relay server system registered when hosting; Update polls its RelayServerData endpoint.
        /// Cleared by CancelLoadingSystems.
        /// </summary>
        private HostServer _hostServerSystem;
        /// <summary>
        /// Relay client system; Update polls its RelayClientData endpoint to decide when the
        /// netcode worlds can be created.
        /// </summary>
        private ConnectingPlayer _hostClientSystem;
        /// <summary>
        /// Current step of the Update state machine; Unknown means there is nothing to do this
        /// frame.
        /// </summary>
        private ConnectionState _connState;

        public override void Init()
        {
            base.Init();
            _connState = ConnectionState.Unknown;
            // Resets the host key and the selected project so that no data from an earlier session
            // carries over.
            _appState.HostPrivateKey = "";
            _appState.СurrentProjectDescription = null;
            _clientStateStringKeyValue = new()
            {
                { RoomLaunchState.FailedToHost_Host, ("Failed to host",0) },
                { RoomLaunchState.InitializeServices_Host, ("Initializing services", 0.1f) },
                { RoomLaunchState.SigningIn_Host, ("Logging in anonymously", 0.2f) },
                { RoomLaunchState.Allocating_Host, ("Waiting for allocation", 0.3f) },
                { RoomLaunchState.GettingJoinCode_Host, ("Waiting for join code", 0.34f) },
                { RoomLaunchState.GetRelayData_Host, ("Getting relay data", 0.4f) },
                { RoomLaunchState.Ready_Host, ("Success, players may now connect", 0.2f) },

                { RoomLaunchState.FailedToConnect_Client, ("Failed, check console", 0) },
                { RoomLaunchState.GetJoinCodeFromHost_Client, ("Waiting for join code from host server", 0.4f) },
                { RoomLaunchState.WaitForJoin_Client, ("Binding to relay server", 0.5f) },
                { RoomLaunchState.WaitingRelayResponse_Client, ("Waiting for relay response", 0.6f) },
                { RoomLaunchState.Success_Client, ("Success", 0.7f) },
                { RoomLaunchState.Content_Initialize, ("Content Initialize", 0.8f) }
            };
        }

        /// <summary>
        /// Returns ("Idle", 0) for None, the table entry for a known state (Allocating_Host gives
        /// ("Waiting for allocation", 0.3)), and ("Unknown state", 0) for any state missing from
        /// the table.
        /// </summary>
        public (string, float) GetRelayProgress()
        {
            if (RoomLaunchState == RoomLaunchState.None) return ("Idle", 0f);
            return _clientStateStringKeyValue.TryGetValue(RoomLaunchState, out var result) ? result : ("Unknown state", 0);
        }

        private void Update()
        {
            // Handles one state per frame. goto case lets setup flow into the join step within the
            // same frame. The waiting states only break, so they check again on later frames until
            // their relay endpoint becomes valid.
            switch (_connState)
            {
                // Starts the combined client/server directly without relay, then returns to
                // Unknown so that this runs only once.
                case ConnectionState.SetupSoloHost:
                {
                    _appState.canBeFocused=false;
                    StartClientServer();
                    this.RoomLaunchState = RoomLaunchState.Content_Initialize;
                    _connState = ConnectionState.Unknown;
                    break;
                }
                // Registers the server system and then falls into SetupClient in the same frame.
                // That step keeps breaking until the server's relay endpoint is valid.
                case ConnectionState.SetupHost:
                {
                    _appState.canBeFocused=false;
                    HostServer();
                    _connState = ConnectionState.SetupClient;
                    goto case ConnectionState.SetupClient;
                }
                case ConnectionState.SetupClient:
                {
                    // With no stored request there is nothing to connect to, so the launch is
                    // marked as failed and the machine goes idle.
                    if (_currentServerRequestDTO == null)
                    {
                        RoomLaunchState = RoomLaunchState.FailedToConnect_Client;
                        _connState = ConnectionState.Unknown;
                        break;
                    }
                    _appState.canBeFocused=false;

                    // A valid server endpoint means this instance hosts and its relay allocation
                    // is ready. The client system then asks the local host for the join code, and
                    // the flow moves on to JoinLocalGame.
                    if (_hostServerSystem?.RelayServerData.Endpoint.IsValid == true)
                    {
                        SetupClient();
                        _hostClientSystem.GetJoinCodeFromHost();
                        _connState = ConnectionState.JoinLocalGame;
                        goto case ConnectionState.JoinLocalGame;
                    }

                    // A hosting request whose server endpoint is not ready yet stays in
                    // SetupClient and checks again on the next frame.
                    if (_currentServerRequestDTO.IsHostingRoom())
                    {
                        break;
                    }

                    // Remote join: registers the client system and starts joining with the
                    // request's join code. Any exception is logged and ends the attempt in the
                    // failed state.
                    try
                    {
                        SetupClient();
                        JoinAsClient();
                        _connState = ConnectionState.JoinGame;
                    }
                    catch (Exception err)
                    {
                        Debug.LogError(err);
                        RoomLaunchState = RoomLaunchState.FailedToConnect_Client;
                        _connState = ConnectionState.Unknown;
                        break;
                    }

                    // If the client endpoint is not valid yet, JoinGame breaks and checks again on
                    // later frames.
                    goto case ConnectionState.JoinGame;
                }
                case ConnectionState.JoinGame:
                {
                    // Once relay client data is available, creates the client world and goes idle,
                    // so the connection is made only once.
                    if (_hostClientSystem?.RelayClientData.Endpoint.IsValid == true)
                    {
                        ConnectToRelayServer();
                        _connState = ConnectionState.Unknown;
                        break;
                    }
                    else break;
                }
                case ConnectionState.JoinLocalGame:
                {
                    // Uses both the server and the client relay data to create the local host's
                    // worlds, then goes idle.
                    if (_hostClientSystem?.RelayClientData.Endpoint.IsValid == true)
                    {
                        SetupRelayHostedServerAndConnect();
                        _connState = ConnectionState.Unknown;
                        break;
                    }
                    else break;
                }
                case ConnectionState.Unknown:
                default:
                    break;
            }
        }

        /// <summary>
        /// Destroys any loading systems, drops the request and sets both state fields back to idle,
        /// so Update does nothing more until a new start call.
        /// </summary>
        public void ReturnDefaultHubState()
        {
            CancelLoadingSystems();
            _connState = ConnectionState.Unknown;
            _currentServerRequestDTO = null;
            this.RoomLaunchState = RoomLaunchState.None;
        }

        /// <summary>
        /// Builds a public or a private host request. A null result means no download exists for
        /// this platform and is raised as NoDownloadUrl. The actual setup starts on the next
        /// Update.
        /// </summary>
        public void StartHost(ProjectDescription projectDescription, bool isPublicHost)
        {
            if (projectDescription == null) throw new ArgumentNullException(nameof(projectDescription));
            var request = isPublicHost ? CreatePublicHostDTO(projectDescription) : CreatePrivateHostDTO(projectDescription);
            if (request == null)
            {
                string err = "No download URL provided for this platform";
                Debug.Log(err);
                throw new EnterPipelineException(EnterErrorType.NoDownloadUrl, err);
            }
            _currentServerRequestDTO = request;

            _currentServerRequestDTO.userName = _userSettings.GetNicknamePrefs();
            _connState = ConnectionState.SetupHost;
        }

        /// <summary>
        /// Accepts only the two relay join kinds. The caller's request object is stored as is, and
        /// its userName is overwritten with the saved nickname.
        /// </summary>
        public void StartJoin(RoomServerRequestDTO request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (request.serverRequestEnum != ServerRequestEnum.JoinRelayPublic && request.serverRequestEnum != ServerRequestEnum.JoinRelayPrivate)
            {
                string err = $"StartJoin called with non-join ServerRequestEnum: {request.serverRequestEnum}";
                Debug.Log(err);
                throw new EnterPipelineException(EnterErrorType.RelayConnectionFailed, err);
            }
            _currentServerRequestDTO = request;
            _currentServerRequestDTO.userName = _userSettings.GetNicknamePrefs();
            _connState = ConnectionState.SetupClient;
        }

        public void SoloServerLaunch(string remoteUrl)
        {
            // A null or empty URL keeps the current remoteUrlRoot.
            if (!string.IsNullOrEmpty(remoteUrl)) remoteUrlRoot = remoteUrl;
            _currentServerRequestDTO = CreateSoloRequestDTO(remoteUrlRoot);
            _currentServerRequestDTO.serverRequestEnum = ServerRequestEnum.HostSoloRemote;

            _currentServerRequestDTO.userName = _userSettings.GetNicknamePrefs();
            _connState = ConnectionState.SetupSoloHost;
        }


        /// <summary>
        /// Treats World.All[0] as the client world. It creates an EnableRelayServer entity and
        /// registers the server system in the simulation group so that it updates every frame.
        /// </summary>
        void HostServer()
        {
            var clientWorld = World.All[0];
            _hostServerSystem = clientWorld.GetOrCreateSystemManaged<HostServer>();
            var entity = clientWorld.EntityManager.CreateEntity(typeof(EnableRelayServer));
            clientWorld.EntityManager.AddComponent<EnableRelayServer>(entity);
            clientWorld.GetExistingSystemManaged<SimulationSystemGroup>().AddSystemToUpdateList(_hostServerSystem);
        }

        /// <summary>
        /// GetOrCreateSystemManaged reuses an existing ConnectingPlayer instead of creating a
        /// second one. Adding it to the simulation group makes it update.
        /// </summary>
        void SetupClient()
        {
            var clientWorld = World.All[0];
            _hostClientSystem = clientWorld.GetOrCreateSystemManaged<ConnectingPlayer>();
            clientWorld.GetExistingSystemManaged<SimulationSystemGroup>().AddSystemToUpdateList(_hostClientSystem);
        }

        /// <summary>
        /// Must run after SetupClient, because it calls the ConnectingPlayer system stored there.
        /// </summary>
        void JoinAsClient()
        {
            var clientWorld = World.All[0];
            var entity = clientWorld.EntityManager.CreateEntity(typeof(EnableRelayServer));
            clientWorld.EntityManager.AddComponent<EnableRelayServer>(entity);
            _hostClientSystem.JoinUsingCode(_currentServerRequestDTO.joinCode);
        }

        /// <summary>
        /// Only allowed when the requested play type is ClientAndServer; any other mode throws
        /// RelayConnectionFailed. If no ConnectingPlayer exists, it returns without doing anything.
        /// A HostServer system must already exist, because its relay data and join code are read
        /// directly.
        /// </summary>
        void SetupRelayHostedServerAndConnect(Action<string> stateUpdateAction = null)
        {
            if (ClientServerBootstrap.RequestedPlayType != ClientServerBootstrap.PlayType.ClientAndServer)
            {
                var err = $"Creating client/server worlds is not allowed if playmode is set to {ClientServerBootstrap.RequestedPlayType}";
                Debug.LogError(err);
                throw new EnterPipelineException(EnterErrorType.RelayConnectionFailed, err);
            }

            var clientWorld = World.All[0];
            var connectionSystem = clientWorld.GetExistingSystemManaged<ConnectingPlayer>();
            if (connectionSystem == null) return;
            var relayClientData = connectionSystem.RelayClientData;
            var serverSystem = clientWorld.GetExistingSystemManaged<HostServer>();
            var relayServerData = serverSystem.RelayServerData;
            var hostCode = serverSystem.JoinCode;

            var worlds = DORVILIN.Utilities.Network.NetCodeConnectionUtility.RequestHost(relayServerData);

            RoomLaunchState = RoomLaunchState.Content_Initialize;
            // The host's own join code is placed in the first world returned by RequestHost.
            var requestJoinCode = worlds.Item1.EntityManager.CreateEntity(ComponentType.ReadOnly<JoinCode>());
            worlds.Item1.EntityManager.SetComponentData(requestJoinCode, new JoinCode() { Value = hostCode });
        }

        /// <summary>
        /// Creates a client world from the relay client data and hands it the join code from the
        /// stored request as a JoinCode entity.
        /// </summary>
        void ConnectToRelayServer(Action<string> stateUpdateAction = null)
        {
            var clientWorld = World.All[0];
            var relayClientData = clientWorld.GetExistingSystemManaged<ConnectingPlayer>().RelayClientData;

            var connectedWorld = NetCodeConnectionUtility.RequestClient(relayClientData);

            RoomLaunchState = RoomLaunchState.Content_Initialize;
            var requestJoinCode = connectedWorld.EntityManager.CreateEntity(ComponentType.ReadOnly<JoinCode>());
            connectedWorld.EntityManager.SetComponentData(requestJoinCode, new JoinCode() { Value = _currentServerRequestDTO.joinCode });
        }

        /// <summary>
        /// Each system is removed and destroyed only if the world still has one. Its field is then
        /// set to null, so the ?. endpoint checks in Update no longer see the old system.
        /// </summary>
        void CancelLoadingSystems()
        {
            var clientWorld = World.All[0];
            var simulationGroup = clientWorld.GetExistingSystemManaged<SimulationSystemGroup>();
            if (clientWorld.GetExistingSystemManaged<ConnectingPlayer>() != null)
            {
                simulationGroup.RemoveSystemFromUpdateList(_hostClientSystem);
                clientWorld.DestroySystemManaged(_hostClientSystem);
                _hostClientSystem = null;
            }

            if (clientWorld.GetExistingSystemManaged<HostServer>() != null)
            {
                simulationGroup.RemoveSystemFromUpdateList(_hostServerSystem);
                clientWorld.DestroySystemManaged(_hostServerSystem);
                _hostServerSystem = null;
            }
        }
        
        /// <summary>
        /// Returns null when the project has no download for the current platform, and StartHost
        /// treats that as an error. The room name comes from ProjectTitleRu.
        /// </summary>
        RoomServerRequestDTO CreatePrivateHostDTO(ProjectDescription projectInfo)
        {
            RoomServerRequestDTO roomModel = new();
            var downloadInfo = projectInfo.GetDownloadURLForCurrentPlatform();
            if (downloadInfo == null) return null;
            roomModel.downloadUrl = downloadInfo.downloadURL;
            roomModel.filesize = downloadInfo.fileSize;
            roomModel.projectId = projectInfo.ProjectID;
            roomModel.roomName = projectInfo.ProjectTitleRu;
            roomModel.serverRequestEnum = ServerRequestEnum.HostRelayPrivate;
            return roomModel;
        }

        /// <summary>
        /// Builds the same request as CreatePrivateHostDTO but marks it HostRelayPublic.
        /// </summary>
        RoomServerRequestDTO CreatePublicHostDTO(ProjectDescription projectInfo)
        {
            RoomServerRequestDTO roomModel = new();
            var downloadInfo = projectInfo.GetDownloadURLForCurrentPlatform();
            if (downloadInfo == null) return null;
            roomModel.downloadUrl = downloadInfo.downloadURL;
            roomModel.filesize = downloadInfo.fileSize;
            roomModel.projectId = projectInfo.ProjectID;
            roomModel.roomName = projectInfo.ProjectTitleRu;
            roomModel.serverRequestEnum = ServerRequestEnum.HostRelayPublic;
            return roomModel;
        }

        /// <summary>
        /// Also stores roomPath in remoteUrlRoot, which is the base class field used for the solo
        /// launch.
        /// </summary>
        RoomServerRequestDTO CreateSoloRequestDTO(string roomPath)
        {
            RoomServerRequestDTO model = new();
            model.downloadUrl = roomPath;
            remoteUrlRoot = roomPath;
            model.roomName = model.userName + "_testroom";
            return model;
        }

        /// <summary>
        /// Steps of the Update state machine. Unknown is the idle state that every path returns to.
        /// </summary>
        private enum ConnectionState
        {
            Unknown,
            SetupSoloHost,
            SetupHost,
            SetupClient,
            JoinGame,
            JoinLocalGame
        }
    }
}
