/*
 * Drives a connect panel: a dropdown picks host, server or client, a toggle swaps the address
 * field between a global address and loopback, and the button passes address, port and mode to
 * ConnectionManager. ConnectionManager first initializes content delivery; once content is ready
 * it disposes the live game world, loads the outdoors scene and creates the worlds the mode calls
 * for. The server listens on every IPv4 interface at the port, while the client connects to the
 * parsed address and becomes the default injection world.
 */
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Unity.Entities;
using DORVILIN.Utilities.RelaySupport;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;
using Unity.NetCode;

using Unity.Scenes;
using UnityEngine.SceneManagement;
using Unity.Entities.Content;
using Unity.Entities.Serialization;
using UnityEngine.UI;
using System;
using UnityEngine.Rendering;

namespace DORVILIN.LocalHub.Connection
{
	public partial class ConnectionController : MonoBehaviour
	{
		[SerializeField]
		private Button connectButton;
		[SerializeField]
		private TMP_Dropdown modeDropdown;
		[SerializeField]
		private Toggle useGlobalIPToggle;
		[SerializeField]
		private TMP_InputField serverAddress;
		[SerializeField]
		private TMP_InputField port;
		
		private ConnectionManager _connectionManager;
		private ConnectionData? _connectionData;
		private string _globalIP = "";

		private void Awake()
		{
			_connectionManager = new ConnectionManager();
		}

		private void OnEnable()
		{
			modeDropdown.onValueChanged.AddListener(OnConnectionModeChanged);
			connectButton.onClick.AddListener(Connect);
			useGlobalIPToggle.onValueChanged.AddListener(OnGlobalIPToggleChanged);
		}

		private void OnDisable()
		{
			modeDropdown.onValueChanged.RemoveAllListeners();
			connectButton.onClick.RemoveAllListeners();
		}

		private void Connect()
		{
			// The dropdown may not have fired yet, so the current selection is applied first to
			// fill _connectionData; only its Mode is reused below.
			if (!_connectionData.HasValue)
			{
				OnConnectionModeChanged(modeDropdown.value);
			}

			// Address and port are read fresh from the fields; ushort.Parse throws on empty or
			// non-numeric text, and on values such as 70000 that exceed 65535.
			var data = new ConnectionData(serverAddress.text, port.text, _connectionData.Value.Mode);
			
			_connectionManager.Connect(data);
		}

		private void OnGlobalIPToggleChanged(bool value)
		{
			// On: the stored global address or one looked up now; off: IPv4 loopback.
			if (value) serverAddress.text = _globalIP == "" ? GetGlobalIPAddress() : _globalIP;
			else serverAddress.text = "127.0.0.1";
		}

		private void OnConnectionModeChanged(int mode)
		{
			var text = "Connect";
			connectButton.enabled = true;
			// Indices 0, 1 and 2 map to host, server and client; any other index keeps the label
			// Connect and leaves _connectionData unchanged.
			switch (mode)
			{
				// Each case parses port.text, so an invalid port throws here, before the label is
				// updated.
				case 0:
					text = "Start Host";
					_connectionData = new ConnectionData(serverAddress.text, port.text, ConnectionMode.Host);
					break;

				case 1:
					text = "Start Server";
					_connectionData = new ConnectionData(serverAddress.text, port.text, ConnectionMode.Server);
					break;

				case 2:
					text = "Start Client";
					_connectionData = new ConnectionData(serverAddress.text, port.text, ConnectionMode.Client);
					break;
			}
			connectButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
		}
	}

	/// <summary>
	/// Connection settings fixed at construction; the string constructor parses the port, the
	/// ushort one stores it as given.
	/// </summary>
	public struct ConnectionData
	{
		public string ServerAddress { get; private set; }
		public ushort Port { get; private set; }
		public ConnectionMode Mode { get; private set; }

		public ConnectionData(string serverAddress, string port, ConnectionMode mode)
		{
			ServerAddress = serverAddress;
			Port = ushort.Parse(port);
			Mode = mode;
		}
		public ConnectionData(string serverAddress, ushort port, ConnectionMode mode)
		{
			ServerAddress = serverAddress;
			Port = port;
			Mode = mode;
		}
	}

	public class ConnectionManager
	{
		private ushort _port;
		private string _address;
		private const string initialContentSet = "all";


		public void Connect(ConnectionData connectionData)
		{
			// The catalog load and the delivery state share one remote root, cache folder and
			// content set.
			string cacheRoot = Application.persistentDataPath + "/content-cache";
			RuntimeContentSystem.LoadContentCatalog(remoteUrlRoot, cacheRoot, initialContentSet);

			ContentDeliveryGlobalState.Initialize(remoteUrlRoot, cacheRoot, initialContentSet, s =>
			{
				// Setup runs whenever the reported state is ContentReady or any later value in the
				// enum order.
				if (s >= ContentDeliveryGlobalState.ContentUpdateState.ContentReady)
				{
					DestroyLocalSimulationWorld();
					Initialize(connectionData);
				}
				if (s == ContentDeliveryGlobalState.ContentUpdateState.ContentUpToDate) Debug.Log("wtf");
			});
		}

		private void Initialize(ConnectionData connectionData)
		{
			// LoadScene completes on a later frame, so the worlds below are created before the
			// scene is loaded.
			SceneManager.LoadScene("OutdoorsScene");
			
			_address = connectionData.ServerAddress;
			_port = connectionData.Port;

			switch (connectionData.Mode)
			{
				// Host runs both sides in one process; every valid mode also adds a local world.
				case ConnectionMode.Host:
					StartServer();
					StartClient();
					StartLocalWorld();
					break;
				case ConnectionMode.Server:
					StartServer();
					StartLocalWorld();
					break;
				case ConnectionMode.Client:
					StartClient();
					StartLocalWorld();
					break;
				default:
					Debug.LogError("Unknow connection mode");
					break;
			}
		}

		private static void DestroyLocalSimulationWorld()
		{
			foreach (var world in World.All)
			{
				// Only the first world whose flags are exactly Game plus Live is disposed.
				if (world.Flags == (WorldFlags.Game | WorldFlags.Live))
				{
					world.Dispose();
					break;
				}
			}
		}

		private void StartServer()
		{
			var serverWorld = Draviro.Compatibility.UnityNetCode.DraviroClientServerBootstrap.CreateServerWorld("DORVILIN SERVER WORLD");

			// AnyIpv4 with the chosen port binds on all local IPv4 interfaces.
			var endPoint = NetworkEndpoint.AnyIpv4.WithPort(_port);
			using var networkStreamDriverQuery = serverWorld.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
			networkStreamDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW.Listen(endPoint);
		}
		
		private void StartClient()
		{
			var clientWorld = Draviro.Compatibility.UnityNetCode.DraviroClientServerBootstrap.CreateClientWorld("DORVILIN CLIENT WORLD");
			// GameObject-side code that uses the default injection world then finds this client
			// world.
			World.DefaultGameObjectInjectionWorld = clientWorld;

			// Parse combines the address text with the port; the connect request goes through the
			// client world's driver singleton.
			var endPoint = NetworkEndpoint.Parse(_address, _port);
			using var networkStreamDriverQuery = clientWorld.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
			networkStreamDriverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(clientWorld.EntityManager, endPoint);
		}

		private void StartLocalWorld()
		{
			var localWorld = Draviro.Compatibility.UnityNetCode.DraviroClientServerBootstrap.CreateLocalWorld("DORVILIN LOCAL WORLD");
		}

		private string remoteUrlRoot = "";
	}
}
