/*
 * On the first full prediction of a tick, checks each simulated player whose commands show a
 * left-click. It casts that player's RayData segment against the physics world as it stood at the
 * player's interpolation delay. A hit records the victim entity, point, normal and tick in
 * HitData, and a miss leaves HitData unchanged. The segment comes from RayData, which
 * RaycastCalculateSystem fills.
 */
using DORVILIN.Components;
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;

namespace DORVILIN.Physics.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    public partial struct RaycastPredictedSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<NetworkId>();
            state.RequireForUpdate<NetworkStreamInGame>();
            state.RequireForUpdate<NetworkTime>();
            state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<FirstPersonPlayerCommands, Simulate>().Build());
            state.RequireForUpdate<RaycastData>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var networkTime = SystemAPI.GetSingleton<NetworkTime>();
            var tick = networkTime.ServerTick;
            // Prediction may run the same tick more than once; returning on the repeats tests each
            // click only once per tick.
            if (!networkTime.IsFirstTimeFullyPredictingTick)
                return;

            var history = SystemAPI.GetSingleton<PhysicsWorldHistorySingleton>();
            var world = SystemAPI.GetSingleton<PhysicsWorldSingleton>().PhysicsWorld;

            foreach (var (commands, player, rayData, inputs, hit, entity) in
                     SystemAPI.Query<RefRO<FirstPersonPlayerCommands>, RefRO<FirstPersonPlayer>, RefRO<RayData>, RefRW<LocalPlayerInputs>, RefRW<HitData>>().WithAll<Simulate>().WithEntityAccess())
            {
                if (!commands.ValueRO.LeftClickPressed.IsSet)
                    continue;

                var delay = SystemAPI.GetComponentRO<CommandDataInterpolationDelay>(player.ValueRO.ControlledCharacter);
                // Picks the stored collision world for this tick, offset by the controlled
                // character's interpolation delay. Targets are then tested where they were at that
                // earlier moment, not at their current positions.
                history.GetCollisionWorldFromTick(tick, delay.ValueRO.Delay, ref world, out var collWorld, out var _, out var _);

                if (RaycastUtility.Raycast(collWorld, rayData.ValueRO.RayOrigin, rayData.ValueRO.RayPoint, out var result))
                {
                    var hitpoint = result.Position;

                    hit.ValueRW.Victim = result.Entity;
                    hit.ValueRW.HitPoint = hitpoint;
                    hit.ValueRW.HitNormal = result.SurfaceNormal;
                    hit.ValueRW.Tick = tick;
                }
            }
        }
    }
}
