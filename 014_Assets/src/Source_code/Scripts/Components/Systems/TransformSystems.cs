/*
 * Two unmanaged ECS systems that steer entity transforms; both are excluded from automatic
 * creation, so some other code must add them to a world. The first moves each entity with
 * MoveAlongVectorData along its normalized direction at Speed per second until MaxDistance is
 * covered, then disables that component. The second reads each entity's current waypoint from its
 * buffer, disables its RotateWaypointTag, and writes that waypoint's position as the
 * RotateToPosition target when the entity has one.
 */
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace DORVILIN.Systems.Transform
{
    [DisableAutoCreation]
    [BurstCompile]
    [RequireMatchingQueriesForUpdate]
    public partial struct MoveAlongVectorServerSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<MoveAlongVectorData>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var dt = state.WorldUnmanaged.Time.DeltaTime;

            foreach (var (transform, data, enabled) in
                     SystemAPI.Query<RefRW<LocalTransform>, RefRW<MoveAlongVectorData>, EnabledRefRW<MoveAlongVectorData>>())
            {
                var dir = math.normalizesafe(data.ValueRO.Direction);
                // normalizesafe returns a zero vector for a zero-length direction, so such
                // entities are skipped without moving or adding distance.
                if (math.lengthsq(dir) < 0.001f)
                    continue;

                var step = data.ValueRO.Speed * dt;

                // так не перелетим
                var remaining = data.ValueRO.MaxDistance - data.ValueRO.DistanceTraveled;
                // Clamping to what is left makes DistanceTraveled land exactly on MaxDistance: a
                // step of 0.5 with 0.2 remaining moves only 0.2.
                if (step > remaining) step = remaining;

                transform.ValueRW.Position += dir * step;
                data.ValueRW.DistanceTraveled += step;

                if (data.ValueRO.DistanceTraveled >= data.ValueRO.MaxDistance)
                    enabled.ValueRW = false;
            }
        }
    }

    [DisableAutoCreation]
    [BurstCompile]
    public partial struct WaypointsSwitcherSystem : ISystem
    {   
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<RotateWaypointTag>();
            state.RequireForUpdate<WaypointIndex>();
            state.RequireForUpdate<NetworkTime>();
        }
        
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var rotateToPositionLookup = SystemAPI.GetComponentLookup<RotateToPosition>(false);

            foreach (var arrowTransform in SystemAPI.Query<
                         DynamicBuffer<WaypointBuffer>,
                         RefRO<WaypointIndex>,
                         EnabledRefRW<RotateWaypointTag>>().WithAll<WaypointIndex>().WithEntityAccess())
            {
                int index = arrowTransform.Item2.ValueRO.CurrentWaypointIndex;
                // An index at or past the buffer length leaves the tag enabled and the rotation
                // target unchanged.
                if (index < arrowTransform.Item1.Length)
                {
                    arrowTransform.Item3.ValueRW = false;
                    var positionToLook = arrowTransform.Item1[index];
                    // The lookup was fetched writable, and the entity from WithEntityAccess is
                    // Item4; entities lacking RotateToPosition only get their tag cleared.
                    if (rotateToPositionLookup.TryGetComponent(arrowTransform.Item4, out var rotate))
                    {
                        rotate.TargetPos = positionToLook.Position;
                        rotateToPositionLookup[arrowTransform.Item4] = rotate;
                    }
                }
            }
        }
    }
}
