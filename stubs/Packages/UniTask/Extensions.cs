// Stand-in for UniTask's extensions: Forget, AsUniTask, ContinueWith, AttachExternalCancellation, awaiting AsyncOperation / UnityWebRequest, GetCancellationTokenOnDestroy.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => Forget(task, null);

        public static void Forget(this UniTask task, Action<Exception> exceptionHandler)
        {
            if (task.task == null) return;
            FrameLoop.Continue(task.task, () =>
            {
                if (!task.task.IsFaulted && !task.task.IsCanceled) return;
                Exception e = task.task.IsCanceled ? new OperationCanceledException() : task.task.Exception.InnerException;
                if (exceptionHandler != null) exceptionHandler(e);
                else if (e is not OperationCanceledException) Debug.LogException(e);
            });
        }

        public static void Forget<T>(this UniTask<T> task) => Forget((UniTask)task, null);

        public static UniTask AsUniTask(this Task task) => new UniTask(task);

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction) => continuationFunction(await task);

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled || task.Status.IsCompleted()) return task;
            var tcs = new UniTaskCompletionSource<T>();
            var reg = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
            Run().Forget();
            return tcs.Task;
            async UniTaskVoid Run()
            {
                try { tcs.TrySetResult(await task); }
                catch (Exception e) { tcs.TrySetException(e); }
                finally { reg.Dispose(); }
            }
        }

        /// <summary>
        /// The timing argument is ignored here, and FrameLoop polls the operation once per frame
        /// after LateUpdate. UniTask polls it at the PlayerLoopTiming that is given.
        /// </summary>
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => asyncOperation == null || asyncOperation.isDone ? default : FrameLoop.WaitFor(() =>
            {
                progress?.Report(asyncOperation.progress);
                return asyncOperation.isDone;
            }, cancellationToken);

        // As UniTask's AsyncOperation awaiter: the continuation runs from the operation's completed callback (a loaded scene's objects are not started yet).
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            if (asyncOperation == null || asyncOperation.isDone) return default(UniTask).GetAwaiter();
            var tcs = new TaskCompletionSource<bool>();
            asyncOperation.completed += _ => tcs.TrySetResult(true);
            return new UniTask(tcs.Task).GetAwaiter();
        }

        // As UniTask: a request that ends in an error throws UnityWebRequestException.
        public static UniTask<UnityWebRequest> WithCancellation(this UnityWebRequestAsyncOperation asyncOperation, CancellationToken cancellationToken)
        {
            var request = asyncOperation.webRequest;
            var wait = asyncOperation.isDone ? UniTask.CompletedTask : FrameLoop.WaitFor(() => asyncOperation.isDone, cancellationToken);
            return Finish();
            async UniTask<UnityWebRequest> Finish()
            {
                try { await wait; }
                catch (OperationCanceledException) { request.Abort(); throw; }
                if (request.result != UnityWebRequest.Result.Success) throw new UnityWebRequestException(request);
                return request;
            }
        }

        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
            => asyncOperation.WithCancellation(CancellationToken.None).GetAwaiter();

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null) return new CancellationToken(true);
            var trigger = component.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null) trigger = component.gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }
    }

    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        public CancellationToken CancellationToken => cts.Token;
        /// <summary>
        /// In this stub, OnDestroy reaches the trigger only if it was awoken, because
        /// MonoBehaviour.OnDestroyed checks that. So a trigger added to an object that was never
        /// active does not cancel its token here. UniTask's trigger watches for that case.
        /// </summary>
        void OnDestroy() => cts.Cancel();
    }
}
