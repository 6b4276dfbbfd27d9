/*
 * The host side of Relay setup, advanced one step per update as a state machine that starts at
 * InitializeServices_Host. It initializes Unity Services, signs in anonymously unless already
 * signed in, and creates an allocation sized by GameGeneralConfig.maxRelayConnections. It then
 * requests that allocation's join code, builds RelayServerData over DTLS and reaches Ready_Host.
 * JoinCode is public so a ConnectingPlayer in the same world can pick it up once it is set.
 * RelayServerData is filled only in the last step.
 */
using System.Threading.Tasks;
using DORVILIN.Relay.Bootstrap;
using Unity.Entities;
using Unity.Networking.Transport.Relay;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay.Models;

namespace DORVILIN.RelaySupport
{
    // Hosting through Relay: services, anonymous sign-in, allocation, join code, then the relay server data.
    [DisableAutoCreation]
    public partial class HostServer : RelayLaunchSystem
    {
        public string JoinCode;
        public RelayServerData RelayServerData;

        Task _initTask, _signInTask;
        Task<Allocation> _allocationTask;
        Task<string> _joinCodeTask;

        protected override RoomLaunchState FailedState => RoomLaunchState.FailedToHost_Host;

        protected override void OnCreate()
        {
            base.OnCreate();
            // Sets the state directly, so the first update begins service initialization without
            // any outside call.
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
                    // ??= starts sign-in only once, and later updates keep polling the same task.
                    // An already signed-in session gets a completed task, so no second sign-in is
                    // started.
                    _signInTask ??= AuthenticationService.Instance.IsSignedIn ? Task.CompletedTask : AuthenticationService.Instance.SignInAnonymouslyAsync();
                    if (!Done(_signInTask)) break;
                    // Uses the configured value, or 5 when no GameGeneralConfig resolves or the
                    // resolved one is null.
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
                    // From here on ConnectingPlayer.GetJoinCodeFromHost can read the code.
                    JoinCode = _joinCodeTask.Result;
                    Set(RoomLaunchState.GetRelayData_Host);
                    break;
                // There is no task to wait for: this step reuses the allocation already fetched
                // and finishes in one update.
                case RoomLaunchState.GetRelayData_Host:
                    RelayServerData = new RelayServerData(_allocationTask.Result, "dtls");
                    Set(RoomLaunchState.Ready_Host);
                    break;
            }
        }
    }
}
