// Stand-in for Unity NetCode ghosts: prefab conversion, server snapshot send and client spawn/apply through the registered serializers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.LowLevel.Unsafe;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Transforms;
using static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer;

namespace Unity.NetCode
{
    internal struct GhostPrefabInfo : IComponentData { public ulong Hash; public GhostMode Mode; }

    public static class GhostPrefabCreation
    {
        public struct Config
        {
            public FixedString64Bytes Name;
            public int Importance;
            public GhostModeMask SupportedGhostModes;
            public GhostMode DefaultGhostMode;
            public GhostOptimizationMode OptimizationMode;
        }
        public static void ConvertToGhostPrefab(EntityManager entityManager, Entity prefab, Config ghostConfig)
        {
            var name = ghostConfig.Name.ToString();
            if (name.Length == 0) name = entityManager.GetName(prefab);
            entityManager.AddComponentData(prefab, new GhostPrefabInfo { Hash = NetCodeRegistry.Hash(name), Mode = ghostConfig.DefaultGhostMode });
            entityManager.AddComponent<GhostInstance>(prefab);
            if (ghostConfig.DefaultGhostMode != GhostMode.Interpolated) entityManager.AddComponent<PredictedGhost>(prefab);
            if (!entityManager.HasComponent<Prefab>(prefab)) entityManager.AddComponent<Prefab>(prefab);
        }
    }

