using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DORVILIN.Host;
using Unity.Entities;
using Unity.NetCode;
using Xunit;

namespace DORVILIN.Tests.LocalHub
{
    // The program started on the LAN connection screen as its first scene (a player build of its own), in a process of its own.
    public class ConnectionTests
    {
        [Fact]
        public void HostModeStartsServerAndClientWorldsAndConnectsOnlyOnANumericPort()
        {
            // The test thread acts as Unity's main thread: the server's async systems post to the frame loop.
            SynchronizationContext.SetSynchronizationContext(UnityEngine.UnitySynchronizationContext.Main);
            // Starts on the LocalHub scene as its first scene.
            Program.Start(null, "LocalHub");

            // A port that isn't a number: ushort.Parse throws out of the button's click, and nothing is started.
            Program.Run("type Connection/port 77a");
            Assert.Throws<FormatException>(() => Program.Run("click Connection/connectButton"));
            Assert.DoesNotContain(World.All, w => w.Name == "DORVILIN SERVER WORLD");

            // The mode is picked before the port is typed: the port the button connects on is the one typed last.
            Program.Run("type Connection/port 7777");
            // Switching to 1 and back to 0 raises a change for mode 0 even if it was already
            // selected.
            Program.Run("set Connection/modeDropdown 1");
            Program.Run("set Connection/modeDropdown 0");
            // Port 0 lets the OS pick a free port. It is released again so the server can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Program.Run("type Connection/port " + port);
            Program.Run("click Connection/connectButton");
            // Ten frames for the worlds to be created and the connection to complete.
            Program.Frames(10);

            // The connection screen gives way to the scene the worlds play in.
            Assert.Equal("OutdoorsScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            var server = World.All.Single(w => w.Name == "DORVILIN SERVER WORLD");
            var client = World.All.Single(w => w.Name == "DORVILIN CLIENT WORLD");
            Assert.Contains(World.All, w => w.Name == "DORVILIN LOCAL WORLD");
            // The client world becomes the default world for GameObject injection.
            Assert.Same(client, World.DefaultGameObjectInjectionWorld);
            using var accepted = server.EntityManager.CreateEntityQuery(typeof(NetworkStreamConnection), typeof(NetworkId));
            using var connected = client.EntityManager.CreateEntityQuery(typeof(NetworkStreamConnection), typeof(NetworkId));
            // Exactly one connection is accepted on the server.
            Assert.Equal(1, accepted.CalculateEntityCount());
            var connection = connected.ToComponentDataArray<NetworkStreamConnection>(Unity.Collections.Allocator.Temp).Single();
            Assert.Equal(ConnectionState.State.Connected, connection.CurrentState);
            using var driver = client.EntityManager.CreateEntityQuery(typeof(NetworkStreamDriver));
            // The client's remote port must be the one typed last, not 7777.
            Assert.Equal(port, driver.GetSingleton<NetworkStreamDriver>().GetRemoteEndPoint(connection).Port);
        }
    }
}
