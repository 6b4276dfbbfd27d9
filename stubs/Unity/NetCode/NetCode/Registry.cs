// Stand-in for the registration NetCode's source generator emits: finds every generated ghost component serializer (static GetState(ref SystemState)), RPC serializer and input type, as NetCode registers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode.LowLevel.Unsafe;

namespace Unity.NetCode
{
    public static unsafe class GhostComponentSerializerRegistry
    {
        internal static readonly List<GhostComponentSerializer.State> States = new List<GhostComponentSerializer.State>();
        public static IReadOnlyList<GhostComponentSerializer.State> Serializers => States;
        public static void Register(GhostComponentSerializer.State state)
        {
            lock (States)
            {
                if (!state.Serialize.IsCreated && !state.SerializeBuffer.IsCreated || !state.Deserialize.IsCreated || !state.CopyFromSnapshot.IsCreated) return;
                if (States.Any(s => s.ComponentType.TypeIndex == state.ComponentType.TypeIndex)) return;
                if (state.SnapshotSize > GhostComponentSerializer.Zero.Length) throw new ArgumentException("snapshot too large");
                States.Add(state);
            }
        }
    }

    internal static unsafe class NetCodeRegistry
    {
        static bool s_Done;
        static readonly Dictionary<ulong, Type> s_RpcById = new Dictionary<ulong, Type>();
        static readonly Dictionary<Type, ulong> s_RpcId = new Dictionary<Type, ulong>();
        static readonly Dictionary<Type, Type> s_RpcSerializer = new Dictionary<Type, Type>();
        internal static readonly List<(Type input, Type helper)> Inputs = new List<(Type, Type)>();

        internal static ulong Hash(string s) { ulong h = 14695981039346656037; foreach (var c in s) h = (h ^ c) * 1099511628211; return h; }
        static IEnumerable<Type> AllTypes() { TypeManager.Initialize(); return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }); }

        internal static void Discover(ref SystemState state)
        {
            lock (s_RpcById)
            {
                if (s_Done) return;
                var types = AllTypes().OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
                var args = new object[] { state };
                foreach (var t in types)
                {
                    var m = t.GetMethod("GetState", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(SystemState).MakeByRefType() }, null);
                    if (m == null || m.ReturnType != typeof(GhostComponentSerializer.State) || t.ContainsGenericParameters) continue;
                    try { GhostComponentSerializerRegistry.Register((GhostComponentSerializer.State)m.Invoke(null, args)); }
                    catch (Exception e) { UnityEngine.Debug.LogWarning($"NetCode: serializer {t.Name} not registered: {e.InnerException?.Message ?? e.Message}"); }
                }
                GhostComponentSerializerRegistry.Register(BuiltinSerializers.Owner());
                GhostComponentSerializerRegistry.Register(BuiltinSerializers.Transform());
                foreach (var t in types)
                {
                    if (!t.IsValueType || t.ContainsGenericParameters) continue;
                    if (typeof(IRpcCommand).IsAssignableFrom(t)) { var id = Hash(t.FullName); s_RpcById[id] = t; s_RpcId[t] = id; }
                    foreach (var i in t.GetInterfaces().Where(i => i.IsGenericType))
                    {
                        if (i.GetGenericTypeDefinition() == typeof(IRpcCommandSerializer<>)) s_RpcSerializer[i.GetGenericArguments()[0]] = t;
                        if (i.GetGenericTypeDefinition() == typeof(IInputEventHelper<>)) { var it = i.GetGenericArguments()[0]; Inputs.RemoveAll(x => x.input == it); Inputs.Add((it, t)); }
                    }
                    if (typeof(IInputComponentData).IsAssignableFrom(t) && !Inputs.Any(x => x.input == t)) Inputs.Add((t, typeof(NoInputEvents<>).MakeGenericType(t)));
                }
                foreach (var t in s_RpcSerializer.Keys) if (!s_RpcId.ContainsKey(t)) { var id = Hash(t.FullName); s_RpcById[id] = t; s_RpcId[t] = id; }
                s_Done = true;
            }
        }

        internal static RpcSerializerState SerializerState(EntityManager em) => new RpcSerializerState { GhostFromEntity = em.GetComponentLookup<GhostInstance>(true) };

        internal static byte[] SerializeRpc(EntityManager em, Entity e)
        {
            foreach (var ct in em.GetComponentTypes(e).ToArray())
            {
                var t = ct.GetManagedType();
                if (t == null || !s_RpcId.TryGetValue(t, out var id)) continue;
                if (s_RpcSerializer.TryGetValue(t, out var ser))
                    return (byte[])typeof(NetCodeRegistry).GetMethod(nameof(SerializeWith), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(ser, t).Invoke(null, new object[] { em, e, id });
                // An RPC type with no serializer type is sent as the raw bytes of its component.
                // With NetCode's source generator, every RPC gets a generated serializer, so
                // NetCode has no such raw path.
                var w = new DataStreamWriter(new byte[4096]);
                w.WriteByte((byte)Msg.Rpc); w.WriteULong(id);
                var size = ct.IsZeroSized ? 0 : TypeManager.GetTypeInfo(ct.TypeIndex).TypeSize;
                w.WriteUShort((ushort)size);
                if (size > 0) w.WriteBytes(new ReadOnlySpan<byte>(em.GetComponentDataRawRO(e, ct.TypeIndex), size));
                return w.ToBytes();
            }
            return null;
        }
        static byte[] SerializeWith<TSer, T>(EntityManager em, Entity e, ulong id) where TSer : struct, IRpcCommandSerializer<T> where T : unmanaged, IComponentData
        {
            var w = new DataStreamWriter(new byte[4096]);
            w.WriteByte((byte)Msg.Rpc); w.WriteULong(id);
            default(TSer).Serialize(ref w, SerializerState(em), em.GetComponentData<T>(e));
            return w.HasFailedWrites ? null : w.ToBytes();
        }

        internal static void ReceiveRpc(World world, Entity conn, ref DataStreamReader r)
        {
            var em = world.EntityManager; var id = r.ReadULong();
            if (!s_RpcById.TryGetValue(id, out var t)) { UnityEngine.Debug.LogError($"NetCode: unknown RPC {id}"); return; }
            if (s_RpcSerializer.TryGetValue(t, out var ser))
            {
                var exec = typeof(IRpcCommandSerializer<>).MakeGenericType(t).GetMethod("CompileExecute").Invoke(Activator.CreateInstance(ser), null);
                var p = new RpcExecutor.Parameters { Reader = r, Connection = conn, EntityManager = em, DeserializerState = new RpcDeserializerState { ghostMap = GhostWorldState.Of(world).Map } };
                ((PortableFunctionPointer<RpcExecutor.ExecuteDelegate>)exec).Ptr(ref p);
                return;
            }
            var ct = ComponentType.ReadWrite(t); int size = r.ReadUShort();
            var e = em.CreateEntity();
            em.AddComponent(e, ct);
            if (size > 0) { var buf = new byte[size]; r.ReadBytes(buf); fixed (byte* b = buf) em.SetComponentDataRaw(e, ct.TypeIndex, b, size); }
            em.AddComponentData(e, new ReceiveRpcCommandRequest { SourceConnection = conn });
        }
    }

    internal struct NoInputEvents<T> : IInputEventHelper<T> where T : unmanaged, IInputComponentData
    {
        public void DecrementEvents(ref T input, in T prevInput) { }
        public void IncrementEvents(ref T input, in T lastInput) { }
    }
}
