// Stand-in for Unity.Transforms: LocalTransform, LocalToWorld, Parent, PostTransformMatrix and the TransformSystemGroup that computes LocalToWorld.
using System.Collections.Generic;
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
        public static LocalTransform FromPositionRotationScale(float3 p, quaternion r, float s) => new LocalTransform { Position = p, Scale = s, Rotation = r };
        public float4x4 ToMatrix() => float4x4.TRS(Position, Rotation, new float3(Scale, Scale, Scale));
        public override string ToString() => $"Position={Position} Rotation={Rotation} Scale={Scale}";
    }

    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
        public float3 Position => Value.c3.xyz;
        public quaternion Rotation => new quaternion(new float3x3(math.normalize(Value.c0.xyz), math.normalize(Value.c1.xyz), math.normalize(Value.c2.xyz)));
    }
    public struct Parent : IComponentData { public Entity Value; }
    public struct PostTransformMatrix : IComponentData { public float4x4 Value; }

    public static class TransformHelpers
    {
        public static float3 Scale(in float4x4 m) => new float3(math.length(m.c0.xyz), math.length(m.c1.xyz), math.length(m.c2.xyz));
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true), UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem)), UpdateBefore(typeof(FixedStepSimulationSystemGroup))]
    public partial class TransformSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(TransformSystemGroup))]
    public partial struct LocalToWorldSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Prefab and disabled entities are included here. Unity's transform system runs with
            // default query options that skip both, so in this stub prefabs also get a computed
            // LocalToWorld.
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
            // Parent chains are followed at most 64 levels deep here; a deeper child keeps a
            // matrix without its parents. Unity's hierarchy update has no such depth cap.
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
