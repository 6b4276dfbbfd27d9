/*
 * Casts each local player's stored ray into the physics world every update and writes the closest
 * hit into its HitData. The system is not created automatically and updates only while
 * LocalPlayerInputs and PhysicsWorldSingleton exist.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;

namespace DORVILIN.Physics.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct RaycastLocalSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<LocalPlayerInputs>();
            state.RequireForUpdate<PhysicsWorldSingleton>();
        }
        
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var physicsWorld = SystemAPI.GetSingleton<PhysicsWorldSingleton>();
            foreach (var (input, raycast, hitData) in SystemAPI.Query<
                         RefRO<LocalPlayerInputs>, 
                         RefRO<RayData>,
                         RefRW<HitData>
                     >())
            {
                var victim = Entity.Null;
                var point = float3.zero;
                // The ray runs from RayOrigin to RayPoint as built by RaycastUtility, and CastRay
                // reports the closest hit.
                if (physicsWorld.CastRay(RaycastUtility.GetRaycastInput(raycast.ValueRO.RayOrigin, raycast.ValueRO.RayPoint), out var closesHit))
                {
                    point = closesHit.Position;
                    victim = closesHit.Entity;
                    hitData.ValueRW.HitPoint = point;
                    hitData.ValueRW.HitNormal = closesHit.SurfaceNormal;
                }
                else
                {
                    // On a miss only the normal is cleared; HitPoint keeps its last value, and
                    // Victim becomes Entity.Null below.
                    hitData.ValueRW.HitNormal = float3.zero;
                }

                hitData.ValueRW.Victim = victim;
                // Tick is reset to invalid on every cast, hit or miss.
                hitData.ValueRW.Tick = NetworkTick.Invalid;
            }
        }
    }
}
