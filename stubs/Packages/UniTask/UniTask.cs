// Stand-in for Cysharp UniTask (Cysharp.Threading.Tasks): UniTask over System.Threading.Tasks, continuations resumed on the frame loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update, LastUpdate, PostLateUpdate, LastPostLateUpdate, LastTimeUpdate }
    public enum DelayType { DeltaTime, UnscaledDeltaTime, Realtime }
    public enum UniTaskStatus { Pending, Succeeded, Faulted, Canceled }

    public static class UniTaskStatusExtensions
    {
        public static bool IsCompleted(this UniTaskStatus s) => s != UniTaskStatus.Pending;
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly Task task;
        public UniTask(Task task) { this.task = task; }
        public UniTaskStatus Status => FrameLoop.StatusOf(task);
        public Awaiter GetAwaiter() => new Awaiter(task);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task task;
            public Awaiter(Task task) { this.task = task; }
            public bool IsCompleted => task == null || task.IsCompleted;
            public void GetResult() { task?.GetAwaiter().GetResult(); }
            public void OnCompleted(Action continuation) => FrameLoop.Continue(task, continuation);
            public void UnsafeOnCompleted(Action continuation) => FrameLoop.Continue(task, continuation);
        }

        public static UniTask CompletedTask => default;
        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, default);
        public static UniTask Yield(PlayerLoopTiming timing) => Yield(timing, default);
        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) => DelayFrame(1, timing, cancellationToken);

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int left = Math.Max(1, delayFrameCount);
            return FrameLoop.WaitFor(() => --left <= 0, cancellationToken);
        }

        /// <summary>
        /// coroutineRunner is ignored and no WaitForEndOfFrame coroutine runs, unlike UniTask,
        /// which uses the runner to resume at the true end of the frame.
        /// </summary>
        public static UniTask WaitForEndOfFrame(UnityEngine.MonoBehaviour coroutineRunner, CancellationToken cancellationToken = default)
            => FrameLoop.WaitFor(() => true, cancellationToken);

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            double seconds = delayTimeSpan.TotalSeconds, elapsed = 0;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            return FrameLoop.WaitFor(() =>
            {
                elapsed += delayType == DelayType.Realtime ? 0 : delayType == DelayType.UnscaledDeltaTime ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
                return (delayType == DelayType.Realtime ? clock.Elapsed.TotalSeconds : elapsed) >= seconds;
            }, cancellationToken);
        }

        public static UniTask SwitchToMainThread(CancellationToken cancellationToken = default)
            => FrameLoop.OnMainThread ? default : FrameLoop.WaitFor(() => true, cancellationToken);

        /// <summary>
        /// The two tasks are awaited in turn, so a fault in task1 surfaces before task2 is checked;
        /// UniTask instead completes or faults as soon as either outcome is known.
        /// </summary>
        public static async UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2)
        {
            var a = await task1;
            var b = await task2;
            return (a, b);
        }

        /// <summary>
        /// Every task is awaited before anything is thrown, and the rethrown error is the first
        /// failure in list order; UniTask's WhenAll faults as soon as any task fails.
        /// </summary>
        public static async UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            Exception first = null;
            foreach (var t in new List<UniTask>(tasks))
            {
                try { await t; } catch (Exception e) { first ??= e; }
            }
            if (first != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(first).Throw();
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Task<T> task;
        public UniTask(Task<T> task) { this.task = task; }
        public UniTaskStatus Status => FrameLoop.StatusOf(task);
        public Awaiter GetAwaiter() => new Awaiter(task);
        public static implicit operator UniTask(UniTask<T> t) => new UniTask(t.task);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task<T> task;
            public Awaiter(Task<T> task) { this.task = task; }
            public bool IsCompleted => task == null || task.IsCompleted;
            public T GetResult() => task == null ? default : task.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => FrameLoop.Continue(task, continuation);
            public void UnsafeOnCompleted(Action continuation) => FrameLoop.Continue(task, continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public class UniTaskCompletionSource
    {
        readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        public UniTask Task => new UniTask(tcs.Task);
        public bool TrySetResult() => tcs.TrySetResult(true);
        public bool TrySetException(Exception exception) => tcs.TrySetException(exception);
    }

    public class UniTaskCompletionSource<T>
    {
        readonly TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
        public UniTask<T> Task => new UniTask<T>(tcs.Task);
        public bool TrySetResult(T result) => tcs.TrySetResult(result);
        public bool TrySetException(Exception exception) => tcs.TrySetException(exception);
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => tcs.TrySetCanceled(cancellationToken);
    }

    public static class Progress
    {
        public static IProgress<T> Create<T>(Action<T> handler) => new Handler<T>(handler);
        sealed class Handler<T> : IProgress<T>
        {
            readonly Action<T> action;
            public Handler(Action<T> action) { this.action = action; }
            public void Report(T value) => action?.Invoke(value);
        }
    }
}
