using System.Threading.Tasks;
using DORVILIN.Relay.Bootstrap;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.RelaySupport
{
    // What HostServer and ConnectingPlayer share: they run only in a world that holds EnableRelayServer,
    // wait on Relay service tasks, and report each state to RelayFrontend.
    public abstract partial class RelayLaunchSystem : SystemBase
    {
        protected RoomLaunchState _state;

        protected abstract RoomLaunchState FailedState { get; }

        protected override void OnCreate() => RequireForUpdate<EnableRelayServer>();

        // True once the task has succeeded; a failed or canceled task is logged and moves to FailedState.
        protected bool Done(Task task)
        {
            if (!task.IsCompleted) return false;
            if (!task.IsFaulted && !task.IsCanceled) return true;
            Debug.LogError($"Relay {_state} failed: {task.Exception?.GetBaseException().Message}");
            Set(FailedState);
            return false;
        }

        protected void Set(RoomLaunchState state)
        {
            _state = state;
            if (ServiceLocator.TryResolve(out RelayFrontend frontend) && frontend != null) frontend.RoomLaunchState = state;
        }
    }
}
