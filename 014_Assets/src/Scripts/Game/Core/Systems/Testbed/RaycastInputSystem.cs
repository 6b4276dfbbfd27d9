/*
 * Client-only simulation system that is created disabled; once enabled it updates only when the
 * connection is in game, a network id exists, and a locally owned entity with player inputs
 * exists. Each update takes a command buffer that plays back at the end of simulation and the
 * physics collision world, then walks every locally owned entity that has inputs and a left-click
 * enable flag. Raycast casts a segment between two points and reports the closest hit entity.
 */
using DORVILIN.NetCode;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Mathematics;

namespace DORVILIN.Legacy
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    public partial struct RaycastInputSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Being disabled here means OnUpdate never runs until other code sets Enabled to true.
            state.Enabled = false;
            state.RequireForUpdate<NetworkStreamInGame>();
            state.RequireForUpdate<NetworkId>();
            state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<ThirdPersonPlayerInputs, GhostOwnerIsLocal>().Build());
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var ecbSingleton = SystemAPI.GetSingletonRW<EndSimulationEntityCommandBufferSystem.Singleton>();
            var ecb = ecbSingleton.ValueRW.CreateCommandBuffer(state.WorldUnmanaged);
            
            var physicsWorldSingleton = SystemAPI.GetSingleton<PhysicsWorldSingleton>();
            var collisionWorld = physicsWorldSingleton.CollisionWorld;

            foreach (var (inputsRef, leftClickTag) in SystemAPI.Query<RefRW<ThirdPersonPlayerInputs>, EnabledRefRW<LeftClickStateTag>>().WithAll<GhostOwnerIsLocal>())
            {
            }
        }

        [BurstCompile]
        public bool Raycast(CollisionWorld collisionWorld, float3 RayFrom, float3 RayTo, out Entity entity)
        {
            RaycastInput input = new RaycastInput
            {
                Start = RayFrom,
                End = RayTo,
                Filter = new CollisionFilter()
                {
                    BelongsTo = 1u << 1 | 1u << 2,
                    CollidesWith = 1u << 1 | 1u << 2,
                    GroupIndex = 0
                }
            };

            RaycastHit hit = new RaycastHit();
            bool haveHit = collisionWorld.CastRay(input, out hit);
            // Without a hit, entity comes from the default-constructed hit, so callers check the
            // returned bool first.
            entity = hit.Entity;

            return haveHit;
        }
    }
}
