// Stand-in for Unity.Entities.EntityQuery (+Desc, Builder, Options): matches archetypes, then enabled bits per entity.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    [Flags]
    public enum EntityQueryOptions { IncludePrefab = 1, IncludeDisabledEntities = 2, IgnoreComponentEnabledState = 8, IncludeSystems = 16 }

    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>(), Any = Array.Empty<ComponentType>(), None = Array.Empty<ComponentType>(), Disabled = Array.Empty<ComponentType>(), Absent = Array.Empty<ComponentType>(), Present = Array.Empty<ComponentType>();
        public EntityQueryOptions Options;
        internal static EntityQueryDesc Of(ComponentType[] t) => new EntityQueryDesc { All = t.Where(c => c.AccessModeType != ComponentType.AccessMode.Exclude).ToArray(), None = t.Where(c => c.AccessModeType == ComponentType.AccessMode.Exclude).ToArray() };
    }

    public struct EntityQueryBuilder
    {
        EntityQueryDesc desc;
        public EntityQueryBuilder(Allocator a) { desc = new EntityQueryDesc(); }
        EntityQueryDesc D => desc ??= new EntityQueryDesc();
        EntityQueryBuilder Add(ref ComponentType[] arr, ComponentType.AccessMode m, params Type[] ts) { arr = arr.Concat(ts.Select(t => new ComponentType(t, m))).ToArray(); return this; }
        public EntityQueryBuilder WithAll<T1>() => Add(ref D.All, ComponentType.AccessMode.ReadOnly, typeof(T1));
        public EntityQueryBuilder WithAll<T1, T2>() => Add(ref D.All, ComponentType.AccessMode.ReadOnly, typeof(T1), typeof(T2));
        public EntityQueryBuilder WithAll<T1, T2, T3>() => Add(ref D.All, ComponentType.AccessMode.ReadOnly, typeof(T1), typeof(T2), typeof(T3));
        public EntityQueryBuilder WithAll<T1, T2, T3, T4>() => Add(ref D.All, ComponentType.AccessMode.ReadOnly, typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        public EntityQueryBuilder WithNone<T1>() => Add(ref D.None, ComponentType.AccessMode.Exclude, typeof(T1));
        public EntityQueryBuilder WithNone<T1, T2>() => Add(ref D.None, ComponentType.AccessMode.Exclude, typeof(T1), typeof(T2));
        internal EntityQueryDesc[] Descs => new[] { desc ?? new EntityQueryDesc() };
        /// <summary>
        /// Only one description is ever built here. Unity's builder can add further descriptions
        /// through AddAdditionalQuery.
        /// </summary>
        public EntityQuery Build(EntityManager em) => new EntityQuery(em, Descs);
        public EntityQuery Build(ref SystemState s) => s.GetEntityQuery(this);
    }

    internal unsafe sealed class QueryData
    {
        internal EntityManager Em; internal EntityQueryDesc[] Descs;
        /// <summary>
        /// Nothing here looks at the Disabled component or at IncludeDisabledEntities, so entities
        /// tagged Disabled match like any other. Unity leaves them out unless that option is set or
        /// Disabled is named in the query.
        /// </summary>
        internal bool MatchArch(EntityQueryDesc d, Archetype a)
        {
            bool Named(int t) => d.All.Concat(d.Any).Concat(d.Present).Concat(d.Disabled).Any(c => c.TypeIndex.Value == t);
            var o = d.Options;
            if (a.Prefab && (o & EntityQueryOptions.IncludePrefab) == 0 && !Named(TypeManager.GetTypeIndex<Prefab>())) return false;
            if (a.System && (o & EntityQueryOptions.IncludeSystems) == 0 && !Named(TypeManager.GetTypeIndex<SystemInstance>())) return false;
            foreach (var c in d.All) if (!a.Has(c.TypeIndex)) return false;
            foreach (var c in d.Present) if (!a.Has(c.TypeIndex)) return false;
            foreach (var c in d.Disabled) if (!a.Has(c.TypeIndex)) return false;
            foreach (var c in d.Absent) if (a.Has(c.TypeIndex)) return false;
            foreach (var c in d.None) if (a.Has(c.TypeIndex) && !c.TypeIndex.IsEnableable) return false;
            return d.Any.Length == 0 || d.Any.Any(c => a.Has(c.TypeIndex));
        }
        internal bool MatchRow(EntityQueryDesc d, Chunk ch, int i)
        {
            if ((d.Options & EntityQueryOptions.IgnoreComponentEnabledState) != 0) return true;
            var a = ch.A;
            foreach (var c in d.All) if (c.TypeIndex.IsEnableable && !ch.GetEnabled(a.Col[c.TypeIndex.Value], i)) return false;
            foreach (var c in d.Disabled) if (ch.GetEnabled(a.Col[c.TypeIndex.Value], i)) return false;
            foreach (var c in d.None) if (a.Col.TryGetValue(c.TypeIndex.Value, out var k) && ch.GetEnabled(k, i)) return false;
            return d.Any.Length == 0 || d.Any.Any(c => a.Col.TryGetValue(c.TypeIndex.Value, out var k) && (!c.TypeIndex.IsEnableable || ch.GetEnabled(k, i)));
        }
        internal IEnumerable<(Chunk c, EntityQueryDesc d)> Chunks()
        {
            foreach (var a in Em.m_Archetypes.ToArray())
                foreach (var d in Descs)
                    if (MatchArch(d, a)) { foreach (var c in a.Chunks.ToArray()) if (c.Count > 0) yield return (c, d); break; }
        }
        internal List<Entity> Entities()
        {
            var l = new List<Entity>();
            foreach (var (c, d) in Chunks()) for (int i = 0; i < c.Count; i++) if (MatchRow(d, c, i)) l.Add(c.Entities[i]);
            return l;
        }
        internal unsafe bool Matches(Entity e)
        {
            if (!Em.Exists(e)) return false;
            var r = Em.m_Recs[e.Index];
            foreach (var d in Descs) if (MatchArch(d, r.C.A)) return MatchRow(d, r.C, r.I);
            return false;
        }
    }

    public unsafe struct EntityQuery : IDisposable, IEquatable<EntityQuery>
    {
        internal QueryData q;
        internal EntityQuery(EntityManager em, params EntityQueryDesc[] d) { q = new QueryData { Em = em, Descs = d }; }
        internal List<Entity> Entities() => q.Entities();
        public bool IsEmpty => q.Entities().Count == 0;
        public bool IsEmptyIgnoreFilter => !q.Chunks().Any(); // archetypes only: enabled bits aren't read
        public int CalculateEntityCount() => q.Entities().Count;
        public bool Matches(Entity e) => q.Matches(e);
        public NativeArray<Entity> ToEntityArray(Allocator a) => new NativeArray<Entity>(q.Entities().ToArray(), a);
        public NativeArray<T> ToComponentDataArray<T>(Allocator a) where T : struct, IComponentData { var em = q.Em; return new NativeArray<T>(q.Entities().Select(e => em.GetComponentData<T>(e)).ToArray(), a); }
        public T[] ToComponentArray<T>() where T : class { var em = q.Em; return q.Entities().Select(e => em.GetComponentObject<T>(e)).ToArray(); }
        Entity Single(Type t)
        {
            var l = q.Entities();
            if (l.Count != 1) throw new InvalidOperationException($"GetSingleton<{t?.Name}>() requires exactly one entity, found {l.Count}");
            return l[0];
        }
        public T GetSingleton<T>() where T : struct, IComponentData => q.Em.GetComponentData<T>(Single(typeof(T)));
        public RefRW<T> GetSingletonRW<T>() where T : struct, IComponentData => q.Em.GetComponentDataRW<T>(Single(typeof(T)));
        public bool TryGetSingleton<T>(out T v) where T : struct, IComponentData { var l = q.Entities(); v = l.Count == 1 ? q.Em.GetComponentData<T>(l[0]) : default; return l.Count == 1; }
        public bool HasSingleton<T>() => q.Entities().Count == 1;
        public Entity GetSingletonEntity() => Single(null);
        public bool TryGetSingletonEntity<T>(out Entity e) { var l = q.Entities(); e = l.Count == 1 ? l[0] : Entity.Null; return l.Count == 1; }
        public DynamicBuffer<T> GetSingletonBuffer<T>(bool ro = false) where T : struct, IBufferElementData => q.Em.GetBuffer<T>(Single(typeof(T)));
        public bool TryGetSingletonBuffer<T>(out DynamicBuffer<T> b, bool ro = false) where T : struct, IBufferElementData { var l = q.Entities(); b = l.Count == 1 ? q.Em.GetBuffer<T>(l[0]) : default; return l.Count == 1; }
        /// <summary>
        /// Does nothing, because the query holds only managed references and stays usable after
        /// this call. Unity's Dispose releases the query.
        /// </summary>
        public void Dispose() { }
        public bool Equals(EntityQuery o) => q == o.q;
        public override bool Equals(object o) => o is EntityQuery e && Equals(e);
        public override int GetHashCode() => q?.GetHashCode() ?? 0;
    }

    public static class SystemAPIQueryBuilderExtensions
    {
        public static EntityQuery Build(this EntityQueryBuilder b) => (SystemImpl.Current ?? throw new InvalidOperationException("SystemAPI.QueryBuilder().Build() may only be used inside a system")).State.GetEntityQuery(b);
    }
}
