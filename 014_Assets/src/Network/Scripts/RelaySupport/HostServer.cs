using System;
using System.Threading.Tasks;
using DORVILIN.Relay.Bootstrap;
using Unity.Entities;
using Unity.Networking.Transport.Relay;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace DORVILIN.RelaySupport
{
    // Hosting through Relay: services, anonymous sign-in, allocation, join code, then the relay server data.
    [DisableAutoCreation]
    public partial class HostServer : SystemBase
    {
        public string JoinCode;
        public RelayServerData RelayServerData;

        RoomLaunchState _state;
        Task _initTask, _signInTask;
        Task<Allocation> _allocationTask;
        Task<string> _joinCodeTask;

        protected override void OnCreate()
        {
            RequireForUpdate<EnableRelayServer>();
            _state = RoomLaunchState.InitializeServices_Host;
        }

        protected override void OnUpdate()
        {
            switch (_state)
            {
                case RoomLaunchState.InitializeServices_Host:
                    _initTask = UnityServices.InitializeAsync();
                    Set(RoomLaunchState.SigningIn_Host);
                    break;
                case RoomLaunchState.SigningIn_Host:
                    if (!Done(_initTask)) break;
                    _signInTask ??= AuthenticationService.Instance.IsSignedIn ? Task.CompletedTask : AuthenticationService.Instance.SignInAnonymouslyAsync();
                    if (!Done(_signInTask)) break;
                    int max = ServiceLocator.TryResolve(out GameGeneralConfig config) && config != null ? config.maxRelayConnections : 5;
                    _allocationTask = Unity.Services.Relay.Relay.Instance.CreateAllocationAsync(max);
                    Set(RoomLaunchState.Allocating_Host);
                    break;
                case RoomLaunchState.Allocating_Host:
                    if (!Done(_allocationTask)) break;
                    _joinCodeTask = Unity.Services.Relay.Relay.Instance.GetJoinCodeAsync(_allocationTask.Result.AllocationId);
                    Set(RoomLaunchState.GettingJoinCode_Host);
                    break;
                case RoomLaunchState.GettingJoinCode_Host:
                    if (!Done(_joinCodeTask)) break;
                    JoinCode = _joinCodeTask.Result;
                    Set(RoomLaunchState.GetRelayData_Host);
                    break;
                case RoomLaunchState.GetRelayData_Host:
                    RelayServerData = new RelayServerData(_allocationTask.Result, "dtls");
                    Set(RoomLaunchState.Ready_Host);
                    break;
            }
        }

        bool Done(Task task)
        {
            if (!task.IsCompleted) return false;
            if (!task.IsFaulted && !task.IsCanceled) return true;
            Debug.LogError($"Relay host failed: {task.Exception?.GetBaseException().Message}");
            Set(RoomLaunchState.FailedToHost_Host);
            return false;
        }

        void Set(RoomLaunchState state)
        {
            _state = state;
            if (ServiceLocator.TryResolve(out RelayFrontend frontend) && frontend != null) frontend.RoomLaunchState = state;
        }
    }
}
