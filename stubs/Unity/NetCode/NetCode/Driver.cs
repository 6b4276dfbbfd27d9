// Stand-in for Unity NetCode's NetworkStreamDriver and receive/RPC systems over an in-memory link between worlds of one process.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;

namespace Unity.NetCode
{
    internal enum Msg : byte { Accept = 1, Rpc = 2, Command = 3, Snapshot = 4 }

    internal sealed class NetLink
    {
        static int s_Next;
        public readonly int Id = ++s_Next;
        public readonly Queue<byte[]> ToServer = new Queue<byte[]>(), ToClient = new Queue<byte[]>();
        public NetworkEndpoint ServerEndpoint, ClientEndpoint;
        public bool Closed;
    }

    internal sealed class Driver
    {
        static readonly Dictionary<int, Driver> s_Drivers = new Dictionary<int, Driver>();
        static readonly List<(NetworkEndpoint ep, Driver d)> s_Listeners = new List<(NetworkEndpoint, Driver)>();
        static int s_NextHandle;
        internal static readonly Dictionary<Guid, Driver> RelayHosts = new Dictionary<Guid, Driver>();

        public readonly int Handle = ++s_NextHandle;
        public World World; public bool IsServer;
        public NetworkEndpoint? RelayEndpoint;
        public readonly List<NetLink> Pending = new List<NetLink>();
        public readonly Dictionary<int, (NetLink link, Entity entity)> Links = new Dictionary<int, (NetLink, Entity)>();
        public readonly List<NetCodeConnectionEvent> Events = new List<NetCodeConnectionEvent>();
        public NativeArray<NetCodeConnectionEvent> EventArray;
        public readonly List<(Entity conn, NetworkEndpoint ep)> Connecting = new List<(Entity, NetworkEndpoint)>();
        public int NextNetworkId = 1, NextGhostId = 1, LocalNetworkId;
        public NetworkTick Tick = new NetworkTick(1);

        public static Driver Get(int h) { lock (s_Drivers) return s_Drivers.TryGetValue(h, out var d) ? d : null; }
        public static Driver Of(World w) => w.GetExistingSystemManaged<NetworkStreamReceiveSystem>()?.m_Driver;
        public Driver(World w) { World = w; IsServer = w.IsServer(); lock (s_Drivers) s_Drivers[Handle] = this; }
        public void Dispose()
        {
            lock (s_Drivers) { s_Drivers.Remove(Handle); s_Listeners.RemoveAll(l => l.d == this); foreach (var k in RelayHosts.Where(kv => kv.Value == this).Select(kv => kv.Key).ToList()) RelayHosts.Remove(k); }
            foreach (var l in Links.Values) l.link.Closed = true;
            if (EventArray.IsCreated) EventArray.Dispose();
        }
        public bool Listen(NetworkEndpoint ep)
        {
            lock (s_Drivers)
            {
                s_Listeners.Add((ep, this));
                if (RelayEndpoint.HasValue && Unity.Services.Relay.Relay.AllocationFor(RelayEndpoint.Value) is Guid id) RelayHosts[id] = this;
            }
            // Always reports success, even when another driver already listens on the endpoint;
            // Unity's Listen returns false when binding fails.
            return true;
        }
        // Only a driver made with relay data reaches a host through its relay allocation.
        Driver FindListener(NetworkEndpoint ep)
        {
            lock (s_Drivers)
            {
                var relay = RelayEndpoint.HasValue ? Unity.Services.Relay.Relay.AllocationFor(ep) : null;
                if (relay.HasValue && RelayHosts.TryGetValue(relay.Value, out var host)) return host;
                foreach (var (l, d) in s_Listeners)
                    if (l.Port == ep.Port && (l.IsAny || l == ep || (ep.IsLoopback && l.IsLoopback))) return d;
            }
            return null;
        }
        public bool TryConnect(Entity conn, NetworkEndpoint ep)
        {
            var server = FindListener(ep);
            if (server == null) return false;
            var link = new NetLink { ServerEndpoint = ep, ClientEndpoint = NetworkEndpoint.LoopbackIpv4.WithPort((ushort)(50000 + Handle)) };
            lock (server.Pending) server.Pending.Add(link);
            Links[link.Id] = (link, conn);
            var c = World.EntityManager.GetComponentData<NetworkStreamConnection>(conn); c.LinkId = link.Id; World.EntityManager.SetComponentData(conn, c);
            return true;
        }
        public void Send(NetLink link, byte[] data) { if (link.Closed) return; (IsServer ? link.ToClient : link.ToServer).Enqueue(data); }
        public void Send(Entity connection, byte[] data)
        {
            foreach (var (link, e) in Links.Values) if (e == connection) { Send(link, data); return; }
        }
        /// <summary>
        /// Events carry only their state, whereas Unity's also fill in the connection entity,
        /// network id and disconnect reason.
        /// </summary>
        public void AddEvent(ConnectionState.State s) => Events.Add(new NetCodeConnectionEvent { State = s });
    }

