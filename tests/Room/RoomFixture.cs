using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DORVILIN.Backend.StandIn;
using DORVILIN.Host;
using Xunit;

namespace DORVILIN.Tests.Room
{
    // The program started once as the host starts it, against a backend seeded with three rooms:
    // p-harbor (room.zip), p-cut (a zip cut short after its size was announced) and p-slow (served by a peer that never answers).
    public sealed class RoomFixture : IDisposable
    {
        public readonly BackendServer Backend;
        public readonly StringWriter Log = new StringWriter();
        /// <summary>
        /// Port 0 lets the system pick a free loopback port, read back when building the slow URL.
        /// </summary>
        readonly TcpListener _silent = new TcpListener(IPAddress.Loopback, 0);
        readonly TextWriter _stdout = Console.Out;

        public RoomFixture()
        {
            _silent.Start();
            // One connection is accepted and then never read or answered, so the slow download
            // hangs until it is cancelled.
            _silent.BeginAcceptTcpClient(_ => { }, null);
            var seed = Directory.CreateTempSubdirectory("room-seed").FullName;
            var src = Path.Combine(AppContext.BaseDirectory, "Seed");
            foreach (var f in new[] { "room.zip", "thumb.png" }) File.Copy(Path.Combine(src, f), Path.Combine(seed, f));
            // cut.zip starts as a full copy and is halved only after the backend has started.
            File.Copy(Path.Combine(src, "room.zip"), Path.Combine(seed, "cut.zip"));
            // Only p-slow gets an absolute URL, to the silent listener; the other rooms name files
            // the backend serves from the seed folder.
            string slow = $"http://127.0.0.1:{((IPEndPoint)_silent.LocalEndpoint).Port}/slow.zip";
            File.WriteAllText(Path.Combine(seed, "seed.json"), "{\"projects\":[" + Project("p-harbor", "Harbor Gallery", "room.zip", 0) + "," +
                Project("p-cut", "Cut Room", "cut.zip", 0) + "," + Project("p-slow", "Slow Room", slow, 100000) + "],\"models\":[],\"clientInfo\":[]}");
            Backend = BackendServer.Start(seed);
            // Halving after startup makes the served file shorter than the size the backend took
            // at start, e.g. a 2 MB zip announced but only 1 MB sent.
            using (var cut = File.OpenWrite(Path.Combine(seed, "cut.zip"))) cut.SetLength(cut.Length / 2);
            // Console output goes both to the real stdout and to Log, where the tests look for
            // messages.
            Console.SetOut(new Tee(_stdout, Log));
            Program.Start(Backend.BaseUrl);
            Assert.True(RunUntil(() => ServiceLocator.TryResolve(out AppStateMachine m) && m.CurrentState is IdleState), "the hub never became idle");
            Assert.True(RunUntil(() => ServiceLocator.Resolve<ProjectsRepository>().TryGet("p-slow", out _)), "the hub never listed the seeded projects");
        }

        static bool InRoom => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GameRoom" && DORVILIN.RelaySupport.RelayHelper.GetJoinCode().Length == 6;
        /// <summary>
        /// The request is blocked on from a pool thread. On the main thread its continuation would
        /// post to the Unity context, which runs only inside frames, and Result would never return.
        /// </summary>
        public string Rooms() => System.Threading.Tasks.Task.Run(() => new System.Net.Http.HttpClient().GetStringAsync(Backend.BaseUrl + "Room/GetNotPrivateRooms")).Result;

        // Hosts the seeded room from the hub as a user does (unless already in it), until the room is posted to the backend.
        public void Host()
        {
            OnMainThread();
            if (InRoom) return;
            Assert.True(ServiceLocator.Resolve<ProjectsRepository>().TryGet("p-harbor", out var project));
            ServiceLocator.Resolve<DORVILIN.Relay.Bootstrap.GameEnterController>().StartHost(project, true);
            // Landing is not enough; the test waits until the backend lists this room's join code.
            Assert.True(RunUntil(() => InRoom && Rooms().Contains(DORVILIN.RelaySupport.RelayHelper.GetJoinCode())), "the host never landed in the room");
        }

        /// <summary>
        /// Each project gets one download entry, for platform 1, with both an "en" and a "ru"
        /// title.
        /// </summary>
        static string Project(string id, string name, string url, long size) =>
            $"{{\"projectId\":\"{id}\",\"title\":[{{\"lang\":\"en\",\"name\":\"{name}\"}},{{\"lang\":\"ru\",\"name\":\"{name}\"}}],\"author\":[],\"coAuthor\":[],\"tags\":[]," +
            $"\"likesCount\":0,\"viewsCount\":0,\"imgUrl\":\"thumb.png\",\"published\":true,\"publishedDate\":\"2024-01-01T00:00:00Z\",\"isAgeRestricted\":false," +
            $"\"downloadRoomUrl\":[{{\"platform\":1,\"downloadURL\":\"{url}\",\"fileSize\":{size},\"additionalData\":\"\"}}],\"attachments\":[],\"additionalData\":[]}}";

        // Runs frames until the condition holds (web answers arrive on other threads, so frames are paced in real time).
        public static bool RunUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            OnMainThread();
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                // The timeout is checked before each frame and reported as false, so callers
                // decide what to assert.
                if (sw.ElapsedMilliseconds > timeoutMs) return false;
                Program.Frames(1);
                // A short sleep gives the web threads real time to answer between frames.
                Thread.Sleep(2);
            }
            return true;
        }

        // The test thread acts as Unity's main thread: async void methods the game starts (GameMenu.Init) post to the frame loop, not to xunit's context, which would wait for them after the test.
        public static void OnMainThread() => SynchronizationContext.SetSynchronizationContext(UnityEngine.UnitySynchronizationContext.Main);

        public void Dispose()
        {
            // Stdout is restored first, so nothing logged during teardown writes into the Tee.
            Console.SetOut(_stdout);
            _silent.Stop();
            Backend.Dispose();
        }

        sealed class Tee : TextWriter
        {
            readonly TextWriter _a, _b;
            public Tee(TextWriter a, TextWriter b) { _a = a; _b = b; }
            public override System.Text.Encoding Encoding => _a.Encoding;
            /// <summary>
            /// Log is locked because the game writes from several threads while the tests read it.
            /// </summary>
            public override void Write(char value) { _a.Write(value); lock (_b) _b.Write(value); }
            public override void Write(string value) { _a.Write(value); lock (_b) _b.Write(value); }
            public override void WriteLine(string value) { _a.WriteLine(value); lock (_b) _b.WriteLine(value); }
        }
    }

    /// <summary>
    /// Both Room test classes share one fixture, so the program starts only once per run.
    /// </summary>
    [CollectionDefinition("Room")]
    public sealed class RoomCollection : ICollectionFixture<RoomFixture> { }
}
