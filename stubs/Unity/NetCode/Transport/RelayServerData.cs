// Stand-in for Unity's Unity.Networking.Transport.Relay.RelayServerData (the endpoint of a relay allocation, answered in process).
using Unity.Services.Relay.Models;

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public NetworkEndpoint Endpoint;
        public RelayServerData(Allocation allocation, string connectionType) { Endpoint = allocation.Endpoint(connectionType); }
    }
}
