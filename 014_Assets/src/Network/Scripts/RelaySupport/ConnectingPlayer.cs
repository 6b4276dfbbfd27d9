/*
 * The client side of a Relay join, run as a polled state machine: each update looks at the current
 * RoomLaunchState and moves on only once the awaited task is done. GetJoinCodeFromHost waits until
 * the world's HostServer has a join code and joins with it. JoinUsingCode first initializes Unity
 * Services and signs in anonymously if needed, then joins. Joining starts JoinAllocationAsync, and
 * its result becomes RelayClientData over DTLS, after which the state is Success_Client.
 * FailedState tells the base class which state stands for failure.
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
    // Joining through Relay: with the host's own join code or a typed one, it gets the join allocation's relay data.
    [DisableAutoCreation]
    public partial class ConnectingPlayer : RelayLaunchSystem
    {
        public RelayServerData RelayClientData;

        string _joinCode;
        Task _setupTask;
        Task<JoinAllocation> _joinTask;

        protected override RoomLaunchState FailedState => RoomLaunchState.FailedToConnect_Client;

        public void GetJoinCodeFromHost() => Set(RoomLaunchState.GetJoinCodeFromHost_Client);

        public void JoinUsingCode(string joinCode)
        {
            _joinCode = joinCode;
            _setupTask = UnityServices.InitializeAsync();
            Set(RoomLaunchState.WaitForJoin_Client);
        }

        protected override void OnUpdate()
        {
            switch (_state)
            {
                case RoomLaunchState.GetJoinCodeFromHost_Client:
                    // The HostServer in the same world is polled on every update until its join
                    // code is set.
                    var host = World.GetExistingSystemManaged<HostServer>();
                    if (host == null || string.IsNullOrEmpty(host.JoinCode)) break;
                    Join(host.JoinCode);
                    break;
                case RoomLaunchState.WaitForJoin_Client:
                    if (!Done(_setupTask)) break;
                    // After sign-in completes, the state is still WaitForJoin_Client, so this case
                    // runs again on a later update and then joins.
                    if (!AuthenticationService.Instance.IsSignedIn)
                    {
                        _setupTask = AuthenticationService.Instance.SignInAnonymouslyAsync();
                        break;
                    }
                    Join(_joinCode);
                    break;
                case RoomLaunchState.WaitingRelayResponse_Client:
                    if (!Done(_joinTask)) break;
                    // RelayClientData is meaningful only from Success_Client onward; before that
                    // it holds its default.
                    RelayClientData = new RelayServerData(_joinTask.Result, "dtls");
                    Set(RoomLaunchState.Success_Client);
                    break;
            }
        }

        void Join(string joinCode)
        {
            _joinTask = Unity.Services.Relay.Relay.Instance.JoinAllocationAsync(joinCode);
            Set(RoomLaunchState.WaitingRelayResponse_Client);
        }
    }
}
