// Stand-in for Unity NetCode's command (input) path: CommandSend/ReceiveSystem used by generated systems, input copy/apply for IInputComponentData, in-memory transport.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;

namespace Unity.NetCode
{
    public static class CommandDataUtility
    {
        public const int k_CommandDataMaxSize = 64;
        public static bool GetDataAtTick<T>(this DynamicBuffer<T> buffer, NetworkTick targetTick, out T commandData) where T : unmanaged, ICommandData
        {
            int best = -1;
            for (int i = 0; i < buffer.Length; i++)
            {
                var t = buffer[i].Tick;
                if (t.IsValid && !t.IsNewerThan(targetTick) && (best < 0 || t.IsNewerThan(buffer[best].Tick))) best = i;
            }
            commandData = best < 0 ? default : buffer[best];
            return best >= 0;
        }
        public static void AddCommandData<T>(this DynamicBuffer<T> buffer, T commandData) where T : unmanaged, ICommandData
        {
            for (int i = 0; i < buffer.Length; i++) if (buffer[i].Tick == commandData.Tick) { buffer[i] = commandData; return; }
            if (buffer.Length >= k_CommandDataMaxSize)
            {
                int old = 0; for (int i = 1; i < buffer.Length; i++) if (buffer[old].Tick.IsNewerThan(buffer[i].Tick)) old = i;
                buffer.RemoveAt(old);
            }
            buffer.Add(commandData);
        }
    }

