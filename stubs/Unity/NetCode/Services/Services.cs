// Stand-in for Unity Services Core, Authentication and Relay (sign-in, allocations and join codes answered from in-process state).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Networking.Transport;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }
    public class RequestFailedException : Exception
    {
        public int ErrorCode { get; }
        public RequestFailedException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
    }
    public interface IUnityServices { ServicesInitializationState State { get; } Task InitializeAsync(); }
    public static class UnityServices
    {
        sealed class Services : IUnityServices
        {
            public ServicesInitializationState State { get; private set; }
            public Task InitializeAsync() { State = ServicesInitializationState.Initialized; return Task.CompletedTask; }
        }
        public static IUnityServices Instance { get; } = new Services();
        public static ServicesInitializationState State => Instance.State;
        public static Task InitializeAsync() => Instance.InitializeAsync();
    }
}

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        string PlayerId { get; }
        Task SignInAnonymouslyAsync();
        void SignOut();
    }
    public class AuthenticationService : IAuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new AuthenticationService();
        public bool IsSignedIn { get; private set; }
        public string PlayerId { get; private set; }
        public Task SignInAnonymouslyAsync()
        {
            if (Core.UnityServices.State != Core.ServicesInitializationState.Initialized)
                throw new InvalidOperationException("Unity Services must be initialized before signing in.");
            PlayerId ??= Guid.NewGuid().ToString("N");
            IsSignedIn = true;
            return Task.CompletedTask;
        }
        public void SignOut() => IsSignedIn = false;
    }
}

namespace Unity.Services.Relay.Models
{
    public class RelayServerEndpoint
    {
        public RelayServerEndpoint(string connectionType, string network, bool reliable, bool secure, string host, int port)
        { ConnectionType = connectionType; Network = network; Reliable = reliable; Secure = secure; Host = host; Port = port; }
        public string ConnectionType { get; }
        public string Network { get; }
        public bool Reliable { get; }
        public bool Secure { get; }
        public string Host { get; }
        public int Port { get; }
    }
    public class Allocation
    {
        public Guid AllocationId { get; internal set; }
        public string Region { get; internal set; }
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
    public class HttpException : Exception { public HttpException(string message) : base(message) { } }
}

namespace Unity.Services.Relay
{
    public enum RelayExceptionReason { Unknown = 0, JoinCodeNotFound = 15011, InvalidRequest = 15001, Unauthorized = 15007 }
    public class RelayServiceException : Core.RequestFailedException
    {
        public RelayExceptionReason Reason { get; }
        public RelayServiceException(RelayExceptionReason reason, string message) : base((int)reason, message) { Reason = reason; }
    }
    public interface IRelayService
    {
        Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null);
        Task<string> GetJoinCodeAsync(Guid allocationId);
        Task<JoinAllocation> JoinAllocationAsync(string joinCode);
    }
    public static class Relay { public static IRelayService Instance => RelayService.Instance; }
    public static class RelayService
    {
        sealed class Service : IRelayService
        {
            internal readonly Dictionary<Guid, Allocation> m_Allocations = new();
            internal readonly List<Guid> m_Unbound = new();
            readonly Dictionary<string, Allocation> m_Codes = new(StringComparer.OrdinalIgnoreCase);
            ushort m_NextPort = 40000;
            static void CheckSignedIn()
            {
                if (!Authentication.AuthenticationService.Instance.IsSignedIn)
                    throw new RelayServiceException(RelayExceptionReason.Unauthorized, "Player is not signed in.");
            }
            public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
            {
                CheckSignedIn();
                if (maxConnections < 1 || maxConnections > 100) throw new RelayServiceException(RelayExceptionReason.InvalidRequest, "maxConnections must be 1..100");
                lock (m_Allocations)
                {
                    var port = m_NextPort++;
                    var a = new Allocation { AllocationId = Guid.NewGuid(), Region = region ?? "local", ServerEndpoints = Endpoints(port) };
                    m_Allocations[a.AllocationId] = a; m_Unbound.Add(a.AllocationId);
                    return Task.FromResult(a);
                }
            }
            static List<RelayServerEndpoint> Endpoints(int port) => new()
            {
                new RelayServerEndpoint("udp", "udp", false, false, "127.0.0.1", port),
                new RelayServerEndpoint("dtls", "udp", false, true, "127.0.0.1", port),
                new RelayServerEndpoint("ws", "tcp", true, false, "127.0.0.1", port),
                new RelayServerEndpoint("wss", "tcp", true, true, "127.0.0.1", port),
            };
            public Task<string> GetJoinCodeAsync(Guid allocationId)
            {
                CheckSignedIn();
                lock (m_Allocations)
                {
                    if (!m_Allocations.TryGetValue(allocationId, out var a)) throw new RelayServiceException(RelayExceptionReason.InvalidRequest, "Allocation not found.");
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
                        if (joinCode == null || !m_Codes.TryGetValue(joinCode, out var a))
                            throw new RelayServiceException(RelayExceptionReason.JoinCodeNotFound, "Join code not found.");
                        return Task.FromResult(new JoinAllocation { AllocationId = Guid.NewGuid(), Region = a.Region, ServerEndpoints = a.ServerEndpoints });
                    }
                }
                catch (RelayServiceException e) { return Task.FromException<JoinAllocation>(e); }
            }
        }
        public static IRelayService Instance { get; } = new Service();
        internal static List<Guid> PendingHostAllocations()
        {
            var s = (Service)Instance; lock (s.m_Allocations) { var r = new List<Guid>(s.m_Unbound); s.m_Unbound.Clear(); return r; }
        }
        internal static Guid? AllocationFor(NetworkEndpoint ep)
        {
            var s = (Service)Instance;
            lock (s.m_Allocations) foreach (var a in s.m_Allocations.Values) if (a.Endpoint("udp").Port == ep.Port && ep.IsLoopback) return a.AllocationId;
            return null;
        }
    }
}
