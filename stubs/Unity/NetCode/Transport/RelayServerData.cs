// Stand-in for Unity's Unity.Networking.Transport.Relay.RelayServerData (the endpoint and keys of a relay allocation, answered in process).
using Unity.Services.Relay.Models;

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public NetworkEndpoint Endpoint;
        public ushort Nonce;
        public bool IsSecure;
        internal System.Guid AllocationId;
        internal bool IsHost;

        public RelayServerData(Allocation allocation, string connectionType)
        {
            Endpoint = allocation.Endpoint(connectionType); Nonce = 0; IsSecure = connectionType == "dtls" || connectionType == "wss";
            AllocationId = allocation.AllocationId; IsHost = true;
        }
        public RelayServerData(JoinAllocation allocation, string connectionType)
        {
            Endpoint = allocation.Endpoint(connectionType); Nonce = 0; IsSecure = connectionType == "dtls" || connectionType == "wss";
            AllocationId = allocation.AllocationId; IsHost = false;
        }
    }
}
