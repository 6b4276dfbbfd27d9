/*
 * Turns entities on the server toward a target Euler angle at a set speed in degrees per second,
 * one axis at a time. The running angle is kept in CurrentEulerData, not read back from the
 * quaternion. OnUpdate calls RotateToEuler for each entity with RotateToEuler enabled, and turns
 * the component off once the target is reached.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using DORVILIN.Mechanics.Components;
using Unity.NetCode;

namespace DORVILIN.Systems.Transform
{
    [BurstCompile]
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    public partial struct RotateToEulerServerSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<RotateToEuler>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var dt = state.WorldUnmanaged.Time.DeltaTime;
            // The query also yields disabled components, so the enabled flag is checked inside the
            // loop.
            foreach (var (transform, current, rotate, enabled) in SystemAPI.Query<RefRW<LocalTransform>, RefRW<CurrentEulerData>, RefRO<RotateToEuler>, EnabledRefRW<RotateToEuler>>())
                if (enabled.ValueRO && RotateToEuler(transform, current, rotate.ValueRO, dt))
                    enabled.ValueRW = false;
        }

        public static bool RotateToEuler(RefRW<LocalTransform> transform, RefRW<CurrentEulerData> currentEuler, in RotateToEuler rotateData, float deltaTime)
        {
            float3 targetInRadians = math.radians(rotateData.TargetEuler);
            float3 currentInRadians = math.radians(currentEuler.ValueRO.CurrentEuler);
            // Speed 90 with dt 0.02 gives a 1.8 degree step, about 0.0314 radians.
            float3 delta = rotateData.Speed * deltaTime * math.PI / 180f;
            
            float3 diffs = targetInRadians - currentInRadians;
            // Threshold is in degrees per axis, and all three axes must be inside it.
            bool xCondition = math.abs(diffs.x) < rotateData.Threshold.x / 180f * math.PI;
            bool yCondition = math.abs(diffs.y) < rotateData.Threshold.y / 180f * math.PI;
            bool zCondition = math.abs(diffs.z) < rotateData.Threshold.z / 180f * math.PI;
            if (xCondition && yCondition && zCondition)
            {
                // Snap to the exact target so no leftover error remains.
                currentEuler.ValueRW.CurrentEuler = rotateData.TargetEuler;
                transform.ValueRW.Rotation = quaternion.EulerXYZ(math.radians(rotateData.TargetEuler));
                return true;
            }
            
            float3 newEulerRadians = currentInRadians + math.sign(diffs) * delta;
            // If the step lands farther from the target than before, snap to it: current 10,
            // target 10.5, step 1.8 gives 11.8, and 1.3 is more than 0.5, so x becomes 10.5.
            if (math.abs(newEulerRadians.x - targetInRadians.x) > math.abs(currentInRadians.x - targetInRadians.x)) newEulerRadians.x = targetInRadians.x;
            if (math.abs(newEulerRadians.y - targetInRadians.y) > math.abs(currentInRadians.y - targetInRadians.y)) newEulerRadians.y = targetInRadians.y;
            if (math.abs(newEulerRadians.z - targetInRadians.z) > math.abs(currentInRadians.z - targetInRadians.z)) newEulerRadians.z = targetInRadians.z;
            
            currentEuler.ValueRW.CurrentEuler = math.degrees(newEulerRadians);
            transform.ValueRW.Rotation = quaternion.EulerXYZ(newEulerRadians);
            // Staying enabled means the entity is stepped again next frame.
            return false;
        }
    }
}