    internal static unsafe class BuiltinSerializers
    {
        struct OwnerSer : IGhostSerializer
        {
            public int ChangeMaskSizeInBits => 1; public bool HasGhostFields => true; public int SizeInSnapshot => 4;
            public void CopyToSnapshot(in GhostSerializerState s, IntPtr snap, IntPtr comp) => TypeCast<int>(snap) = TypeCast<GhostOwner>(comp).NetworkId;
            public void CopyFromSnapshot(in GhostDeserializerState s, IntPtr comp, float f, float fr, IntPtr before, IntPtr after) => TypeCast<GhostOwner>(comp).NetworkId = TypeCast<int>(before);
            public void RestoreFromBackup(IntPtr comp, IntPtr backup) => TypeCast<GhostOwner>(comp) = TypeCast<GhostOwner>(backup);
            public void PredictDelta(IntPtr s, IntPtr b1, IntPtr b2, ref GhostDeltaPredictor p) { }
            public void CalculateChangeMask(IntPtr snap, IntPtr b, IntPtr mask, int o) => CopyToChangeMask(mask, TypeCast<int>(snap) != TypeCast<int>(b) ? 1u : 0u, o, 1);
            public void SerializeCombined(IntPtr snap, IntPtr b, IntPtr mask, int o, ref DataStreamWriter w, in StreamCompressionModel m) => Serialize(snap, b, mask, o, ref w, m);
            /// <summary>
            /// Only b0 is used here; b1, b2 and the predictor are ignored. Unity's generated
            /// serializers predict the new value from three baselines.
            /// </summary>
            public void SerializeWithPredictedBaseline(IntPtr snap, IntPtr b0, IntPtr b1, IntPtr b2, ref GhostDeltaPredictor p, IntPtr mask, int o, ref DataStreamWriter w, in StreamCompressionModel m) => Serialize(snap, b0, mask, o, ref w, m);
            public void Serialize(IntPtr snap, IntPtr b, IntPtr mask, int o, ref DataStreamWriter w, in StreamCompressionModel m) { if (CopyFromChangeMask(mask, o, 1) != 0) w.WritePackedIntDelta(TypeCast<int>(snap), TypeCast<int>(b), m); }
            public void Deserialize(ref DataStreamReader r, in StreamCompressionModel m, IntPtr mask, int o, IntPtr snap, IntPtr b) => TypeCast<int>(snap) = CopyFromChangeMask(mask, o, 1) != 0 ? r.ReadPackedIntDelta(TypeCast<int>(b), m) : TypeCast<int>(b);
        }
        struct TransformSnap { public float px, py, pz, rx, ry, rz, rw, s; }
        struct TransformSer : IGhostSerializer
        {
            public int ChangeMaskSizeInBits => 1; public bool HasGhostFields => true; public int SizeInSnapshot => sizeof(TransformSnap);
            public void CopyToSnapshot(in GhostSerializerState s, IntPtr snap, IntPtr comp)
            {
                ref var c = ref TypeCast<LocalTransform>(comp);
                TypeCast<TransformSnap>(snap) = new TransformSnap { px = c.Position.x, py = c.Position.y, pz = c.Position.z, rx = c.Rotation.value.x, ry = c.Rotation.value.y, rz = c.Rotation.value.z, rw = c.Rotation.value.w, s = c.Scale };
            }
            public void CopyFromSnapshot(in GhostDeserializerState s, IntPtr comp, float f, float fr, IntPtr before, IntPtr after)
            {
                // Only the before snapshot is read, and the fractions are ignored, so ghosts jump
                // to each new state. Unity's transform serialization interpolates position and
                // rotation between the two snapshots.
                var t = TypeCast<TransformSnap>(before);
                TypeCast<LocalTransform>(comp) = new LocalTransform { Position = new float3(t.px, t.py, t.pz), Rotation = new quaternion(t.rx, t.ry, t.rz, t.rw), Scale = t.s };
            }
            public void RestoreFromBackup(IntPtr comp, IntPtr backup) => TypeCast<LocalTransform>(comp) = TypeCast<LocalTransform>(backup);
            public void PredictDelta(IntPtr s, IntPtr b1, IntPtr b2, ref GhostDeltaPredictor p) { }
            public void CalculateChangeMask(IntPtr snap, IntPtr b, IntPtr mask, int o)
                => CopyToChangeMask(mask, new ReadOnlySpan<byte>((void*)snap, sizeof(TransformSnap)).SequenceEqual(new ReadOnlySpan<byte>((void*)b, sizeof(TransformSnap))) ? 0u : 1u, o, 1);
            public void SerializeCombined(IntPtr snap, IntPtr b, IntPtr mask, int o, ref DataStreamWriter w, in StreamCompressionModel m) => Serialize(snap, b, mask, o, ref w, m);
            public void SerializeWithPredictedBaseline(IntPtr snap, IntPtr b0, IntPtr b1, IntPtr b2, ref GhostDeltaPredictor p, IntPtr mask, int o, ref DataStreamWriter w, in StreamCompressionModel m) => Serialize(snap, b0, mask, o, ref w, m);
            public void Serialize(IntPtr snap, IntPtr b, IntPtr mask, int o, ref DataStreamWriter w, in StreamCompressionModel m)
            {
                if (CopyFromChangeMask(mask, o, 1) == 0) return;
                // All eight floats are sent unquantized, so the client gets the server's exact
                // values. Unity's default transform variant quantizes position and rotation, so
                // client values there are rounded.
                for (int i = 0; i < 8; i++) w.WritePackedFloatDelta(((float*)snap)[i], ((float*)b)[i], m);
            }
            public void Deserialize(ref DataStreamReader r, in StreamCompressionModel m, IntPtr mask, int o, IntPtr snap, IntPtr b)
            {
                bool ch = CopyFromChangeMask(mask, o, 1) != 0;
                for (int i = 0; i < 8; i++) ((float*)snap)[i] = ch ? r.ReadPackedFloatDelta(((float*)b)[i], m) : ((float*)b)[i];
            }
        }
        static State Make<TC, TS, TSer>() where TC : unmanaged, IComponentData where TS : unmanaged where TSer : unmanaged, IGhostSerializer => new State
        {
            ComponentType = ComponentType.ReadWrite<TC>(), ComponentSize = sizeof(TC), SnapshotSize = sizeof(TS), ChangeMaskBits = default(TSer).ChangeMaskSizeInBits,
            PrefabType = GhostPrefabType.All, SendMask = GhostSendType.AllClients, SendToOwner = SendToOwnerType.All, SerializationStrategyIndex = -1,
            Serialize = new PortableFunctionPointer<SerializeDelegate>((IntPtr st, IntPtr sd, int so, int ss, int mo, IntPtr cd, int c, IntPtr b, ref DataStreamWriter w, ref StreamCompressionModel m, IntPtr esb)
                => ComponentSerializationHelper<TC, TS, TSer>.SerializeComponents(default, st, sd, so, ss, mo, cd, c, b, ref w, m, esb)),
            CopyToSnapshot = new PortableFunctionPointer<CopyToFromSnapshotDelegate>((st, sd, so, ss, cd, cs, c) => ComponentSerializationHelper<TC, TS, TSer>.CopyComponentsToSnapshot(st, sd, so, ss, cd, cs, c, default)),
            CopyFromSnapshot = new PortableFunctionPointer<CopyToFromSnapshotDelegate>((st, sd, so, ss, cd, cs, c) => ComponentSerializationHelper<TC, TS, TSer>.CopyComponentsFromSnapshot(st, sd, so, ss, cd, cs, c, default)),
            Deserialize = new PortableFunctionPointer<DeserializeDelegate>((IntPtr sd, IntPtr bd, ref DataStreamReader r, ref StreamCompressionModel m, IntPtr cm, int o) => default(TSer).Deserialize(ref r, m, cm, o, sd, bd)),
            RestoreFromBackup = new PortableFunctionPointer<RestoreFromBackupDelegate>((c, b) => default(TSer).RestoreFromBackup(c, b)),
        };
        internal static State Owner() => Make<GhostOwner, int, OwnerSer>();
        internal static State Transform() => Make<LocalTransform, TransformSnap, TransformSer>();
    }

