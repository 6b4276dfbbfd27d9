// Stand-in for Cysharp UniTask's async method builders (async UniTask / UniTask<T> / UniTaskVoid methods), over AsyncTaskMethodBuilder.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder b;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { b = AsyncTaskMethodBuilder.Create() };
        /// <summary>
        /// The UniTask is built over a Task from AsyncTaskMethodBuilder in this stub, unlike
        /// UniTask, whose builder completes a pooled promise without allocating a Task.
        /// </summary>
        public UniTask Task => new UniTask(b.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => b.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => b.SetStateMachine(stateMachine);
        public void SetResult() => b.SetResult();
        public void SetException(Exception exception) => b.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => b.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> b;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { b = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(b.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => b.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => b.SetStateMachine(stateMachine);
        public void SetResult(T result) => b.SetResult(result);
        public void SetException(Exception exception) => b.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => b.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder b;
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { b = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => b.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => b.SetStateMachine(stateMachine);
        public void SetResult() => b.SetResult();
        public void SetException(Exception exception)
        {
            // As in UniTask with its default settings, a cancellation is dropped and any other
            // exception is logged rather than rethrown, so the void method still ends as
            // completed.
            if (exception is not OperationCanceledException) UnityEngine.Debug.LogException(exception);
            b.SetResult();
        }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => b.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
