// Stand-in for Unity.Entities.SystemAPI (normally source-generated): queries, component access, singletons and time for the running system.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Core;

namespace Unity.Entities
{
    public abstract class QueryEnumerableBase<TSelf> where TSelf : QueryEnumerableBase<TSelf>
    {
        internal QuerySpec s;
        TSelf A(ref ComponentType[] a, params Type[] t) { QuerySpec.Add(ref a, t); return (TSelf)this; }
        public TSelf WithAll<T1>() => A(ref s.Desc.All, typeof(T1));
        public TSelf WithAll<T1, T2>() => A(ref s.Desc.All, typeof(T1), typeof(T2));
        public TSelf WithNone<T1>() => A(ref s.Desc.None, typeof(T1));
        public TSelf WithOptions(EntityQueryOptions o) { s.Desc.Options = o; return (TSelf)this; }
        internal IEnumerable<Entity> Ents() { var q = s.Build(); foreach (var e in q.Entities()) if (q.q.Em.Exists(e)) yield return e; }
        internal EntityManager Em => s.Sys.World.EntityManager;
    }
    public sealed class QueryEnumerable<T1> : QueryEnumerableBase<QueryEnumerable<T1>>, IEnumerable<T1>
    {
        internal QueryEnumerable(SystemImpl sys) { s = new QuerySpec(sys, typeof(T1)); }
        public QueryEnumerableWithEntity<T1> WithEntityAccess() => new QueryEnumerableWithEntity<T1> { s = s };
        public IEnumerator<T1> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return QueryItem<T1>.Make(em, e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1> : QueryEnumerableBase<QueryEnumerableWithEntity<T1>>, IEnumerable<(T1, Entity)>
    {
        public IEnumerator<(T1, Entity)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerable<T1, T2> : QueryEnumerableBase<QueryEnumerable<T1, T2>>, IEnumerable<(T1, T2)>
    {
        internal QueryEnumerable(SystemImpl sys) { s = new QuerySpec(sys, typeof(T1), typeof(T2)); }
        public QueryEnumerableWithEntity<T1, T2> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2> { s = s };
        public IEnumerator<(T1, T2)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e)); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1, T2> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2>>, IEnumerable<(T1, T2, Entity)>
    {
        public IEnumerator<(T1, T2, Entity)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e), e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerable<T1, T2, T3> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3>>, IEnumerable<(T1, T2, T3)>
    {
        internal QueryEnumerable(SystemImpl sys) { s = new QuerySpec(sys, typeof(T1), typeof(T2), typeof(T3)); }
        public QueryEnumerableWithEntity<T1, T2, T3> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3> { s = s };
        public IEnumerator<(T1, T2, T3)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e), QueryItem<T3>.Make(em, e)); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1, T2, T3> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3>>, IEnumerable<(T1, T2, T3, Entity)>
    {
        public IEnumerator<(T1, T2, T3, Entity)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e), QueryItem<T3>.Make(em, e), e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerable<T1, T2, T3, T4> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3, T4>>, IEnumerable<(T1, T2, T3, T4)>
    {
        internal QueryEnumerable(SystemImpl sys) { s = new QuerySpec(sys, typeof(T1), typeof(T2), typeof(T3), typeof(T4)); }
        public QueryEnumerableWithEntity<T1, T2, T3, T4> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3, T4> { s = s };
        public IEnumerator<(T1, T2, T3, T4)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e), QueryItem<T3>.Make(em, e), QueryItem<T4>.Make(em, e)); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1, T2, T3, T4> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3, T4>>, IEnumerable<(T1, T2, T3, T4, Entity)>
    {
        public IEnumerator<(T1, T2, T3, T4, Entity)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e), QueryItem<T3>.Make(em, e), QueryItem<T4>.Make(em, e), e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerable<T1, T2, T3, T4, T5> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3, T4, T5>>, IEnumerable<(T1, T2, T3, T4, T5)>
    {
        internal QueryEnumerable(SystemImpl sys) { s = new QuerySpec(sys, typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5)); }
        public QueryEnumerableWithEntity<T1, T2, T3, T4, T5> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3, T4, T5> { s = s };
        public IEnumerator<(T1, T2, T3, T4, T5)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e), QueryItem<T3>.Make(em, e), QueryItem<T4>.Make(em, e), QueryItem<T5>.Make(em, e)); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1, T2, T3, T4, T5> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3, T4, T5>>, IEnumerable<(T1, T2, T3, T4, T5, Entity)>
    {
        public IEnumerator<(T1, T2, T3, T4, T5, Entity)> GetEnumerator() { var em = Em; foreach (var e in Ents()) yield return (QueryItem<T1>.Make(em, e), QueryItem<T2>.Make(em, e), QueryItem<T3>.Make(em, e), QueryItem<T4>.Make(em, e), QueryItem<T5>.Make(em, e), e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public static class SystemAPI
    {
        /// <summary>
        /// Unlike Unity, where SystemAPI calls are rewritten at compile time by a source generator,
        /// this stub looks up the running system at run time from SystemImpl.Current and throws
        /// only when no system is running.
        /// </summary>
        static SystemImpl S => SystemImpl.Current ?? throw new InvalidOperationException("SystemAPI may only be used inside a system");
        static EntityManager Em => S.World.EntityManager;
        static EntityQuery Single<T>() => S.GetQuery(new[] { new EntityQueryDesc { All = new[] { ComponentType.ReadOnly<T>() }, Options = EntityQueryOptions.IncludeSystems } });
        public static QueryEnumerable<T1> Query<T1>() => new QueryEnumerable<T1>(S);
        public static QueryEnumerable<T1, T2> Query<T1, T2>() => new QueryEnumerable<T1, T2>(S);
        public static QueryEnumerable<T1, T2, T3> Query<T1, T2, T3>() => new QueryEnumerable<T1, T2, T3>(S);
        public static QueryEnumerable<T1, T2, T3, T4> Query<T1, T2, T3, T4>() => new QueryEnumerable<T1, T2, T3, T4>(S);
        public static QueryEnumerable<T1, T2, T3, T4, T5> Query<T1, T2, T3, T4, T5>() => new QueryEnumerable<T1, T2, T3, T4, T5>(S);
        public static EntityQueryBuilder QueryBuilder() => new EntityQueryBuilder(Unity.Collections.Allocator.Temp);
        public static TimeData Time => S.World.Time;
        public static T GetComponent<T>(Entity e) where T : struct, IComponentData => Em.GetComponentData<T>(e);
        public static bool HasComponent<T>(Entity e) => Em.HasComponent<T>(e);
        public static RefRW<T> GetComponentRW<T>(Entity e) where T : struct, IComponentData => Em.GetComponentDataRW<T>(e);
        public static RefRO<T> GetComponentRO<T>(Entity e) where T : struct, IComponentData { unsafe { return new RefRO<T>(Em.GetComponentDataRawRW(e, TypeManager.GetTypeIndex<T>())); } }
        public static ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct, IComponentData => Em.GetComponentLookup<T>(isReadOnly);
        public static BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : struct, IBufferElementData => Em.GetBufferLookup<T>(isReadOnly);
        public static T GetSingleton<T>() where T : struct, IComponentData => Single<T>().GetSingleton<T>();
        public static RefRW<T> GetSingletonRW<T>() where T : struct, IComponentData => Single<T>().GetSingletonRW<T>();
        public static bool TryGetSingleton<T>(out T v) where T : struct, IComponentData => Single<T>().TryGetSingleton(out v);
        public static bool HasSingleton<T>() => Single<T>().HasSingleton<T>();
        public static Entity GetSingletonEntity<T>() => Single<T>().GetSingletonEntity();
        public static bool TryGetSingletonEntity<T>(out Entity e) => Single<T>().TryGetSingletonEntity<T>(out e);
        /// <summary>
        /// isReadOnly is ignored here and the buffer is fetched the same way either way, whereas
        /// Unity uses the flag to request read-only rather than read-write access.
        /// </summary>
        public static DynamicBuffer<T> GetSingletonBuffer<T>(bool isReadOnly = false) where T : struct, IBufferElementData => Single<T>().GetSingletonBuffer<T>();
        /// <summary>
        /// isReadOnly is ignored here as well, unlike Unity, which uses it to choose read-only
        /// access.
        /// </summary>
        public static bool TryGetSingletonBuffer<T>(out DynamicBuffer<T> b, bool isReadOnly = false) where T : struct, IBufferElementData => Single<T>().TryGetSingletonBuffer(out b);
    }
}
