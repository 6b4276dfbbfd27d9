/*
 * Status values a stage reports, plus each stage's contract: progress in 0 to 1 with a message, an
 * error type and text, cancellation, and an async run.
 */
using System.Threading;
using Cysharp.Threading.Tasks;

namespace DORVILIN.Relay.Bootstrap
{
    public enum ServiceStatus { Running, Completed, Canceled, Failed }

    // One stage of the room-enter pipeline, as GameEnterController runs it.
    public interface IServiceOperation
    {
        ServiceStatus Status { get; }
        float Progress01 { get; }
        string ProgressMessage { get; }
        EnterErrorType ErrorType { get; }
        string ErrorMessage { get; }
        void Cancel();
        UniTask RunAsync(EnterPipelineContext ctx, CancellationToken token);
    }
}
