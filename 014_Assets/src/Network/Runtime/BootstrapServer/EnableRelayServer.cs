using Unity.Entities;

namespace DORVILIN.Relay.Bootstrap
{
    // Tag: HostServer and ConnectingPlayer run only in a world that holds it.
    public struct EnableRelayServer : IComponentData { }
}
