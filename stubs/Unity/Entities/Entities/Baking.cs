// Stand-in for Unity.Entities baking: IBaker/Baker<T>, baking system groups, and BakingUtility.BakeGameObjects, a simple driver that bakes a GameObject tree into a world.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    /// <summary>
    /// Unity also defines WorldSpace, NonUniformScale and ManualOverride, and only these three
    /// exist in this stub.
    /// </summary>
    [Flags] public enum TransformUsageFlags { None = 0, Renderable = 1, Dynamic = 2 }

    public abstract class IBaker
    {
        internal BakingUtility.Context m_Ctx; internal GameObject m_Go;
        internal abstract Type AuthoringType { get; }
        internal abstract void BakeInternal(Component c);
        EntityManager Em => m_Ctx.World.EntityManager;
        public Entity GetEntity(TransformUsageFlags flags) => m_Ctx.EntityFor(m_Go, flags);
        public Entity GetEntity(GameObject go, TransformUsageFlags flags) => go == null ? Entity.Null : m_Ctx.EntityFor(go, flags);
        /// <summary>
        /// bakingOnlyEntity is ignored, so the extra entity stays in the world after baking,
        /// whereas Unity strips baking-only entities from the output.
        /// </summary>
        public Entity CreateAdditionalEntity(TransformUsageFlags flags, bool bakingOnlyEntity = false, string entityName = "")
        {
            var e = Em.CreateEntity(); if (!string.IsNullOrEmpty(entityName)) Em.SetName(e, entityName);
            m_Ctx.Additional.Add((e, m_Go, flags)); return e;
        }
        /// <summary>
        /// Components are added to any entity through the EntityManager. Unity's baker rejects
        /// adding them to entities other than its own primary or additional ones.
        /// </summary>
        public void AddComponent<T>(Entity e) => Em.AddComponent<T>(e);
        public void AddComponent<T>(Entity e, in T v) where T : struct, IComponentData => Em.AddComponentData(e, v);
        public void AddComponent(Entity e, ComponentType t) => Em.AddComponent(e, t);
        public void AddComponentObject<T>(Entity e, T o) where T : class => Em.AddComponentObject(e, o);
        public void AddSharedComponent<T>(Entity e, in T v) where T : struct, ISharedComponentData => Em.AddSharedComponent(e, v);
        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData => Em.AddBuffer<T>(e);
        public void AddBlobAsset<T>(ref BlobAssetReference<T> r, out ulong hash) where T : struct { hash = r.Hash; m_Ctx.Store.TryAdd(ref r); }
        /// <summary>
        /// Only reads the component. Unity's baker also records a dependency on it, so that later
        /// changes trigger a rebake.
        /// </summary>
        public T GetComponent<T>() where T : Component => m_Go.GetComponent<T>();
        public T GetComponent<T>(GameObject go) where T : Component => go == null ? null : go.GetComponent<T>();
    }

    public abstract class Baker<TAuthoringType> : IBaker where TAuthoringType : Component
    {
        internal override Type AuthoringType => typeof(TAuthoringType);
        internal override void BakeInternal(Component c) => Bake((TAuthoringType)c);
        public abstract void Bake(TAuthoringType authoring);
    }

    [WorldSystemFilter(WorldSystemFilterFlags.BakingSystem)] [DisableAutoCreation] public partial class BakingSystemGroup : ComponentSystemGroup { }
    [WorldSystemFilter(WorldSystemFilterFlags.BakingSystem)] [DisableAutoCreation] public partial class PostBakingSystemGroup : ComponentSystemGroup { }
    [WorldSystemFilter(WorldSystemFilterFlags.BakingSystem)] [DisableAutoCreation]
    public partial class BakingSystem : SystemBase
    {
        public BlobAssetStore BlobAssetStore { get; } = new BlobAssetStore();
        /// <summary>
        /// Empty here because BakeGameObjects runs the bakers itself, while in Unity this system
        /// drives baking.
        /// </summary>
        protected internal override void OnUpdate() { }
    }

    public static class BakingUtility
    {
        internal sealed class Context
        {
            internal World World; internal BlobAssetStore Store; internal HashSet<GameObject> Scene = new HashSet<GameObject>();
            internal readonly Dictionary<GameObject, Entity> Map = new Dictionary<GameObject, Entity>();
            internal readonly Dictionary<Entity, TransformUsageFlags> Flags = new Dictionary<Entity, TransformUsageFlags>();
            internal readonly List<(Entity, GameObject, TransformUsageFlags)> Additional = new List<(Entity, GameObject, TransformUsageFlags)>();
            internal readonly List<GameObject> PrefabRoots = new List<GameObject>();
            internal Entity EntityFor(GameObject go, TransformUsageFlags f)
            {
                if (!Map.TryGetValue(go, out var e))
                {
                    var root = go; while (root.transform.parent != null) root = root.transform.parent.gameObject;
                    if (!Scene.Contains(go) && !PrefabRoots.Contains(root)) { PrefabRoots.Add(root); foreach (var t in root.GetComponentsInChildren<UnityEngine.Transform>(true)) Scene.Add(t.gameObject); Pending.Add(root); }
                    e = World.EntityManager.CreateEntity(); World.EntityManager.SetName(e, go.name); Map[go] = e;
                }
                Flags[e] = Flags.TryGetValue(e, out var old) ? old | f : f;
                return e;
            }
            internal readonly List<GameObject> Pending = new List<GameObject>();
        }
        static List<Type> s_Bakers;
        static List<Type> Bakers() => s_Bakers ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(IBaker).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null).ToList();

        /// <summary>Bakes the GameObject trees under the roots into the world; returns the root entities.</summary>
        public static Entity[] BakeGameObjects(World world, params GameObject[] roots)
        {
            var ctx = new Context { World = world };
            var bs = world.GetExistingSystemManaged<BakingSystem>() ?? world.CreateSystemManaged<BakingSystem>();
            ctx.Store = bs.BlobAssetStore;
            foreach (var r in roots) foreach (var t in r.GetComponentsInChildren<UnityEngine.Transform>(true)) ctx.Scene.Add(t.gameObject);
            var queue = new List<GameObject>(roots);
            var done = new HashSet<GameObject>();
            while (queue.Count > 0 || ctx.Pending.Count > 0)
            {
                if (queue.Count == 0) { queue.AddRange(ctx.Pending); ctx.Pending.Clear(); }
                var root = queue[0]; queue.RemoveAt(0);
                foreach (var t in root.GetComponentsInChildren<UnityEngine.Transform>(true)) if (done.Add(t.gameObject)) BakeOne(ctx, t.gameObject);
            }
            var em = world.EntityManager;
            foreach (var (go, e) in ctx.Map) ApplyTransform(ctx, em, go, e, ctx.Flags.TryGetValue(e, out var f) ? f : TransformUsageFlags.None);
            foreach (var (e, go, f) in ctx.Additional) ApplyTransform(ctx, em, go, e, f);
            foreach (var pr in ctx.PrefabRoots)
            {
                var group = pr.GetComponentsInChildren<UnityEngine.Transform>(true).Select(t => ctx.Map.TryGetValue(t.gameObject, out var x) ? x : Entity.Null).Where(x => x != Entity.Null).ToList();
                group.AddRange(ctx.Additional.Where(a => ctx.PrefabRoots.Contains(Root(a.Item2)) && Root(a.Item2) == pr).Select(a => a.Item1));
                foreach (var e in group) em.AddComponent<Prefab>(e);
                var rootE = ctx.Map[pr]; var leg = em.HasBuffer<LinkedEntityGroup>(rootE) ? em.GetBuffer<LinkedEntityGroup>(rootE) : em.AddBuffer<LinkedEntityGroup>(rootE);
                leg.Add(rootE); foreach (var e in group) if (e != rootE) em.GetBuffer<LinkedEntityGroup>(rootE).Add(e);
            }
            RunBakingSystems(world);
            foreach (var e in em.GetAllEntitiesList(false).ToArray())
                foreach (var t in em.ArchOf(e).Types.ToArray()) if (t.Info.IsBakingType) em.RemoveComponent(e, ComponentType.ReadWrite(t));
            return roots.Select(r => ctx.Map.TryGetValue(r, out var e) ? e : Entity.Null).ToArray();
        }
        static GameObject Root(GameObject go) { while (go.transform.parent != null) go = go.transform.parent.gameObject; return go; }
        static void BakeOne(Context ctx, GameObject go)
        {
            ctx.EntityFor(go, TransformUsageFlags.None);
            foreach (var c in go.GetComponents<Component>())
                foreach (var bt in Bakers())
                {
                    var b = (IBaker)Activator.CreateInstance(bt, true);
                    if (c == null || !b.AuthoringType.IsInstanceOfType(c)) continue;
                    b.m_Ctx = ctx; b.m_Go = go;
                    try { b.BakeInternal(c); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
        }
        static void ApplyTransform(Context ctx, EntityManager em, GameObject go, Entity e, TransformUsageFlags f)
        {
            if (f == TransformUsageFlags.None || !em.Exists(e)) return;
            var tr = go.transform; var p = tr.parent;
            bool parented = (f & TransformUsageFlags.Dynamic) != 0 && p != null && ctx.Map.TryGetValue(p.gameObject, out var pe) && ctx.Flags.TryGetValue(pe, out var pf) && pf != TransformUsageFlags.None;
            if (!em.HasComponent<LocalToWorld>(e)) em.AddComponentData(e, new LocalToWorld { Value = (float4x4)tr.localToWorldMatrix });
            if ((f & TransformUsageFlags.Dynamic) == 0) return;
            var s = parented ? tr.localScale : tr.lossyScale;
            var lt = parented ? LocalTransform.FromPositionRotationScale(tr.localPosition, tr.localRotation, s.x) : LocalTransform.FromPositionRotationScale(tr.position, tr.rotation, s.x);
            if (!em.HasComponent<LocalTransform>(e)) em.AddComponentData(e, lt);
            if (parented && !em.HasComponent<Parent>(e)) em.AddComponentData(e, new Parent { Value = ctx.Map[p.gameObject] });
            if (math.abs(s.x - s.y) > 1e-5f || math.abs(s.x - s.z) > 1e-5f) em.AddComponentData(e, new PostTransformMatrix { Value = float4x4.Scale(new float3(1, s.y / s.x, s.z / s.x)) });
        }
        static void RunBakingSystems(World world)
        {
            var types = DefaultWorldInitialization.GetAllSystemsIncludingDisabled(WorldSystemFilterFlags.BakingSystem);
            var bg = world.GetExistingSystemManaged<BakingSystemGroup>() ?? world.CreateSystemManaged<BakingSystemGroup>();
            var pg = world.GetExistingSystemManaged<PostBakingSystemGroup>() ?? world.CreateSystemManaged<PostBakingSystemGroup>();
            foreach (var t in types)
            {
                if (t == typeof(BakingSystemGroup) || t == typeof(PostBakingSystemGroup) || t == typeof(BakingSystem) || world.Find(t) != null) continue;
                var s = world.GetOrCreateSystem(t).Impl;
                var g = s.Type.GetCustomAttributes<UpdateInGroupAttribute>(true).FirstOrDefault()?.GroupType;
                ((g != null && typeof(PostBakingSystemGroup).IsAssignableFrom(g)) ? (ComponentSystemGroup)pg : bg).AddSystemToUpdateList(s.Handle);
            }
            bg.Update(); pg.Update();
        }
    }
}
