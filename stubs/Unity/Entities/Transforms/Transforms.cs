// Stand-in for Unity.Transforms: LocalTransform, LocalToWorld, Parent/Child, PostTransformMatrix and the TransformSystemGroup that computes LocalToWorld.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct LocalTransform : IComponentData
    {
        public float3 Position; public float Scale; public quaternion Rotation;
        public static readonly LocalTransform Identity = new LocalTransform { Scale = 1f, Rotation = quaternion.identity };
        public static LocalTransform FromPosition(float3 p) => new LocalTransform { Position = p, Scale = 1f, Rotation = quaternion.identity };
        public static LocalTransform FromPosition(float x, float y, float z) => FromPosition(new float3(x, y, z));
        public static LocalTransform FromRotation(quaternion r) => new LocalTransform { Scale = 1f, Rotation = r };
        public static LocalTransform FromScale(float s) => new LocalTransform { Scale = s, Rotation = quaternion.identity };
        public static LocalTransform FromPositionRotation(float3 p, quaternion r) => new LocalTransform { Position = p, Scale = 1f, Rotation = r };
        public static LocalTransform FromPositionRotationScale(float3 p, quaternion r, float s) => new LocalTransform { Position = p, Scale = s, Rotation = r };
        public static LocalTransform FromMatrix(float4x4 m) { var s = math.length(m.c0.xyz); return FromPositionRotationScale(m.c3.xyz, new quaternion(new float3x3(m.c0.xyz / s, m.c1.xyz / s, m.c2.xyz / s)), s); }
        public float4x4 ToMatrix() => float4x4.TRS(Position, Rotation, new float3(Scale, Scale, Scale));
        public float4x4 ToInverseMatrix() => math.inverse(ToMatrix());
        public float3 Right() => math.rotate(Rotation, new float3(1, 0, 0));
        public float3 Up() => math.rotate(Rotation, new float3(0, 1, 0));
        public float3 Forward() => math.rotate(Rotation, new float3(0, 0, 1));
        public float3 TransformPoint(float3 p) => Position + math.rotate(Rotation, p * Scale);
        public float3 InverseTransformPoint(float3 p) => math.rotate(math.inverse(Rotation), p - Position) / Scale;
        public float3 TransformDirection(float3 d) => math.rotate(Rotation, d);
        public float3 InverseTransformDirection(float3 d) => math.rotate(math.inverse(Rotation), d);
        public quaternion TransformRotation(quaternion r) => math.mul(Rotation, r);
        public LocalTransform TransformTransform(in LocalTransform t) => new LocalTransform { Position = TransformPoint(t.Position), Scale = Scale * t.Scale, Rotation = math.mul(Rotation, t.Rotation) };
        public LocalTransform WithPosition(float3 p) { var t = this; t.Position = p; return t; }
        public LocalTransform WithPosition(float x, float y, float z) => WithPosition(new float3(x, y, z));
        public LocalTransform WithRotation(quaternion r) { var t = this; t.Rotation = r; return t; }
        public LocalTransform WithScale(float s) { var t = this; t.Scale = s; return t; }
        public LocalTransform Translate(float3 d) => WithPosition(Position + d);
        public LocalTransform ApplyScale(float s) => WithScale(Scale * s);
        public LocalTransform Rotate(quaternion r) => WithRotation(math.mul(r, Rotation));
        public LocalTransform RotateX(float a) => Rotate(quaternion.RotateX(a));
        public LocalTransform RotateY(float a) => Rotate(quaternion.RotateY(a));
        public LocalTransform RotateZ(float a) => Rotate(quaternion.RotateZ(a));
        public override string ToString() => $"Position={Position} Rotation={Rotation} Scale={Scale}";
    }

    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
        public float3 Right => math.normalize(Value.c0.xyz);
        public float3 Up => math.normalize(Value.c1.xyz);
        public float3 Forward => math.normalize(Value.c2.xyz);
        public float3 Position => Value.c3.xyz;
        public quaternion Rotation => new quaternion(new float3x3(math.normalize(Value.c0.xyz), math.normalize(Value.c1.xyz), math.normalize(Value.c2.xyz)));
    }
    public struct Parent : IComponentData { public Entity Value; }
    public struct PreviousParent : IComponentData { public Entity Value; }
    [InternalBufferCapacity(8)] public struct Child : IBufferElementData { public Entity Value; }
    public struct PostTransformMatrix : IComponentData { public float4x4 Value; }

    public static class TransformHelpers
    {
        public static float3 Scale(in float4x4 m) => new float3(math.length(m.c0.xyz), math.length(m.c1.xyz), math.length(m.c2.xyz));
        public static float3 Forward(in float4x4 m) => math.normalize(m.c2.xyz);
        public static float3 Up(in float4x4 m) => math.normalize(m.c1.xyz);
        public static float3 Right(in float4x4 m) => math.normalize(m.c0.xyz);
        public static float3 Translation(in float4x4 m) => m.c3.xyz;
        public static float3 TransformPoint(in float4x4 m, in float3 p) => math.transform(m, p);
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true), UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem)), UpdateBefore(typeof(FixedStepSimulationSystemGroup))]
    public partial class TransformSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(TransformSystemGroup))]
    public partial struct ParentSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var em = state.EntityManager;
            var withParent = em.CreateEntityQuery(new EntityQueryDesc { All = new[] { ComponentType.ReadOnly<Parent>() }, Options = EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities }).Entities();
            var kids = new Dictionary<Entity, List<Entity>>();
            foreach (var e in withParent) { var p = em.GetComponentData<Parent>(e).Value; if (!em.Exists(p)) continue; if (!kids.TryGetValue(p, out var l)) kids[p] = l = new List<Entity>(); l.Add(e); }
            foreach (var e in em.CreateEntityQuery(new EntityQueryDesc { All = new[] { ComponentType.ReadOnly<Child>() }, Options = EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities }).Entities())
                if (!kids.ContainsKey(e)) em.RemoveComponent<Child>(e);
            foreach (var kv in kids)
            {
                var b = em.HasComponent<Child>(kv.Key) ? em.GetBuffer<Child>(kv.Key) : em.AddBuffer<Child>(kv.Key);
                b.Clear(); foreach (var c in kv.Value) b.Add(new Child { Value = c });
            }
            foreach (var e in withParent)
            {
                var p = em.GetComponentData<Parent>(e).Value;
                if (!em.HasComponent<PreviousParent>(e)) em.AddComponent<PreviousParent>(e);
                em.SetComponentData(e, new PreviousParent { Value = p });
            }
        }
    }

    [UpdateInGroup(typeof(TransformSystemGroup)), UpdateAfter(typeof(ParentSystem))]
    public partial struct LocalToWorldSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var em = state.EntityManager; var opts = EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities;
            var all = em.CreateEntityQuery(new EntityQueryDesc { All = new[] { ComponentType.ReadWrite<LocalToWorld>() }, Options = opts }).Entities();
            var done = new Dictionary<Entity, float4x4>();
            foreach (var e in all) Compute(em, e, done, 0);
        }
        static float4x4 Compute(EntityManager em, Entity e, Dictionary<Entity, float4x4> done, int depth)
        {
            if (done.TryGetValue(e, out var m)) return m;
            if (!em.HasComponent<LocalTransform>(e)) { m = em.GetComponentData<LocalToWorld>(e).Value; done[e] = m; return m; }
            m = em.GetComponentData<LocalTransform>(e).ToMatrix();
            if (em.HasComponent<PostTransformMatrix>(e)) m = math.mul(m, em.GetComponentData<PostTransformMatrix>(e).Value);
            if (em.HasComponent<Parent>(e) && depth < 64)
            {
                var p = em.GetComponentData<Parent>(e).Value;
                if (em.Exists(p) && em.HasComponent<LocalToWorld>(p)) m = math.mul(Compute(em, p, done, depth + 1), m);
            }
            em.SetComponentData(e, new LocalToWorld { Value = m }); done[e] = m;
            return m;
        }
    }
}
