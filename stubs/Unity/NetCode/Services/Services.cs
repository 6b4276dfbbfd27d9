// Stand-in for Unity Services Core, Authentication and Relay (sign-in, allocations and join codes answered from in-process state).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Networking.Transport;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public interface IUnityServices { Task InitializeAsync(); }
    public static class UnityServices
    {
        sealed class Services : IUnityServices { public Task InitializeAsync() { Initialized = true; return Task.CompletedTask; } }
        internal static bool Initialized;
        public static IUnityServices Instance { get; } = new Services();
        public static Task InitializeAsync() => Instance.InitializeAsync();
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public bool IsSignedIn { get; private set; }
        public Task SignInAnonymouslyAsync()
        {
            if (!Core.UnityServices.Initialized)
                throw new InvalidOperationException("Unity Services must be initialized before signing in.");
            // Only the flag is set: unlike the real service, no sign-in request is made.
            IsSignedIn = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class RelayServerEndpoint
    {
        public RelayServerEndpoint(string connectionType, string host, int port) { ConnectionType = connectionType; Host = host; Port = port; }
        public string ConnectionType { get; }
        public string Host { get; }
        public int Port { get; }
    }
    public class Allocation
    {
        public Guid AllocationId { get; internal set; }
        public List<RelayServerEndpoint> ServerEndpoints { get; internal set; }
        internal NetworkEndpoint Endpoint(string type)
        {
            foreach (var e in ServerEndpoints) if (e.ConnectionType == type) return NetworkEndpoint.Parse(e.Host, (ushort)e.Port);
            return default;
        }
    }
    public class JoinAllocation : Allocation { }
}

namespace Unity.Services.Relay.Http
{
    // The namespace the project imports.
    public class HttpException : Exception { }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception { public RelayServiceException(string message) : base(message) { } }
    public interface IRelayService
    {
        Task<Allocation> CreateAllocationAsync(int maxConnections);
        Task<string> GetJoinCodeAsync(Guid allocationId);
        Task<JoinAllocation> JoinAllocationAsync(string joinCode);
    }
    public static class Relay
    {
        sealed class Service : IRelayService
        {
            internal readonly Dictionary<Guid, Allocation> m_Allocations = new();
            readonly Dictionary<string, Allocation> m_Codes = new(StringComparer.OrdinalIgnoreCase);
            ushort m_NextPort = 40000;
            static void CheckSignedIn()
            {
                if (!Authentication.AuthenticationService.Instance.IsSignedIn) throw new RelayServiceException("Player is not signed in.");
            }
            public Task<Allocation> CreateAllocationAsync(int maxConnections)
            {
                CheckSignedIn();
                if (maxConnections < 1 || maxConnections > 100) throw new RelayServiceException("maxConnections must be 1..100");
                lock (m_Allocations)
                {
                    var port = m_NextPort++;
                    // Every endpoint is the loopback address, with a port counted up from 40000
                    // and shared by all four connection types. The real Relay service returns the
                    // addresses of its own relay servers. AllocationFor relies on these loopback
                    // ports to map an endpoint back to its allocation.
                    var a = new Allocation { AllocationId = Guid.NewGuid(), ServerEndpoints = new[] { "udp", "dtls", "ws", "wss" }.Select(t => new RelayServerEndpoint(t, "127.0.0.1", port)).ToList() };
                    m_Allocations[a.AllocationId] = a;
                    return Task.FromResult(a);
                }
            }
            public Task<string> GetJoinCodeAsync(Guid allocationId)
            {
                CheckSignedIn();
                lock (m_Allocations)
                {
                    if (!m_Allocations.TryGetValue(allocationId, out var a)) throw new RelayServiceException("Allocation not found.");
                    foreach (var kv in m_Codes) if (kv.Value == a) return Task.FromResult(kv.Key);
                    const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                    var rnd = new Random(); string code;
                    do { var c = new char[6]; for (int i = 0; i < 6; i++) c[i] = chars[rnd.Next(chars.Length)]; code = new string(c); } while (m_Codes.ContainsKey(code));
                    m_Codes[code] = a;
                    return Task.FromResult(code);
                }
            }
            // Errors come back as a faulted task, as from the web service.
            public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
            {
                try
                {
                    CheckSignedIn();
                    lock (m_Allocations)
                    {
                        if (joinCode == null || !m_Codes.TryGetValue(joinCode, out var a)) throw new RelayServiceException("Join code not found.");
                        // The join allocation reuses the host allocation's endpoint list and
                        // leaves AllocationId as Guid.Empty, whereas the real service gives a
                        // joining client an allocation ID of its own.
                        return Task.FromResult(new JoinAllocation { ServerEndpoints = a.ServerEndpoints });
                    }
                }
                catch (RelayServiceException e) { return Task.FromException<JoinAllocation>(e); }
            }
        }
        public static IRelayService Instance { get; } = new Service();
        internal static Guid? AllocationFor(NetworkEndpoint ep)
        {
            var s = (Service)Instance;
            lock (s.m_Allocations) foreach (var a in s.m_Allocations.Values) if (a.Endpoint("udp").Port == ep.Port && ep.IsLoopback) return a.AllocationId;
            return null;
        }
    }
}
