// Stand-in for the Entities source generators: query element factories (RefRW/RefRO/EnabledRef*/DynamicBuffer/aspects/values) and reflection runners for IJobEntity and Entities.ForEach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Entities.LowLevel.Unsafe;

namespace Unity.Entities
{
    internal enum Need { All, Present, None }
    internal sealed unsafe class ItemKind
    {
        internal Func<EntityManager, Entity, object> Make; internal Action<EntityManager, Entity, object> Write;
        internal List<(ComponentType t, Need n)> Req = new List<(ComponentType, Need)>();
        static readonly Dictionary<Type, ItemKind> s_Cache = new Dictionary<Type, ItemKind>();
        static readonly BindingFlags SF = BindingFlags.NonPublic | BindingFlags.Static;
        static Func<EntityManager, Entity, object> F(string name, Type x) => (Func<EntityManager, Entity, object>)Delegate.CreateDelegate(typeof(Func<EntityManager, Entity, object>), typeof(ItemKind).GetMethod(name, SF).MakeGenericMethod(x));
        static object RW<X>(EntityManager em, Entity e) where X : struct => new RefRW<X>(em.GetComponentDataRawRW(e, TypeManager.GetTypeIndex<X>()));
        static object RO<X>(EntityManager em, Entity e) where X : struct => new RefRO<X>(em.GetComponentDataRawRW(e, TypeManager.GetTypeIndex<X>()));
        static object ERW<X>(EntityManager em, Entity e) where X : struct { int c = em.ColOf(e, TypeManager.GetTypeIndex<X>(), out var r); return new EnabledRefRW<X>(r.C.Enabled + c * 2 + (r.I >> 6), r.I & 63); }
        static object ERO<X>(EntityManager em, Entity e) where X : struct { int c = em.ColOf(e, TypeManager.GetTypeIndex<X>(), out var r); return new EnabledRefRO<X>(r.C.Enabled + c * 2 + (r.I >> 6), r.I & 63); }
        static object Buf<X>(EntityManager em, Entity e) where X : struct => new DynamicBuffer<X>((BufferHeader*)em.GetComponentDataRawRW(e, TypeManager.GetTypeIndex<X>()));
        static object Val<X>(EntityManager em, Entity e) where X : struct { var t = TypeManager.GetTypeIndex<X>(); var p = em.GetComponentDataRawRW(e, t); return t.IsZeroSized || p == null ? default(X) : Unsafe.Read<X>(p); }
        static void WVal<X>(EntityManager em, Entity e, object v) where X : struct { var t = TypeManager.GetTypeIndex<X>(); if (t.IsZeroSized || !em.HasComponent(e, ComponentType.ReadWrite(t))) return; var p = em.GetComponentDataRawRW(e, t); if (p != null) Unsafe.Write(p, (X)v); }