    internal sealed class GhostWorldState
    {
        static readonly ConditionalWeakTable<World, GhostWorldState> s_States = new ConditionalWeakTable<World, GhostWorldState>();
        public static GhostWorldState Of(World w) => s_States.GetValue(w, _ => new GhostWorldState());
        public NativeParallelHashMap<SpawnedGhost, Entity> Map = new NativeParallelHashMap<SpawnedGhost, Entity>(64, Allocator.Persistent);
        public readonly Dictionary<int, Entity> ById = new Dictionary<int, Entity>();
        public readonly Dictionary<Entity, ConnGhosts> Conns = new Dictionary<Entity, ConnGhosts>();
        public readonly Dictionary<(int, int), byte[]> Baselines = new Dictionary<(int, int), byte[]>();
        public sealed class ConnGhosts { public readonly HashSet<int> Known = new HashSet<int>(); public readonly Dictionary<(int, int), byte[]> Baselines = new Dictionary<(int, int), byte[]>(); }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true), UpdateAfter(typeof(EndSimulationEntityCommandBufferSystem)), UpdateAfter(typeof(RpcSendSystem))]
    public unsafe partial class GhostSendSystem : SystemBase
    {
        EntityQuery m_Ghosts, m_Conns;
        protected override void OnCreate()
        {
            m_Ghosts = GetEntityQuery(typeof(GhostInstance));
            m_Conns = GetEntityQuery(typeof(NetworkStreamConnection), typeof(NetworkId), typeof(NetworkStreamInGame));
        }
        protected override void OnUpdate()
        {
            var em = EntityManager; var d = Driver.Of(World);
            if (d == null) return;
            var gs = GhostWorldState.Of(World);
            using var ghosts = m_Ghosts.ToEntityArray(Allocator.Temp);
            var live = new Dictionary<int, Entity>();
            foreach (var g in ghosts)
            {
                var gi = em.GetComponentData<GhostInstance>(g);
                if (gi.ghostId == 0)
                {
                    gi.ghostId = d.NextGhostId++; gi.spawnTick = d.Tick;
                    em.SetComponentData(g, gi);
                    gs.Map.TryAdd(new SpawnedGhost { ghostId = gi.ghostId, spawnTick = gi.spawnTick }, g);
                }
                live[gi.ghostId] = g;
            }
            foreach (var kv in gs.ById.Where(kv => !live.ContainsKey(kv.Key)).ToList())
            {
                gs.ById.Remove(kv.Key);
                foreach (var m in gs.Map.ToArray()) if (m.Key.ghostId == kv.Key) gs.Map.Remove(m.Key);
            }
            foreach (var kv in live) gs.ById[kv.Key] = kv.Value;

            using var conns = m_Conns.ToEntityArray(Allocator.Temp);
            foreach (var c in conns.ToArray().Where(x => !gs.Conns.ContainsKey(x))) gs.Conns[c] = new GhostWorldState.ConnGhosts();
            foreach (var c in gs.Conns.Keys.Where(x => !conns.Contains(x)).ToList()) gs.Conns.Remove(c);
            var sstate = new GhostSerializerState { GhostFromEntity = em.GetComponentLookup<GhostInstance>(true) };
            foreach (var c in conns)
            {
                var cg = gs.Conns[c];
                // Every live ghost goes into one message for each connection. When a write fails,
                // the buffer grows fourfold (65536, 262144, 1048576 bytes) and the whole snapshot
                // is rewritten. Unity NetCode instead caps each snapshot packet, picks ghosts by
                // importance and leaves the rest for later ticks.
                int size = 1 << 16;
                while (true)
                {
                    var w = new DataStreamWriter(new byte[size]);
                    var snapshotBaselines = new Dictionary<(int, int), byte[]>(cg.Baselines);
                    Write(em, d, c, cg, live, ref w, &sstate, snapshotBaselines);
                    if (w.HasFailedWrites) { size *= 4; continue; }
                    // The snapshot just written becomes this connection's baseline at once, with
                    // no acknowledgement from the client. Unity NetCode only delta-compresses
                    // against snapshots the client has acked.
                    cg.Baselines.Clear(); foreach (var kv in snapshotBaselines) cg.Baselines[kv.Key] = kv.Value;
                    cg.Known.Clear(); foreach (var id in live.Keys) cg.Known.Add(id);
                    d.Send(c, w.ToBytes());
                    break;
                }
            }
        }

        static GhostMode Mode(EntityManager em, Entity g) => em.HasComponent<GhostPrefabInfo>(g) ? em.GetComponentData<GhostPrefabInfo>(g).Mode : em.HasComponent<PredictedGhost>(g) ? GhostMode.Predicted : GhostMode.Interpolated;

        static void Write(EntityManager em, Driver d, Entity c, GhostWorldState.ConnGhosts cg, Dictionary<int, Entity> live, ref DataStreamWriter w, GhostSerializerState* sstate, Dictionary<(int, int), byte[]> baselines)
        {
            var m = StreamCompressionModel.Default;
            var connId = em.GetComponentData<NetworkId>(c).Value;
            w.WriteByte((byte)Msg.Snapshot); w.WriteUInt(d.Tick.SerializedData);
            var gone = cg.Known.Where(id => !live.ContainsKey(id)).ToList();
            w.WritePackedUInt((uint)gone.Count, m);
            foreach (var id in gone) { w.WritePackedUInt((uint)id, m); foreach (var k in baselines.Keys.Where(k => k.Item1 == id).ToList()) baselines.Remove(k); }
            var born = live.Where(kv => !cg.Known.Contains(kv.Key)).ToList();
            w.WritePackedUInt((uint)born.Count, m);
            foreach (var (id, g) in born)
            {
                var gi = em.GetComponentData<GhostInstance>(g);
                w.WritePackedUInt((uint)id, m); w.WriteUInt(gi.spawnTick.SerializedData);
                w.WriteULong(em.HasComponent<GhostPrefabInfo>(g) ? em.GetComponentData<GhostPrefabInfo>(g).Hash : 0); w.WriteByte((byte)Mode(em, g));
            }
            w.WritePackedUInt((uint)live.Count, m);
            var states = GhostComponentSerializerRegistry.States;
            foreach (var (id, g) in live)
            {
                w.WritePackedUInt((uint)id, m);
                bool owner = em.HasComponent<GhostOwner>(g) && em.GetComponentData<GhostOwner>(g).NetworkId == connId;
                var mode = Mode(em, g); bool predicted = mode == GhostMode.Predicted || (mode == GhostMode.OwnerPredicted && owner);
                var list = new List<int>();
                for (int i = 0; i < states.Count; i++)
                {
                    var s = states[i];
                    if (!em.HasComponent(g, s.ComponentType)) continue;
                    if ((s.SendToOwner & (owner ? SendToOwnerType.SendToOwner : SendToOwnerType.SendToNonOwner)) == 0) continue;
                    if ((s.SendMask & (predicted ? GhostSendType.OnlyPredictedClients : GhostSendType.OnlyInterpolatedClients)) == 0) continue;
                    if ((s.PrefabType & (predicted ? GhostPrefabType.PredictedClient : GhostPrefabType.InterpolatedClient)) == 0) continue;
                    list.Add(i);
                }
                w.WritePackedUInt((uint)list.Count, m);
                foreach (var i in list)
                {
                    var s = states[i];
                    w.WritePackedUInt((uint)i, m);
                    if (s.SerializesEnabledBit != 0) w.WriteRawBits(em.IsComponentEnabled(g, s.ComponentType) ? 1u : 0u, 1);
                    if (s.SerializeBuffer.IsCreated)
                    {
                        var h = (BufferHeader*)em.GetComponentDataRawRO(g, s.ComponentType.TypeIndex); var data = (IntPtr)h->Pointer; int len = h->Length, dyn = 0; var bm = stackalloc uint[s.ChangeMaskBits / 32 + 2];
                        s.SerializeBuffer.Ptr((IntPtr)sstate, IntPtr.Zero, 0, 0, 0, s.ChangeMaskBits, (IntPtr)(&data), (IntPtr)(&len), 1, IntPtr.Zero, ref w, ref m, (IntPtr)bm, IntPtr.Zero, ref dyn, IntPtr.Zero, 0);
                        continue;
                    }
                    var comp = new byte[Math.Max(s.ComponentSize, 16)]; var snap = new byte[Math.Max(s.SnapshotSize, 16)];
                    var mask = new uint[s.ChangeMaskBits / 32 + 2];
                    baselines.TryGetValue((id, i), out var baseline);
                    fixed (byte* cp = comp, sp = snap, bp = baseline ?? Zero) fixed (uint* mp = mask)
                    {
                        if (s.ComponentSize > 0) { var src = em.GetComponentDataRawRO(g, s.ComponentType.TypeIndex); if (src != null) Buffer.MemoryCopy(src, cp, comp.Length, s.ComponentSize); }
                        var bl = (IntPtr)bp;
                        s.Serialize.Ptr((IntPtr)sstate, (IntPtr)sp, 0, s.SnapshotSize, 0, (IntPtr)cp, 1, (IntPtr)(&bl), ref w, ref m, (IntPtr)mp);
                    }
                    baselines[(id, i)] = snap;
                }
            }
        }
    }

    internal static unsafe class GhostReceive
    {
        internal static void Clear(World w)
        {
            var gs = GhostWorldState.Of(w); var em = w.EntityManager;
            foreach (var e in gs.ById.Values) if (em.Exists(e)) em.DestroyEntity(e);
            gs.ById.Clear(); gs.Map.Clear(); gs.Baselines.Clear();
        }
        internal static void Apply(World world, Driver d, ref DataStreamReader r)
        {
            var em = world.EntityManager; var gs = GhostWorldState.Of(world); var m = StreamCompressionModel.Default;
            var tick = new NetworkTick { SerializedData = r.ReadUInt() };
            var next = tick; next.Increment();
            // The client tick moves to one past the snapshot tick, and only forward. Unity NetCode
            // instead keeps the client's prediction tick ahead of the server by an amount based on
            // the estimated round-trip time, and adjusts it gradually.
            if (next.IsNewerThan(d.Tick)) d.Tick = next;
            int n = (int)r.ReadPackedUInt(m);
            for (int i = 0; i < n; i++)
            {
                int id = (int)r.ReadPackedUInt(m);
                if (gs.ById.Remove(id, out var e))
                {
                    if (em.Exists(e)) em.DestroyEntity(e);
                    foreach (var kv in gs.Map.ToArray()) if (kv.Key.ghostId == id) gs.Map.Remove(kv.Key);
                    foreach (var k in gs.Baselines.Keys.Where(k => k.Item1 == id).ToList()) gs.Baselines.Remove(k);
                }
            }
            n = (int)r.ReadPackedUInt(m);
            for (int i = 0; i < n; i++)
            {
                int id = (int)r.ReadPackedUInt(m); var spawn = new NetworkTick { SerializedData = r.ReadUInt() };
                var hash = r.ReadULong(); var mode = (GhostMode)r.ReadByte();
                // Every new ghost is spawned as soon as its snapshot arrives. Unity NetCode delays
                // spawning interpolated ghosts until the client's interpolation tick reaches their
                // spawn tick.
                var e = Spawn(em, hash);
                em.AddComponentData(e, new GhostInstance { ghostId = id, spawnTick = spawn });
                if (mode != GhostMode.Interpolated && !em.HasComponent<PredictedGhost>(e)) em.AddComponent<PredictedGhost>(e);
                gs.ById[id] = e; gs.Map.TryAdd(new SpawnedGhost { ghostId = id, spawnTick = spawn }, e);
            }
            var dstate = new GhostDeserializerState { GhostMap = gs.Map };
            var states = GhostComponentSerializerRegistry.States;
            n = (int)r.ReadPackedUInt(m);
            for (int i = 0; i < n; i++)
            {
                int id = (int)r.ReadPackedUInt(m);
                gs.ById.TryGetValue(id, out var e);
                int count = (int)r.ReadPackedUInt(m);
                for (int j = 0; j < count; j++)
                {
                    int si = (int)r.ReadPackedUInt(m); var s = states[si];
                    bool has = em.Exists(e);
                    if (has && !em.HasComponent(e, s.ComponentType)) em.AddComponent(e, s.ComponentType);
                    if (s.SerializesEnabledBit != 0) { var en = r.ReadRawBits(1) != 0; if (has && s.ComponentType.IsEnableable) em.SetComponentEnabled(e, s.ComponentType, en); }
                    if (s.SerializeBuffer.IsCreated)
                    {
                        int len = (int)r.ReadPackedUInt(m); var snaps = new byte[len * s.SnapshotSize + 16]; var bm = stackalloc uint[s.ChangeMaskBits / 32 + 2];
                        fixed (byte* sp = snaps, zp = Zero)
                        {
                            for (int k = 0; k < len; k++) { ReadMask(ref r, (IntPtr)bm, s.ChangeMaskBits); s.Deserialize.Ptr((IntPtr)(sp + k * s.SnapshotSize), (IntPtr)zp, ref r, ref m, (IntPtr)bm, 0); }
                            if (!has) continue;
                            var h = (BufferHeader*)em.GetComponentDataRawRW(e, s.ComponentType.TypeIndex);
                            if (h->Capacity < len) { var p = (byte*)System.Runtime.InteropServices.NativeMemory.AllocZeroed((nuint)(len * s.ComponentSize)); if (h->Pointer != null) System.Runtime.InteropServices.NativeMemory.Free(h->Pointer); h->Pointer = p; h->Capacity = len; }
                            h->Length = len;
                            s.CopyFromSnapshot.Ptr((IntPtr)(&dstate), (IntPtr)sp, 0, s.SnapshotSize, (IntPtr)h->Pointer, s.ComponentSize, len);
                        }
                        continue;
                    }
                    var comp = new byte[Math.Max(s.ComponentSize, 16)]; var snap = new byte[Math.Max(s.SnapshotSize, 16)];
                    var mask = new uint[s.ChangeMaskBits / 32 + 2];
                    gs.Baselines.TryGetValue((id, si), out var baseline);
                    fixed (byte* cp = comp, sp = snap, bp = baseline ?? Zero) fixed (uint* mp = mask)
                    {
                        ReadMask(ref r, (IntPtr)mp, s.ChangeMaskBits);
                        s.Deserialize.Ptr((IntPtr)sp, (IntPtr)bp, ref r, ref m, (IntPtr)mp, 0);
                        if (has && s.ComponentSize > 0)
                        {
                            var dst = em.GetComponentDataRawRW(e, s.ComponentType.TypeIndex);
                            Buffer.MemoryCopy(dst, cp, comp.Length, s.ComponentSize);
                            s.CopyFromSnapshot.Ptr((IntPtr)(&dstate), (IntPtr)sp, 0, s.SnapshotSize, (IntPtr)cp, s.ComponentSize, 1);
                            em.SetComponentDataRaw(e, s.ComponentType.TypeIndex, cp, s.ComponentSize);
                        }
                    }
                    gs.Baselines[(id, si)] = snap;
                }
                if (em.Exists(e) && em.HasComponent<GhostOwner>(e))
                {
                    if (!em.HasComponent<GhostOwnerIsLocal>(e)) em.AddComponent<GhostOwnerIsLocal>(e);
                    em.SetComponentEnabled<GhostOwnerIsLocal>(e, em.GetComponentData<GhostOwner>(e).NetworkId == d.LocalNetworkId);
                }
            }
        }
        static Entity Spawn(EntityManager em, ulong hash)
        {
            using var q = em.CreateEntityQuery(new EntityQueryDesc { All = new[] { ComponentType.ReadOnly<GhostPrefabInfo>(), ComponentType.ReadOnly<Prefab>() }, Options = EntityQueryOptions.IncludePrefab });
            using var prefabs = q.ToEntityArray(Allocator.Temp);
            foreach (var p in prefabs) if (em.GetComponentData<GhostPrefabInfo>(p).Hash == hash) return em.Instantiate(p);
            return em.CreateEntity();
        }
    }
}
