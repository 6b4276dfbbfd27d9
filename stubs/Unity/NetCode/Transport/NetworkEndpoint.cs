// Stand-in for Unity's Unity.Networking.Transport.NetworkEndpoint/NetworkFamily (address + port value; no sockets).
using System;
using System.Net;

namespace Unity.Networking.Transport
{
    public enum NetworkFamily { Ipv4 = 2, Ipv6 = 23 }

    public struct NetworkEndpoint : IEquatable<NetworkEndpoint>
    {
        IPAddress m_Address;
        public ushort Port;

        public bool IsValid => m_Address != null;
        public bool IsAny => m_Address != null && (m_Address.Equals(IPAddress.Any) || m_Address.Equals(IPAddress.IPv6Any));
        public bool IsLoopback => m_Address != null && IPAddress.IsLoopback(m_Address);
        public string Address => m_Address == null ? "" : $"{m_Address}:{Port}";

        public static NetworkEndpoint AnyIpv4 => new NetworkEndpoint { m_Address = IPAddress.Any };
        public static NetworkEndpoint LoopbackIpv4 => new NetworkEndpoint { m_Address = IPAddress.Loopback };

        public NetworkEndpoint WithPort(ushort port) { var e = this; e.Port = port; return e; }

        public static bool TryParse(string address, ushort port, out NetworkEndpoint endpoint, NetworkFamily family = NetworkFamily.Ipv4)
        {
            endpoint = default;
            if (!IPAddress.TryParse(address ?? "", out var ip)) return false;
            var want = family == NetworkFamily.Ipv6 ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork;
            if (ip.AddressFamily != want) return false;
            endpoint = new NetworkEndpoint { m_Address = ip, Port = port };
            return true;
        }
        public static NetworkEndpoint Parse(string address, ushort port, NetworkFamily family = NetworkFamily.Ipv4)
            => TryParse(address, port, out var e, family) ? e : default;

        public bool Equals(NetworkEndpoint o) => Port == o.Port && Equals(m_Address, o.m_Address);
        public override bool Equals(object o) => o is NetworkEndpoint e && Equals(e);
        public override int GetHashCode() => HashCode.Combine(m_Address, Port);
        public static bool operator ==(NetworkEndpoint a, NetworkEndpoint b) => a.Equals(b);
        public static bool operator !=(NetworkEndpoint a, NetworkEndpoint b) => !a.Equals(b);
        public override string ToString() => Address;
    }
}
