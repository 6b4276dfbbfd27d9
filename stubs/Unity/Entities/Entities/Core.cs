// Stand-in for Unity.Entities core types: component interfaces, Entity, TypeIndex, ComponentType, TypeManager, attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Entities.LowLevel.Unsafe;

namespace Unity.Entities
{
    public interface IComponentData : IQueryTypeParameter { }
    public interface IBufferElementData { }
    public interface ISharedComponentData : IQueryTypeParameter { }
    public interface IEnableableComponent { }
    public interface ICleanupComponentData { }
    public interface IQueryTypeParameter { }
    public interface IAspect : IQueryTypeParameter { }
    public struct Prefab : IComponentData { }
    public struct Simulate : IComponentData, IEnableableComponent { }
    public struct SystemInstance : IComponentData { }
    public struct LinkedEntityGroup : IBufferElementData { public Entity Value; public static implicit operator LinkedEntityGroup(Entity e) => new LinkedEntityGroup { Value = e }; }

    /// <summary>
    /// The capacity is discarded in this stub, unlike Unity, which uses it to size a buffer's
    /// storage inside the chunk; here a buffer's in-chunk size is always just its header.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)] public sealed class InternalBufferCapacityAttribute : Attribute { public InternalBufferCapacityAttribute(int c) { } }
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)] public sealed class BakingTypeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)] public sealed class TemporaryBakingTypeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Parameter)] public sealed class ChunkIndexInQueryAttribute : Attribute { }

    public struct Entity : IEquatable<Entity>, IComparable<Entity>
    {
        public int Index; public int Version;
        public static Entity Null => default;
        public bool Equals(Entity o) => Index == o.Index && Version == o.Version;
        public override bool Equals(object o) => o is Entity e && Equals(e);
        public override int GetHashCode() => Index * 397 ^ Version;
        public int CompareTo(Entity o) => Index != o.Index ? Index.CompareTo(o.Index) : Version.CompareTo(o.Version);
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
        public override string ToString() => Equals(Null) ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public struct TypeIndex : IEquatable<TypeIndex>, IComparable<TypeIndex>
    {
        public int Value;
        public static TypeIndex Null => default;
        internal TypeManager.TypeInfo Info => TypeManager.GetTypeInfo(this);
        public bool IsBuffer => Value != 0 && Info.Kind == TypeManager.Kind.Buffer;
        public bool IsComponentType => Value != 0 && Info.Kind != TypeManager.Kind.Buffer && Info.Kind != TypeManager.Kind.Shared;
        public bool IsEnableable => Value != 0 && Info.IsEnableable;
        public bool IsZeroSized => Value != 0 && Info.IsZeroSized;
        public bool Equals(TypeIndex o) => Value == o.Value;
        public override bool Equals(object o) => o is TypeIndex t && Equals(t);
        public override int GetHashCode() => Value;
        public int CompareTo(TypeIndex o) => Value.CompareTo(o.Value);
        public static bool operator ==(TypeIndex a, TypeIndex b) => a.Value == b.Value;
        public static bool operator !=(TypeIndex a, TypeIndex b) => a.Value != b.Value;
        public static implicit operator int(TypeIndex t) => t.Value;
        public override string ToString() => Value == 0 ? "Null" : Info.Type.Name;
    }

    public struct ComponentType : IEquatable<ComponentType>
    {
        public enum AccessMode { ReadWrite, ReadOnly, Exclude }
        public TypeIndex TypeIndex; public AccessMode AccessModeType;
        public ComponentType(Type t, AccessMode m = AccessMode.ReadWrite) { TypeIndex = TypeManager.GetTypeIndex(t); AccessModeType = m; }
        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T));
        public static ComponentType ReadWrite(Type t) => new ComponentType(t);
        public static ComponentType ReadWrite(TypeIndex t) => new ComponentType { TypeIndex = t };
        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);
        public static ComponentType ReadOnly(Type t) => new ComponentType(t, AccessMode.ReadOnly);
        public static ComponentType Exclude<T>() => new ComponentType(typeof(T), AccessMode.Exclude);
        public static implicit operator ComponentType(Type t) => new ComponentType(t);
        public Type GetManagedType() => TypeManager.GetType(TypeIndex);
        public bool IsBuffer => TypeIndex.IsBuffer;
        public bool IsComponent => TypeIndex.IsComponentType;
        public bool IsZeroSized => TypeIndex.IsZeroSized;
        public bool IsEnableable => TypeIndex.IsEnableable;
        public bool Equals(ComponentType o) => TypeIndex == o.TypeIndex && AccessModeType == o.AccessModeType;
        public override bool Equals(object o) => o is ComponentType c && Equals(c);
        public override int GetHashCode() => TypeIndex.Value * 5 + (int)AccessModeType;
        public override string ToString() => TypeIndex.ToString();
    }

    public struct SystemTypeIndex : IEquatable<SystemTypeIndex>
    {
        public int Value; internal Type Type => TypeManager.s_SystemTypes[Value];
        public bool Equals(SystemTypeIndex o) => Value == o.Value;
        public override int GetHashCode() => Value;
        public override bool Equals(object o) => o is SystemTypeIndex s && Equals(s);
    }

    public static unsafe class TypeManager
    {
        // As Unity's player, whose script assemblies are all loaded at start: loads what the loaded assemblies reference.
        static bool s_Initialized;
        /// <summary>
        /// Only loads assemblies and registers no types, unlike Unity, which builds its table of
        /// component types here; in this stub a type gets its index lazily on the first
        /// GetTypeIndex call.
        /// </summary>
        public static void Initialize()
        {
            if (s_Initialized) return; s_Initialized = true;
            var seen = new HashSet<string>(); var todo = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (todo.Count > 0)
                foreach (var r in todo.Pop().GetReferencedAssemblies())
                    if (!r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft") && seen.Add(r.Name)) try { todo.Push(Assembly.Load(r)); } catch (Exception) { }
        }

        internal enum Kind { Unmanaged, Buffer, Managed, Shared }
        public sealed class TypeInfo
        {
            public Type Type; public int TypeSize, SizeInChunk, ElementSize;
            public bool IsZeroSized, IsEnableable, HasEntities;
            internal Kind Kind; internal int[] EntityOffsets; internal bool IsBakingType;
        }
        static readonly List<TypeInfo> s_Infos = new List<TypeInfo> { null };
        static readonly Dictionary<Type, TypeIndex> s_Index = new Dictionary<Type, TypeIndex>();
        internal static readonly List<Type> s_SystemTypes = new List<Type> { null };
        static readonly Dictionary<Type, SystemTypeIndex> s_SystemIndex = new Dictionary<Type, SystemTypeIndex>();
        static readonly object s_Lock = new object();

        public static TypeIndex GetTypeIndex<T>() => GetTypeIndex(typeof(T));
        /// <summary>
        /// Any non-null type is given a new index on first request here, while Unity's indices come
        /// from the table built during initialization.
        /// </summary>
        public static TypeIndex GetTypeIndex(Type t)
        {
            lock (s_Lock)
            {
                if (t == null) return TypeIndex.Null;
                if (s_Index.TryGetValue(t, out var ti)) return ti;
                ti = new TypeIndex { Value = s_Infos.Count };
                var info = new TypeInfo { Type = t, IsEnableable = typeof(IEnableableComponent).IsAssignableFrom(t) };
                info.IsBakingType = t.IsDefined(typeof(BakingTypeAttribute), false) || t.IsDefined(typeof(TemporaryBakingTypeAttribute), false);
                bool refs = !t.IsValueType || (bool)typeof(RuntimeHelpers).GetMethod("IsReferenceOrContainsReferences").MakeGenericMethod(t).Invoke(null, null);
                if (typeof(ISharedComponentData).IsAssignableFrom(t)) { info.Kind = Kind.Shared; info.TypeSize = t.IsValueType ? SizeOf(t) : 0; }
                else if (typeof(IBufferElementData).IsAssignableFrom(t))
                {
                    info.Kind = Kind.Buffer; info.ElementSize = info.TypeSize = SizeOf(t); info.SizeInChunk = sizeof(BufferHeader);
                    info.EntityOffsets = EntityOffsets(t);
                }
                else if (refs) info.Kind = Kind.Managed;
                else
                {
                    info.Kind = Kind.Unmanaged;
                    info.IsZeroSized = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length == 0;
                    info.TypeSize = info.SizeInChunk = info.IsZeroSized ? 0 : SizeOf(t);
                    info.EntityOffsets = EntityOffsets(t);
                }
                info.HasEntities = info.EntityOffsets?.Length > 0;
                s_Infos.Add(info); s_Index[t] = ti;
                return ti;
            }
        }
        public static TypeInfo GetTypeInfo(TypeIndex t) { lock (s_Lock) return s_Infos[t.Value]; }
        public static TypeInfo GetTypeInfo<T>() => GetTypeInfo(GetTypeIndex<T>());
        public static Type GetType(TypeIndex t) => t.Value == 0 ? null : GetTypeInfo(t).Type;
        public static SystemTypeIndex GetSystemTypeIndex<T>() => GetSystemTypeIndex(typeof(T));
        public static SystemTypeIndex GetSystemTypeIndex(Type t)
        {
            lock (s_Lock)
            {
                if (s_SystemIndex.TryGetValue(t, out var s)) return s;
                s = new SystemTypeIndex { Value = s_SystemTypes.Count }; s_SystemTypes.Add(t); s_SystemIndex[t] = s; return s;
            }
        }
        public static Type GetSystemType(SystemTypeIndex s) => s.Type;

        internal static int SizeOf(Type t) => t.IsValueType ? (int)typeof(Unsafe).GetMethod("SizeOf").MakeGenericMethod(t).Invoke(null, null) : IntPtr.Size;
        static byte[] Bytes<T>(object o) { var b = new byte[Unsafe.SizeOf<T>()]; Unsafe.WriteUnaligned(ref b[0], (T)o); return b; }
        static readonly MethodInfo s_Bytes = typeof(TypeManager).GetMethod(nameof(Bytes), BindingFlags.NonPublic | BindingFlags.Static);
        static void Paths(Type t, List<FieldInfo> path, List<FieldInfo[]> res, int depth)
        {
            if (depth > 8) return;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var ft = f.FieldType;
                if (ft == typeof(Entity)) { path.Add(f); res.Add(path.ToArray()); path.RemoveAt(path.Count - 1); }
                else if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && !ft.IsPointer && ft.GetCustomAttribute<FixedBufferAttribute>() == null && f.GetCustomAttribute<FixedBufferAttribute>() == null) { path.Add(f); Paths(ft, path, res, depth + 1); path.RemoveAt(path.Count - 1); }
            }
        }
        static object SetPath(object box, FieldInfo[] p, int i, object v)
        {
            if (i == p.Length - 1) { p[i].SetValue(box, v); return box; }
            var inner = p[i].GetValue(box); p[i].SetValue(box, SetPath(inner, p, i + 1, v)); return box;
        }
        static int[] EntityOffsets(Type t)
        {
            var res = new List<FieldInfo[]>(); Paths(t, new List<FieldInfo>(), res, 0);
            if (res.Count == 0) return Array.Empty<int>();
            var outp = new List<int>(); var mark = new Entity { Index = 0x5A3C1E2B, Version = 0x4B1D2C3E };
            var bytesOf = s_Bytes.MakeGenericMethod(t);
            foreach (var p in res)
            {
                var box = SetPath(Activator.CreateInstance(t), p, 0, mark);
                var b = (byte[])bytesOf.Invoke(null, new[] { box });
                for (int o = 0; o + 8 <= b.Length; o++) if (BitConverter.ToInt32(b, o) == mark.Index && BitConverter.ToInt32(b, o + 4) == mark.Version) { outp.Add(o); break; }
            }
            return outp.ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
        public Type GroupType { get; }
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)] public sealed class UpdateBeforeAttribute : Attribute { public UpdateBeforeAttribute(Type t) { SystemType = t; } public Type SystemType { get; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)] public sealed class UpdateAfterAttribute : Attribute { public UpdateAfterAttribute(Type t) { SystemType = t; } public Type SystemType { get; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Assembly)] public sealed class DisableAutoCreationAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)] public sealed class RequireMatchingQueriesForUpdateAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class WorldSystemFilterAttribute : Attribute
    {
        public WorldSystemFilterFlags FilterFlags, ChildDefaultFilterFlags;
        public WorldSystemFilterAttribute(WorldSystemFilterFlags flags, WorldSystemFilterFlags childDefaultFlags = WorldSystemFilterFlags.Default) { FilterFlags = flags; ChildDefaultFilterFlags = childDefaultFlags; }
    }
    [Flags]
    public enum WorldSystemFilterFlags : uint
    {
        Default = 1 << 0, Presentation = 1 << 3, LocalSimulation = 1 << 4, ServerSimulation = 1 << 5, ClientSimulation = 1 << 6, ThinClientSimulation = 1 << 7, BakingSystem = 1 << 8
    }
    [Flags]
    public enum WorldFlags : int { Live = 1, Editor = Live | 2, Game = Live | 4, Simulation = 1 << 3, Conversion = 1 << 4, GameServer = Game | 1 << 8, GameClient = Game | 1 << 9, GameThinClient = Game | 1 << 10 }

    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)] public sealed class WithAllAttribute : Attribute { public Type[] Types; public WithAllAttribute(params Type[] t) { Types = t; } }
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)] public sealed class WithNoneAttribute : Attribute { public Type[] Types; public WithNoneAttribute(params Type[] t) { Types = t; } }
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)] public sealed class WithDisabledAttribute : Attribute { public Type[] Types; public WithDisabledAttribute(params Type[] t) { Types = t; } }
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)] public sealed class WithOptionsAttribute : Attribute { public EntityQueryOptions Options; public WithOptionsAttribute(EntityQueryOptions o) { Options = o; } }
}
