/*
 * Ends spawn holds on the server by disabling the SpawnHold component. Each frame every holder's
 * elapsed time grows by the frame delta. A ray is then cast from just above the holder's position
 * to far below it. A hold ends once the ray hits anything that is not a kinematic character body,
 * or once elapsed time reaches the timeout. The disables are queued and applied after the loop.
 * Because disabled holds no longer match the query, the system stops updating when none remain
 * enabled.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using CharacterControllerBody = Unity.CharacterController.KinematicCharacterBody;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct SpawnHoldServerSystem : ISystem
    {
        // Upper bound on how long a hold lasts.
        private const float TimeoutSeconds = 1.5f;

        // Vertical extent of the probe ray around the held entity.
        private const float ProbeUp = 1f;
        /// <summary>
        /// For an entity at y = 10 the ray runs from y = 11 down to y = -20.
        /// </summary>
        private const float ProbeDown = 30f;

        /// <summary>
        /// Read-only lookup, refreshed each update, used to ignore character bodies among the probe
        /// hits.
        /// </summary>
        private ComponentLookup<CharacterControllerBody> _characterBodyLookup;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<SpawnHold, LocalTransform>().Build());

            _characterBodyLookup = state.GetComponentLookup<CharacterControllerBody>(isReadOnly: true);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            _characterBodyLookup.Update(ref state);

            // Without a physics world no probe runs, and only the timeout can end a hold.
            bool hasPhysicsWorld = SystemAPI.TryGetSingleton<PhysicsWorldSingleton>(out PhysicsWorldSingleton physicsWorld);

            float deltaTime = state.WorldUnmanaged.Time.DeltaTime;

            // Batched so a clear pass over all active holders is one playback + one structural move.
            EntityCommandBuffer ecb = new EntityCommandBuffer(Allocator.Temp);

            // Reused probe-hit buffer, cleared per entity.
            NativeList<RaycastHit> hits = new NativeList<RaycastHit>(8, Allocator.Temp);

            foreach ((RefRW<SpawnHold> hold, RefRO<LocalTransform> ltw, Entity entity) in SystemAPI.Query<RefRW<SpawnHold>, RefRO<LocalTransform>>()
                         .WithEntityAccess())
            {
                hold.ValueRW.Elapsed += deltaTime;

                bool occupied = false;

                if (hasPhysicsWorld)
                {
                    float3 pos = ltw.ValueRO.Position;

                    RaycastInput input = new RaycastInput
                    {
                        Start = pos + math.up() * ProbeUp,
                        End = pos - math.up() * ProbeDown,
                        Filter = RaycastUtility.GetCollisionFilter(),
                    };

                    hits.Clear();
                    if (physicsWorld.CastRay(input, ref hits))
                    {
                        for (int i = 0; i < hits.Length; i++)
                        {
                            // Character bodies, such as the held player itself, do not count as
                            // occupying the spot. The first hit on anything else does.
                            if (!_characterBodyLookup.HasComponent(hits[i].Entity))
                            {
                                occupied = true;
                                break;
                            }
                        }
                    }
                }

                // The timeout check is strict. With a 0.5 s delta, Elapsed goes 0.5, 1.0, 1.5, and
                // the third update disables the hold.
                if (!occupied && hold.ValueRO.Elapsed < TimeoutSeconds)
                    continue;

                ecb.SetComponentEnabled<SpawnHold>(entity, false);
            }

            // Playback happens after the loop, so no component state changes while the query is
            // being iterated.
            ecb.Playback(state.EntityManager);
            ecb.Dispose();
            hits.Dispose();
        }
    }
}
