// Stand-in for Unity's main-thread SynchronizationContext: posted work (await continuations, async void exceptions) runs on the next frame; exceptions are logged.
using System.Collections.Generic;
using System.Threading;
namespace UnityEngine
{
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        public static readonly UnitySynchronizationContext Main = new UnitySynchronizationContext();
        readonly Queue<(SendOrPostCallback, object)> m_Queue = new Queue<(SendOrPostCallback, object)>();

        // Unity's main thread always has it: the host installs it on the thread that starts the program, takes its input and runs its frames; systems run under it.
        public static void InstallOnCurrentThread() => SetSynchronizationContext(Main);

        public override void Post(SendOrPostCallback d, object state) { lock (m_Queue) m_Queue.Enqueue((d, state)); }
        public override void Send(SendOrPostCallback d, object state) => d(state);

        internal static void Run()
        {
            var q = Main.m_Queue;
            for (int n = q.Count; n > 0; n--)
            {
                (SendOrPostCallback d, object state) item;
                lock (q) { if (q.Count == 0) return; item = q.Dequeue(); }
                try { item.d(item.state); } catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