    public interface INetworkStreamDriverConstructor
    {
        void CreateClientDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug);
        void CreateServerDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug);
    }
    /// <summary>
    /// Holds nothing here, whereas Unity's NetDebug carries the log level and the logging calls the
    /// drivers use.
    /// </summary>
    public struct NetDebug { }
    // The drivers a world's NetworkStreamDriver is made with; here only the relay data they go through.
    public struct NetworkDriverStore { internal RelayServerData? Relay; }
    public static class DefaultDriverBuilder
    {
        /// <summary>
        /// Only records the relay data and ignores the world and NetDebug, whereas Unity's builder
        /// creates a relay driver and registers it in the store.
        /// </summary>
        public static void RegisterClientDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug, ref RelayServerData relayData) => driverStore.Relay = relayData;
        public static void RegisterServerDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug, ref RelayServerData relayData) => driverStore.Relay = relayData;
    }

    public struct NetworkStreamDriver : IComponentData
    {
        internal int Handle;
        internal Driver D => Driver.Get(Handle);
        public bool Listen(NetworkEndpoint endpoint) => D.Listen(endpoint);
        public Entity Connect(EntityManager entityManager, NetworkEndpoint endpoint)
        {
            var e = NetworkStreamReceiveSystem.CreateConnection(entityManager, ConnectionState.State.Connecting);
            var d = D;
            // An endpoint with no listener yet is retried on every receive update with no timeout,
            // whereas Unity gives up once its connect attempts run out.
            if (!d.TryConnect(e, endpoint)) d.Connecting.Add((e, endpoint));
            return e;
        }
        public NetworkEndpoint GetRemoteEndPoint(NetworkStreamConnection connection)
        {
            var d = D;
            if (d != null && d.Links.TryGetValue(connection.LinkId, out var l)) return d.IsServer ? l.link.ClientEndpoint : l.link.ServerEndpoint;
            return default;
        }
        public NativeArray<NetCodeConnectionEvent> ConnectionEventsForTick
        {
            get
            {
                var d = D;
                if (d.EventArray.IsCreated) d.EventArray.Dispose();
                d.EventArray = new NativeArray<NetCodeConnectionEvent>(d.Events.ToArray(), Allocator.Persistent);
                return d.EventArray;
            }
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(NetworkReceiveSystemGroup), OrderFirst = true)]
    public partial class NetworkStreamReceiveSystem : SystemBase
    {
        internal Driver m_Driver;
        public static INetworkStreamDriverConstructor DriverConstructor { get; set; }

        internal static Entity CreateConnection(EntityManager em, ConnectionState.State s, int linkId = 0)
        {
            var e = em.CreateEntity(typeof(NetworkStreamConnection), typeof(CommandTarget), typeof(NetworkSnapshotAck));
            em.AddBuffer<OutgoingRpcDataStreamBuffer>(e); em.AddBuffer<LinkedEntityGroup>(e).Add(new LinkedEntityGroup { Value = e });
            em.SetComponentData(e, new NetworkStreamConnection { CurrentState = s, LinkId = linkId });
            return e;
        }

        protected override void OnCreate()
        {
            m_Driver = new Driver(World);
            var store = new NetworkDriverStore();
            if (m_Driver.IsServer) DriverConstructor?.CreateServerDriver(World, ref store, default);
            else DriverConstructor?.CreateClientDriver(World, ref store, default);
            m_Driver.RelayEndpoint = store.Relay?.Endpoint;
            var e = EntityManager.CreateEntity(typeof(NetworkStreamDriver), typeof(NetworkTime));
            EntityManager.SetName(e, "NetworkStreamDriver");
            EntityManager.SetComponentData(e, new NetworkStreamDriver { Handle = m_Driver.Handle });
            NetCodeRegistry.Discover(ref CheckedStateRef);
        }
        protected override void OnDestroy() => m_Driver.Dispose();

        protected override void OnUpdate()
        {
            var em = EntityManager; var d = m_Driver;
            d.Events.Clear();
            // The tick advances by one per update in server and client alike, whereas Unity's
            // server follows its fixed simulation rate and its client estimates the server's tick.
            d.Tick.Increment();

            for (int i = d.Connecting.Count - 1; i >= 0; i--)
                if (!em.Exists(d.Connecting[i].conn) || d.TryConnect(d.Connecting[i].conn, d.Connecting[i].ep)) d.Connecting.RemoveAt(i);

            if (d.IsServer)
            {
                NetLink[] pending; lock (d.Pending) { pending = d.Pending.ToArray(); d.Pending.Clear(); }
                foreach (var link in pending)
                {
                    var c = CreateConnection(em, ConnectionState.State.Connected, link.Id);
                    var id = d.NextNetworkId++;
                    em.AddComponentData(c, new NetworkId { Value = id });
                    d.Links[link.Id] = (link, c);
                    // Accepts at once and sends the new network id, skipping the protocol version
                    // exchange that Unity runs before a connection counts as connected.
                    var w = new DataStreamWriter(new byte[8]); w.WriteByte((byte)Msg.Accept); w.WriteInt(id);
                    d.Send(link, w.ToBytes());
                    d.AddEvent(ConnectionState.State.Connected);
                }
            }

            foreach (var (link, conn) in d.Links.Values.ToList())
            {
                var q = d.IsServer ? link.ToServer : link.ToClient;
                while (q.Count > 0 && em.Exists(conn)) Dispatch(em, d, conn, q.Dequeue());
                if (link.Closed || !em.Exists(conn))
                {
                    link.Closed = true; d.Links.Remove(link.Id);
                    if (em.Exists(conn)) { d.AddEvent(ConnectionState.State.Disconnected); em.DestroyEntity(conn); }
                    if (!d.IsServer) GhostReceive.Clear(World);
                }
            }
            // IsFirstTimeFullyPredictingTick is always true here, whereas Unity sets it per
            // prediction step and clears it when a tick is predicted again.
            var time = new NetworkTime { ServerTick = d.Tick, IsFirstTimeFullyPredictingTick = true };
            using var tq = em.CreateEntityQuery(typeof(NetworkTime));
            em.SetComponentData(tq.GetSingletonEntity(), time);
        }

        void Dispatch(EntityManager em, Driver d, Entity conn, byte[] data)
        {
            var r = new DataStreamReader(data);
            switch ((Msg)r.ReadByte())
            {
                case Msg.Accept:
                    var id = r.ReadInt(); d.LocalNetworkId = id;
                    em.AddComponentData(conn, new NetworkId { Value = id });
                    var c = em.GetComponentData<NetworkStreamConnection>(conn); c.CurrentState = ConnectionState.State.Connected; em.SetComponentData(conn, c);
                    d.AddEvent(ConnectionState.State.Connected);
                    break;
                case Msg.Rpc: NetCodeRegistry.ReceiveRpc(World, conn, ref r); break;
                case Msg.Command: CommandTransport.Receive(World, conn, ref r); break;
                case Msg.Snapshot: GhostReceive.Apply(World, d, ref r); break;
            }
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true), UpdateAfter(typeof(EndSimulationEntityCommandBufferSystem))]
    public partial class RpcSendSystem : SystemBase
    {
        EntityQuery m_Requests, m_Connections;
        protected override void OnCreate()
        {
            m_Requests = GetEntityQuery(typeof(SendRpcCommandRequest));
            m_Connections = GetEntityQuery(typeof(NetworkStreamConnection), typeof(NetworkId));
        }
        protected override void OnUpdate()
        {
            var em = EntityManager; var d = Driver.Of(World);
            if (d == null) return;
            using var reqs = m_Requests.ToEntityArray(Allocator.Temp);
            if (reqs.Length == 0) return;
            using var conns = m_Connections.ToEntityArray(Allocator.Temp);
            foreach (var r in reqs)
            {
                var target = em.GetComponentData<SendRpcCommandRequest>(r).TargetConnection;
                var bytes = NetCodeRegistry.SerializeRpc(em, r);
                em.DestroyEntity(r);
                if (bytes == null) continue;
                // The bytes go straight onto the link, whereas Unity appends RPCs to the
                // connection's OutgoingRpcDataStreamBuffer and sends them later.
                if (target != Entity.Null) d.Send(target, bytes);
                else foreach (var c in conns) d.Send(c, bytes);
            }
        }
    }
}