    internal static class CommandTransport
    {
        static readonly ConditionalWeakTable<World, Dictionary<(Entity, ulong), Queue<byte[]>>> s_Pending = new ConditionalWeakTable<World, Dictionary<(Entity, ulong), Queue<byte[]>>>();
        static Dictionary<(Entity, ulong), Queue<byte[]>> Of(World w) => s_Pending.GetValue(w, _ => new Dictionary<(Entity, ulong), Queue<byte[]>>());
        internal static void Receive(World world, Entity conn, ref DataStreamReader r)
        {
            var hash = r.ReadULong(); var p = Of(world);
            if (!p.TryGetValue((conn, hash), out var q)) p[(conn, hash)] = q = new Queue<byte[]>();
            var rest = new byte[r.Length - r.GetBytesRead()]; r.ReadBytes(rest);
            // Command packets wait in this per-world table, keyed by connection and command type,
            // with at most 32 kept and the oldest dropped; Unity keeps them in the connection's
            // IncomingCommandDataStreamBuffer instead.
            q.Enqueue(rest); while (q.Count > 32) q.Dequeue();
        }
        internal static Queue<byte[]> Take(World world, Entity conn, ulong hash) => Of(world).TryGetValue((conn, hash), out var q) ? q : null;
        internal static ulong Id<T>() => NetCodeRegistry.Hash(typeof(T).FullName);
        internal static EntityQuery Connections(ref SystemState state)
            => state.GetEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>(), ComponentType.ReadOnly<NetworkStreamInGame>(), ComponentType.ReadOnly<CommandTarget>());
    }

    public struct CommandSendSystem<TCommandDataSerializer, TCommandData>
        where TCommandDataSerializer : unmanaged, ICommandDataSerializer<TCommandData> where TCommandData : unmanaged, ICommandData
    {
        public EntityQuery Query;
        public struct SendJobData
        {
            internal World World;
            public void Execute(ArchetypeChunk chunk, int orderIndex)
            {
                var em = World.EntityManager; var d = Driver.Of(World);
                if (d == null) return;
                var conns = chunk.GetNativeArray(em.GetEntityTypeHandle()).ToArray();
                foreach (var conn in conns)
                {
                    var target = em.GetComponentData<CommandTarget>(conn).targetEntity;
                    var sources = new List<Entity>();
                    if (target != Entity.Null && em.Exists(target) && em.HasBuffer<TCommandData>(target)) sources.Add(target);
                    else
                    {
                        // With no usable CommandTarget, this sends from every locally owned entity
                        // holding the buffer, whereas Unity picks entities whose AutoCommandTarget
                        // is enabled.
                        using var q = em.CreateEntityQuery(ComponentType.ReadWrite<TCommandData>(), ComponentType.ReadOnly<GhostOwnerIsLocal>());
                        using var es = q.ToEntityArray(Allocator.Temp); sources.AddRange(es.ToArray());
                    }
                    var state = NetCodeRegistry.SerializerState(em);
                    foreach (var src in sources)
                    {
                        var buf = em.GetBuffer<TCommandData>(src);
                        var items = new List<TCommandData>();
                        for (int i = 0; i < buf.Length; i++) if (buf[i].Tick.IsValid && !buf[i].Tick.IsNewerThan(d.Tick)) items.Add(buf[i]);
                        items = items.OrderByDescending(x => x.Tick.TickIndexForValidTick).Take(3).ToList();
                        if (items.Count == 0) continue;
                        var w = new DataStreamWriter(new byte[1024 * 16]);
                        w.WriteByte((byte)Msg.Command); w.WriteULong(CommandTransport.Id<TCommandData>());
                        w.WriteInt(em.HasComponent<GhostInstance>(src) ? em.GetComponentData<GhostInstance>(src).ghostId : 0);
                        w.WriteByte((byte)items.Count);
                        // Each command goes out in full through the plain Serialize overload,
                        // whereas Unity sends the first in full and delta-compresses the rest
                        // against it.
                        foreach (var it in items) { w.WriteUInt(it.Tick.SerializedData); default(TCommandDataSerializer).Serialize(ref w, state, it); }
                        if (!w.HasFailedWrites) d.Send(conn, w.ToBytes());
                    }
                }
            }
        }
        public void OnCreate(ref SystemState state) => Query = CommandTransport.Connections(ref state);
        public bool ShouldRunCommandJob(ref SystemState state) => !Query.IsEmpty;
        public SendJobData InitJobData(ref SystemState state) => new SendJobData { World = state.World };
    }

    public struct CommandReceiveSystem<TCommandDataSerializer, TCommandData>
        where TCommandDataSerializer : unmanaged, ICommandDataSerializer<TCommandData> where TCommandData : unmanaged, ICommandData
    {
        public EntityQuery Query;
        public struct ReceiveJobData
        {
            internal World World;
            public void Execute(ArchetypeChunk chunk, int orderIndex)
            {
                var em = World.EntityManager; var gs = GhostWorldState.Of(World);
                var dstate = new RpcDeserializerState { ghostMap = gs.Map };
                foreach (var conn in chunk.GetNativeArray(em.GetEntityTypeHandle()).ToArray())
                {
                    var q = CommandTransport.Take(World, conn, CommandTransport.Id<TCommandData>());
                    while (q != null && q.Count > 0)
                    {
                        var r = new DataStreamReader(q.Dequeue());
                        var ghostId = r.ReadInt(); int n = r.ReadByte();
                        var target = ghostId != 0 && gs.ById.TryGetValue(ghostId, out var g) ? g : em.GetComponentData<CommandTarget>(conn).targetEntity;
                        if (target == Entity.Null || !em.Exists(target) || !em.HasBuffer<TCommandData>(target)) continue;
                        for (int i = 0; i < n; i++)
                        {
                            var tick = new NetworkTick { SerializedData = r.ReadUInt() };
                            var data = default(TCommandData);
                            default(TCommandDataSerializer).Deserialize(ref r, dstate, ref data);
                            data.Tick = tick;
                            if (!r.HasFailedReads) em.GetBuffer<TCommandData>(target).AddCommandData(data);
                        }
                    }
                }
            }
        }
        public void OnCreate(ref SystemState state) => Query = CommandTransport.Connections(ref state);
        public ReceiveJobData InitJobData(ref SystemState state) => new ReceiveJobData { World = state.World };
    }

    internal static class InputBuffers
    {
        static Dictionary<Type, Action<EntityManager, NetworkTick, bool>> s_Copy, s_Apply;
        static Dictionary<Type, Action<EntityManager, NetworkTick, bool>> Make(string name)
            => NetCodeRegistry.Inputs.ToDictionary(x => x.input, x => (Action<EntityManager, NetworkTick, bool>)Delegate.CreateDelegate(typeof(Action<EntityManager, NetworkTick, bool>),
                typeof(InputBuffers).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(x.input, x.helper)));
        internal static void Run(bool copy, EntityManager em, NetworkTick tick, bool client)
        {
            var map = copy ? (s_Copy ??= Make(nameof(Copy))) : (s_Apply ??= Make(nameof(Apply)));
            foreach (var a in map.Values) a(em, tick, client);
        }
        static void Copy<T, H>(EntityManager em, NetworkTick tick, bool client) where T : unmanaged, IInputComponentData where H : struct, IInputEventHelper<T>
        {
            using var q = em.CreateEntityQuery(ComponentType.ReadOnly<T>(), ComponentType.ReadWrite<InputBufferData<T>>(), ComponentType.ReadOnly<GhostOwnerIsLocal>());
            using var es = q.ToEntityArray(Allocator.Temp);
            foreach (var e in es)
            {
                var input = em.GetComponentData<T>(e); var buf = em.GetBuffer<InputBufferData<T>>(e);
                var prevTick = tick; prevTick.Decrement();
                if (buf.GetDataAtTick(prevTick, out var last)) default(H).IncrementEvents(ref input, last.InternalInput);
                buf.AddCommandData(new InputBufferData<T> { Tick = tick, InternalInput = input });
            }
        }
        static void Apply<T, H>(EntityManager em, NetworkTick tick, bool client) where T : unmanaged, IInputComponentData where H : struct, IInputEventHelper<T>
        {
            using var q = client ? em.CreateEntityQuery(ComponentType.ReadWrite<T>(), ComponentType.ReadOnly<InputBufferData<T>>(), ComponentType.ReadOnly<GhostOwnerIsLocal>())
                                 : em.CreateEntityQuery(ComponentType.ReadWrite<T>(), ComponentType.ReadOnly<InputBufferData<T>>());
            using var es = q.ToEntityArray(Allocator.Temp);
            foreach (var e in es)
            {
                var buf = em.GetBuffer<InputBufferData<T>>(e);
                if (!buf.GetDataAtTick(tick, out var cur)) continue;
                var input = cur.InternalInput; var prevTick = tick; prevTick.Decrement();
                if (buf.GetDataAtTick(prevTick, out var prev)) default(H).DecrementEvents(ref input, prev.InternalInput);
                em.SetComponentData(e, input);
            }
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup)), UpdateAfter(typeof(GhostInputSystemGroup))]
    public partial class CopyInputToCommandBufferSystem : SystemBase
    {
        protected override void OnUpdate() { var d = Driver.Of(World); if (d != null) InputBuffers.Run(true, EntityManager, d.Tick, true); }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true)]
    public partial class ApplyInputBufferSystem : SystemBase
    {
        protected override void OnUpdate() { var d = Driver.Of(World); if (d != null) InputBuffers.Run(false, EntityManager, d.Tick, !World.IsServer()); }
    }
}
