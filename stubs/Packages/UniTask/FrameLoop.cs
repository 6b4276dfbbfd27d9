// Stand-in for UniTask's PlayerLoopHelper: a per-frame pump that resumes waiting continuations on the main thread.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public static class FrameLoop
    {
        static readonly object gate = new object();
        static List<Func<bool>> waits = new List<Func<bool>>(), next = new List<Func<bool>>();
        static int mainThreadId = Environment.CurrentManagedThreadId;

        static FrameLoop() { UnityEngine.EngineLoop.AfterLateUpdate += Tick; }

        public static bool OnMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        // Runs once per frame after LateUpdate: each wait is polled from the frame after it began; those that report done are dropped.
        public static void Tick()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            List<Func<bool>> run;
            lock (gate) { run = waits; waits = next; next = run; }
            foreach (var w in run)
            {
                bool done;
                try { done = w(); } catch (Exception e) { UnityEngine.Debug.LogException(e); done = true; }
                if (!done) lock (gate) waits.Add(w);
            }
            run.Clear();
        }

        internal static void Poll(Func<bool> done) { lock (gate) waits.Add(done); }

        internal static void Post(Action action) => Poll(() => { action(); return true; });

        internal static UniTask WaitFor(Func<bool> done, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<bool>();
            if (ct.IsCancellationRequested) { tcs.SetCanceled(ct); return new UniTask(tcs.Task); }
            int frame = OnMainThread ? UnityEngine.Time.frameCount : -1;
            Poll(() =>
            {
                if (ct.IsCancellationRequested) { tcs.TrySetCanceled(ct); return true; }
                if (UnityEngine.Time.frameCount == frame || !done()) return false;
                tcs.TrySetResult(true);
                return true;
            });
            return new UniTask(tcs.Task);
        }

        internal static void Continue(Task task, Action continuation)
        {
            if (task == null) { continuation(); return; }
            task.ContinueWith(_ => { if (OnMainThread) continuation(); else Post(continuation); },
                CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        internal static UniTaskStatus StatusOf(Task task) => task == null ? UniTaskStatus.Succeeded : task.Status switch
        {
            TaskStatus.RanToCompletion => UniTaskStatus.Succeeded,
            TaskStatus.Faulted => UniTaskStatus.Faulted,
            TaskStatus.Canceled => UniTaskStatus.Canceled,
            _ => UniTaskStatus.Pending
        };
    }
}
