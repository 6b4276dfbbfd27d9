/*
 * Checks the successful path into a room on the shared program. Hosting the seeded p-harbor room
 * unpacks its archive, loads ContentScene, connects the client world and posts the room to the
 * backend. A second client world joins by the host's relay join code. Returning to the hub removes
 * every client and server world and drops the room from the backend listing. Each test starts with
 * RoomFixture.Host, which does nothing when the program is already in the room.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using DORVILIN.Bootstrap;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.Relay.Bootstrap;
using DORVILIN.RelaySupport;
using DORVILIN.Utilities.Network;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DORVILIN.Tests.Room
{
    [Collection("Room")]
    public class RoomEnterTests
    {
        readonly RoomFixture _app;
        public RoomEnterTests(RoomFixture app) => _app = app;

        static string Cache(string name) => Path.Combine(Application.persistentDataPath, "archive-cache", name);
        /// <summary>
        /// A world counts as connected once any entity carries NetworkId. The query is disposed by
        /// using.
        /// </summary>
        static bool Connected(World world)
        {
            using var q = world.EntityManager.CreateEntityQuery(typeof(NetworkId));
            return !q.IsEmpty;
        }

        void Enter(string projectId)
        {
            Assert.True(ServiceLocator.Resolve<ProjectsRepository>().TryGet(projectId, out var project));
            ServiceLocator.Resolve<GameEnterController>().StartHost(project, true);
        }

        [Fact]
        public void HostingDownloadsUnpacksAndLandsInTheRoomPostedToTheBackend()
        {
            _app.Host();
            Assert.True(Directory.Exists(Path.Combine(Cache("room"), "Windows")));
            Assert.True(File.Exists(Cache("room.zip")));
            Assert.True(SceneManager.GetSceneByName("ContentScene").isLoaded);
            Assert.True(Connected(NetCodeWorlds.ClientWorld));
            // Rooms() returns the backend's raw JSON, so this matches a literal fragment of it.
            Assert.Contains("\"projectId\":\"p-harbor\"", _app.Rooms());
        }

        [Fact]
        public void SecondClientWorldJoinsTheHostedRoomWithItsCode()
        {
            _app.Host();
            string code = RelayHelper.GetJoinCode();
            // ConnectingPlayer only updates once it is added to this world's
            // SimulationSystemGroup.
            var local = World.All[0];
            var joining = local.GetOrCreateSystemManaged<ConnectingPlayer>();
            local.GetExistingSystemManaged<SimulationSystemGroup>().AddSystemToUpdateList(joining);
            local.EntityManager.CreateEntity(typeof(EnableRelayServer));
            joining.JoinUsingCode(code);
            // Relay data arrives over frames, and an invalid endpoint means none has come yet.
            Assert.True(RoomFixture.RunUntil(() => joining.RelayClientData.Endpoint.IsValid), "no relay data for the code");
            // The static NetCodeWorlds fields are saved here and restored right after
            // RequestClient, so they still point at the host's worlds.
            var (hostClient, hostServer) = (NetCodeWorlds.ClientWorld, NetCodeWorlds.ServerWorld);
            var second = NetCodeConnectionUtility.RequestClient(joining.RelayClientData);
            (NetCodeWorlds.ClientWorld, NetCodeWorlds.ServerWorld) = (hostClient, hostServer);
            using var connections = hostServer.EntityManager.CreateEntityQuery(typeof(NetworkId));
            // Two NetworkIds on the host's server are its own client plus the second one.
            Assert.True(RoomFixture.RunUntil(() => Connected(second) && connections.CalculateEntityCount() == 2), "the second client never reached the host's server");
            // Disposing it leaves no extra client world, which the hub-return test asserts is
            // gone.
            second.Dispose();
        }

        [Fact]
        public void ReturnToHubBringsTheHubBack()
        {
            _app.Host();
            Object.FindAnyObjectByType<GameMenu>().ReturnToFrontend();
            Assert.True(RoomFixture.RunUntil(() => SceneManager.GetActiveScene().name == "folding_hub" && ServiceLocator.Resolve<AppStateMachine>().CurrentState is IdleState), "the hub never came back");
            // Every netcode client and server world is disposed on the way back.
            Assert.DoesNotContain(World.All, w => w.IsClient() || w.IsServer());
            Assert.DoesNotContain("p-harbor", _app.Rooms());
        }
    }
}
