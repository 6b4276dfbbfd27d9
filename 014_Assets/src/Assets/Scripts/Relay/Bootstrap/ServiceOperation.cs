/*
 * Shared base for enter-pipeline stages. It holds status, progress and error fields with protected
 * setters, plus the linked token source that a subclass may create in RunAsync.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading;

namespace DORVILIN.Relay.Bootstrap
{
    public abstract class ServiceOperation : IServiceOperation, IDisposable
    {
        protected CancellationTokenSource _cts;
        
        public ServiceStatus Status { get; protected set; }
        public float Progress01 { get; protected set; }
        public string ProgressMessage { get; protected set; }

        public EnterErrorType ErrorType { get; protected set; }
        public string ErrorMessage { get; protected set; }

        public virtual void Cancel()
        {
            // Before a subclass creates the source, or after Dispose clears it, Cancel does
            // nothing, and repeat calls are ignored.
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
        }

        public virtual void Dispose()
        {
            _cts?.Dispose();
            _cts = null;
        }
        
        public abstract UniTask RunAsync(EnterPipelineContext ctx, CancellationToken token);
    }
}
