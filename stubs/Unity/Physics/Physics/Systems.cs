// Stand-in for Unity.Physics systems: physics groups; build the collision world from body entities, step it (Euler with gravity, stop on solid contact, trigger events), export transforms.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics.Aspects
{
    public partial struct ColliderAspect : IAspect
    {
        RefRW<PhysicsCollider> m_Collider;
        public void SetCollisionFilter(CollisionFilter filter) => m_Collider.ValueRW.Value.Value.SetCollisionFilter(filter);
    }
}

namespace Unity.Physics.Systems
{
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    public partial class PhysicsSystemGroup : ComponentSystemGroup { }
    [UpdateInGroup(typeof(PhysicsSystemGroup), OrderFirst = true)]
    public partial class PhysicsInitializeGroup : ComponentSystemGroup { }
    [UpdateInGroup(typeof(PhysicsSystemGroup)), UpdateAfter(typeof(PhysicsInitializeGroup))]
    public partial class PhysicsSimulationGroup : ComponentSystemGroup { }
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup)), UpdateBefore(typeof(PhysicsSystemGroup))]
    public partial class BeforePhysicsSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(PhysicsInitializeGroup), OrderFirst = true)]
    public partial struct BuildPhysicsWorld : ISystem
    {
        EntityQuery m_Bodies; Entity m_Singleton;
        public void OnCreate(ref SystemState state)
        {
            var em = state.EntityManager;
            m_Bodies = em.CreateEntityQuery(new EntityQueryDesc { Any = new[] { ComponentType.ReadOnly<PhysicsCollider>(), ComponentType.ReadOnly<PhysicsVelocity>() } });
            m_Singleton = em.CreateEntity(typeof(PhysicsWorldSingleton), typeof(SimulationSingleton));
            em.SetComponentData(m_Singleton, new SimulationSingleton { m_Triggers = new NativeList<TriggerEvent>(16, Allocator.Persistent), m_Poses = new NativeList<RigidTransform>(16, Allocator.Persistent) });
        }
        public void OnDestroy(ref SystemState state)
        {
            var em = state.EntityManager; if (!em.Exists(m_Singleton)) return;
            em.GetComponentData<PhysicsWorldSingleton>(m_Singleton).PhysicsWorld.CollisionWorld.Dispose();
            var sim = em.GetComponentData<SimulationSingleton>(m_Singleton); sim.m_Triggers.Dispose(); sim.m_Poses.Dispose();
        }
        public void OnUpdate(ref SystemState state)
        {
            var em = state.EntityManager; var dyn = new List<RigidBody>(); var stat = new List<RigidBody>();
            using (var ents = m_Bodies.ToEntityArray(Allocator.Temp))
                foreach (var e in ents)
                {
                    // Entities without a PhysicsWorldIndex are still taken in here, whereas the
                    // library builds the world only from bodies that have that shared component.
                    if (em.HasComponent<PhysicsWorldIndex>(e) && em.GetSharedComponent<PhysicsWorldIndex>(e).Value != 0) continue;
                    var b = new RigidBody { Entity = e, Scale = 1, WorldFromBody = RigidTransform.identity };
                    if (em.HasComponent<PhysicsCollider>(e)) b.Collider = em.GetComponentData<PhysicsCollider>(e).Value;
                    if (em.HasComponent<LocalTransform>(e) && !em.HasComponent<Parent>(e)) { var t = em.GetComponentData<LocalTransform>(e); b.WorldFromBody = new RigidTransform(t.Rotation, t.Position); b.Scale = t.Scale == 0 ? 1 : t.Scale; }
                    else if (em.HasComponent<LocalToWorld>(e)) { var m = em.GetComponentData<LocalToWorld>(e); b.WorldFromBody = new RigidTransform(m.Rotation, m.Position); b.Scale = math.length(m.Value.c0.xyz) is var s && s > 0 ? s : 1; }
                    (em.HasComponent<PhysicsVelocity>(e) ? dyn : stat).Add(b);
                }
            var single = em.GetComponentData<PhysicsWorldSingleton>(m_Singleton);
            single.PhysicsWorld.CollisionWorld.Dispose();
            dyn.AddRange(stat);
            single.PhysicsWorld.CollisionWorld = new CollisionWorld { m_Bodies = new NativeArray<RigidBody>(dyn.ToArray(), Allocator.Persistent), m_NumDynamic = dyn.Count - stat.Count };
            single.PhysicsWorldIndex = default;
            em.SetComponentData(m_Singleton, single);
        }
    }

    [UpdateInGroup(typeof(PhysicsSimulationGroup))]
    public partial struct PhysicsStepSystem : ISystem
    {
        /// <summary>
        /// Gravity is fixed here, whereas the library reads it from a PhysicsStep singleton, where
        /// this value is only the default.
        /// </summary>
        static readonly float3 Gravity = new float3(0, -9.81f, 0);
        EntityQuery q;
        public void OnCreate(ref SystemState state) => q = state.GetEntityQuery(typeof(PhysicsWorldSingleton), typeof(SimulationSingleton));
        public void OnUpdate(ref SystemState state)
        {
            var em = state.EntityManager; float dt = state.WorldUnmanaged.Time.DeltaTime;
            if (q.IsEmpty) return;
            var world = q.GetSingleton<PhysicsWorldSingleton>().CollisionWorld; var sim = q.GetSingleton<SimulationSingleton>();
            int n = world.NumBodies; var shapes = new WorldShape?[n]; var solid = new bool[n];
            for (int i = 0; i < n; i++)
            {
                var b = world.Bodies[i]; if (!b.Collider.IsCreated) continue;
                shapes[i] = WorldShape.Of(b.Collider.Value, b.WorldFromBody, b.Scale);
                solid[i] = b.Collider.Value.m_Material.IsSolid;
            }
            sim.m_Triggers.Clear();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    if (shapes[i] == null || shapes[j] == null || (i >= world.NumDynamicBodies && j >= world.NumDynamicBodies)) continue;
                    ref var ci = ref world.Bodies[i].Collider.Value; ref var cj = ref world.Bodies[j].Collider.Value;
                    bool ti = ci.GetCollisionResponse() == CollisionResponsePolicy.RaiseTriggerEvents, tj = cj.GetCollisionResponse() == CollisionResponsePolicy.RaiseTriggerEvents;
                    if (ti == tj || !(ti ? solid[j] : solid[i])) continue;
                    if (!CollisionFilter.IsCollisionEnabled(ci.m_Filter, cj.m_Filter) || !WorldShape.Overlap(shapes[i].Value, shapes[j].Value)) continue;
                    sim.m_Triggers.Add(new TriggerEvent { EntityA = world.Bodies[i].Entity, EntityB = world.Bodies[j].Entity });
                }
            sim.m_Poses.Clear();
            for (int i = 0; i < world.NumDynamicBodies; i++)
            {
                var b = world.Bodies[i]; var pose = b.WorldFromBody; var e = b.Entity;
                if (!em.HasComponent<PhysicsVelocity>(e)) { sim.m_Poses.Add(pose); continue; }
                var v = em.GetComponentData<PhysicsVelocity>(e);
                bool dynamic = em.HasComponent<PhysicsMass>(e) && em.GetComponentData<PhysicsMass>(e).InverseMass > 0;
                if (dynamic) v.Linear += Gravity * dt;
                var next = new RigidTransform(pose.rot, pose.pos + v.Linear * dt);
                float ang = math.length(v.Angular);
                if (ang > 1e-6f) next.rot = math.normalize(math.mul(pose.rot, quaternion.AxisAngle(v.Angular / ang, ang * dt)));
                if (dynamic && solid[i] && shapes[i] != null)
                {
                    var moved = WorldShape.Of(b.Collider.Value, next, b.Scale);
                    for (int j = 0; j < n; j++)
                        if (j != i && solid[j] && shapes[j] != null && CollisionFilter.IsCollisionEnabled(b.Collider.Value.m_Filter, world.Bodies[j].Collider.Value.m_Filter)
                            && WorldShape.Overlap(moved, shapes[j].Value) && !WorldShape.Overlap(shapes[i].Value, shapes[j].Value)) { next = pose; v.Linear = float3.zero; break; }
                }
                em.SetComponentData(e, v); sim.m_Poses.Add(next);
            }
        }
    }

    [UpdateInGroup(typeof(PhysicsSystemGroup)), UpdateAfter(typeof(PhysicsSimulationGroup))]
    public partial struct ExportPhysicsWorld : ISystem
    {
        EntityQuery q;
        public void OnCreate(ref SystemState state) => q = state.GetEntityQuery(typeof(PhysicsWorldSingleton), typeof(SimulationSingleton));
        public void OnUpdate(ref SystemState state)
        {
            var em = state.EntityManager;
            if (q.IsEmpty) return;
            var world = q.GetSingleton<PhysicsWorldSingleton>().CollisionWorld; var poses = q.GetSingleton<SimulationSingleton>().m_Poses;
            for (int i = 0; i < world.NumDynamicBodies && i < poses.Length; i++)
            {
                var e = world.Bodies[i].Entity;
                if (!em.Exists(e) || !em.HasComponent<LocalTransform>(e) || em.HasComponent<Parent>(e)) continue;
                var t = em.GetComponentData<LocalTransform>(e); t.Position = poses[i].pos; t.Rotation = poses[i].rot; em.SetComponentData(e, t);
            }
        }
    }
}