        internal static ItemKind Of(Type t)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(t, out var k)) return k;
                k = new ItemKind();
                var g = t.IsGenericType ? t.GetGenericTypeDefinition() : null; var x = g != null ? t.GetGenericArguments()[0] : null;
                if (g == typeof(RefRW<>)) { k.Make = F(nameof(RW), x); k.Req.Add((ComponentType.ReadWrite(x), Need.All)); }
                else if (g == typeof(RefRO<>)) { k.Make = F(nameof(RO), x); k.Req.Add((ComponentType.ReadOnly(x), Need.All)); }
                else if (g == typeof(EnabledRefRW<>)) { k.Make = F(nameof(ERW), x); k.Req.Add((ComponentType.ReadWrite(x), Need.Present)); }
                else if (g == typeof(EnabledRefRO<>)) { k.Make = F(nameof(ERO), x); k.Req.Add((ComponentType.ReadOnly(x), Need.Present)); }
                else if (g == typeof(DynamicBuffer<>)) { k.Make = F(nameof(Buf), x); k.Req.Add((ComponentType.ReadWrite(x), Need.All)); }
                else if (typeof(IAspect).IsAssignableFrom(t)) Aspect(t, k);
                else if (t == typeof(Entity)) k.Make = (em, e) => e;
                else if (t.IsValueType && TypeManager.GetTypeIndex(t).Info.Kind == TypeManager.Kind.Unmanaged)
                {
                    k.Make = F(nameof(Val), t); k.Req.Add((ComponentType.ReadWrite(t), Need.All));
                    k.Write = (Action<EntityManager, Entity, object>)Delegate.CreateDelegate(typeof(Action<EntityManager, Entity, object>), typeof(ItemKind).GetMethod(nameof(WVal), SF).MakeGenericMethod(t));
                }
                else { var ti = TypeManager.GetTypeIndex(t); k.Make = (em, e) => em.GetObject(e, ti); k.Req.Add((ComponentType.ReadWrite(t), Need.All)); }
                s_Cache[t] = k; return k;
            }
        }
        static void Aspect(Type t, ItemKind k)
        {
            var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => (f, Of(f.FieldType))).ToArray();
            foreach (var (f, fk) in fields) foreach (var r in fk.Req) if (!k.Req.Any(q => q.t.TypeIndex == r.t.TypeIndex)) k.Req.Add(r);
            k.Make = (em, e) =>
            {
                var box = Activator.CreateInstance(t);
                foreach (var (f, fk) in fields) f.SetValue(box, fk.Make(em, e));
                return box;
            };
        }
    }

    internal static class QueryItem<T>
    {
        static readonly ItemKind K = ItemKind.Of(typeof(T));
        public static T Make(EntityManager em, Entity e) => (T)K.Make(em, e);
    }

    internal sealed class QuerySpec
    {
        internal readonly List<(ComponentType t, Need n)> Implicit = new List<(ComponentType, Need)>();
        internal readonly EntityQueryDesc Desc = new EntityQueryDesc();
        internal SystemImpl Sys;
        internal QuerySpec(SystemImpl sys, params Type[] items)
        {
            Sys = sys ?? throw new InvalidOperationException("SystemAPI may only be used inside a system");
            foreach (var i in items) Implicit.AddRange(ItemKind.Of(i).Req);
        }
        internal void AddAttrs(Type t)
        {
            foreach (var a in t.GetCustomAttributes<WithAllAttribute>()) Add(ref Desc.All, a.Types);
            foreach (var a in t.GetCustomAttributes<WithNoneAttribute>()) Add(ref Desc.None, a.Types);
            foreach (var a in t.GetCustomAttributes<WithDisabledAttribute>()) Add(ref Desc.Disabled, a.Types);
            var o = t.GetCustomAttribute<WithOptionsAttribute>(); if (o != null) Desc.Options = o.Options;
        }
        internal static void Add(ref ComponentType[] a, params Type[] ts) => a = a.Concat(ts.Select(t => ComponentType.ReadOnly(t))).ToArray();
        internal EntityQuery Build()
        {
            var d = Desc; var named = new HashSet<int>(d.All.Concat(d.Any).Concat(d.None).Concat(d.Disabled).Concat(d.Present).Concat(d.Absent).Select(c => c.TypeIndex.Value));
            var all = d.All.ToList(); var present = d.Present.ToList();
            foreach (var (t, n) in Implicit) if (!named.Contains(t.TypeIndex.Value)) { named.Add(t.TypeIndex.Value); (n == Need.All ? all : present).Add(t); }
            return Sys.GetQuery(new[] { new EntityQueryDesc { All = all.ToArray(), Any = d.Any, None = d.None, Disabled = d.Disabled, Present = present.ToArray(), Absent = d.Absent, Options = d.Options } });
        }
    }

    internal static unsafe class LambdaRunner
    {
        enum P { Entity, ChunkIndex, EntityIndex, Item }
        internal static void Run(object target, MethodInfo m, QuerySpec spec)
        {
            var ps = m.GetParameters();
            var kinds = ps.Select(p =>
            {
                var pt = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                if (pt == typeof(Entity)) return (P.Entity, (ItemKind)null, false);
                if (pt == typeof(int)) return (p.IsDefined(typeof(ChunkIndexInQueryAttribute)) ? P.ChunkIndex : P.EntityIndex, null, false);
                var k = ItemKind.Of(pt); spec.Implicit.AddRange(k.Req);
                return (P.Item, k, p.ParameterType.IsByRef && !p.IsIn && k.Write != null);
            }).ToArray();
            var query = spec.Build(); var em = query.q.Em;
            var ents = new List<(Entity e, int chunk)>(); int ci = 0;
            foreach (var (c, d) in query.q.Chunks())
            {
                bool any = false;
                for (int i = 0; i < c.Count; i++) if (query.q.MatchRow(d, c, i)) { ents.Add((c.Entities[i], ci)); any = true; }
                if (any) ci++;
            }
            var args = new object[ps.Length]; int n = 0;
            foreach (var (e, chunk) in ents)
            {
                if (!query.Matches(e)) { n++; continue; }
                for (int i = 0; i < ps.Length; i++)
                    args[i] = kinds[i].Item1 switch { P.Entity => e, P.ChunkIndex => chunk, P.EntityIndex => n, _ => kinds[i].Item2.Make(em, e) };
                try { m.Invoke(target, args); }
                catch (TargetInvocationException x) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(x.InnerException).Throw(); }
                // A by-ref parameter of a plain component type gets a boxed copy of the value.
                // That copy is written back after the call, and only if the entity still exists.
                // Unity's generated code writes straight through to chunk memory.
                for (int i = 0; i < ps.Length; i++) if (kinds[i].Item3 && em.Exists(e)) kinds[i].Item2.Write(em, e, args[i]);
                n++;
            }
        }
    }

    public interface IJobEntity { }
    public static class IJobEntityExtensions
    {
        /// <summary>
        /// Execute runs for every matching entity right away on the calling thread, and the given
        /// dependency comes back unchanged. Unity schedules a job and returns that job's handle.
        /// Schedule and ScheduleParallel behave the same way here.
        /// </summary>
        static Unity.Jobs.JobHandle Go<T>(T job, Unity.Jobs.JobHandle dep) where T : struct, IJobEntity
        {
            object box = job; var spec = new QuerySpec(SystemImpl.Current); spec.AddAttrs(typeof(T));
            var m = typeof(T).GetMethod("Execute", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? throw new MissingMethodException(typeof(T).Name, "Execute");
            LambdaRunner.Run(box, m, spec);
            return dep;
        }
        public static Unity.Jobs.JobHandle Schedule<T>(this T job, Unity.Jobs.JobHandle dep = default) where T : struct, IJobEntity => Go(job, dep);
        public static Unity.Jobs.JobHandle ScheduleParallel<T>(this T job, Unity.Jobs.JobHandle dep = default) where T : struct, IJobEntity => Go(job, dep);
    }

    public delegate void V<T0>(T0 t0);
    public delegate void I<T0>(in T0 t0);
    public delegate void VVR<T0, T1, T2>(T0 t0, T1 t1, ref T2 t2);
    public delegate void VVRR<T0, T1, T2, T3>(T0 t0, T1 t1, ref T2 t2, ref T3 t3);
    public sealed class ForEachLambdaJobDescription
    {
        readonly SystemBase sys; readonly QuerySpec spec; Delegate d;
        internal ForEachLambdaJobDescription(SystemBase s) { sys = s; spec = new QuerySpec(s.m); }
        public ForEachLambdaJobDescription WithoutBurst() => this;
        /// <summary>
        /// Returns this unchanged. Structural changes inside the lambda are always allowed here,
        /// because the runner gathers the entity list before the first call and rechecks each
        /// entity before invoking. Unity rejects structural changes in ForEach unless this is
        /// called.
        /// </summary>
        public ForEachLambdaJobDescription WithStructuralChanges() => this;
        public ForEachLambdaJobDescription ForEach<T0>(V<T0> f) { d = f; return this; }
        public ForEachLambdaJobDescription ForEach<T0>(I<T0> f) { d = f; return this; }
        public ForEachLambdaJobDescription ForEach<T0, T1, T2>(VVR<T0, T1, T2> f) { d = f; return this; }
        public ForEachLambdaJobDescription ForEach<T0, T1, T2, T3>(VVRR<T0, T1, T2, T3> f) { d = f; return this; }
        public void Run() => spec.Sys.Run(() => LambdaRunner.Run(d, d.GetType().GetMethod("Invoke"), spec));
    }
}
