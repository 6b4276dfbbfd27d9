using System;
using System.Diagnostics;
using System.Threading;
using DORVILIN.Backend.StandIn;
using DORVILIN.Host;
using Xunit;

namespace DORVILIN.Tests.App
{
    // The program started once as the host starts it (backend stand-in, worlds, first scene), shared by the App tests.
    public sealed class AppFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the backend is already listening
        /// when its BaseUrl is handed to Program.Start.
        /// </summary>
        public readonly BackendServer Backend = BackendServer.Start();

        public AppFixture()
        {
            Program.Start(Backend.BaseUrl);
            // Every test in the App collection starts from this point, with the hub idle.
            Assert.True(RunUntil(() => ServiceLocator.TryResolve(out AppStateMachine m) && m.CurrentState is IdleState), "the state machine never reached IdleState");
        }

        // Runs frames until the condition holds (web answers arrive on other threads, so frames are paced in real time).
        public static bool RunUntil(Func<bool> condition, int timeoutMs = 15000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                // The timeout is checked before each frame. It returns false rather than throwing,
                // so each caller asserts with its own message.
                if (sw.ElapsedMilliseconds > timeoutMs) return false;
                UnityEngine.EngineLoop.Frame();
                // The short sleep lets answers arriving on other threads land between frames.
                Thread.Sleep(2);
            }
            return true;
        }

        public static T Await<T>(Cysharp.Threading.Tasks.UniTask<T> task)
        {
            Assert.True(RunUntil(() => task.Status != Cysharp.Threading.Tasks.UniTaskStatus.Pending), "no answer");
            // GetResult is reached only once the task has left Pending, so it never waits outside
            // the frame loop. A faulted task rethrows here.
            return task.GetAwaiter().GetResult();
        }

        public static UnityEngine.GameObject Find(string path) => UnityEngine.GameObject.Find(path);

        public static void Key(UnityEngine.KeyCode key)
        {
            UnityEngine.Input.StandInPressKey(key);
            // One frame runs so the pressed key is seen while it is down.
            UnityEngine.EngineLoop.Frame();
        }

        public void Dispose() => Backend.Dispose();
    }

    [CollectionDefinition("App")]
    public sealed class AppCollection : ICollectionFixture<AppFixture> { }
}
