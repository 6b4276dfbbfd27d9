/*
 * Each frame, turns every entity with an enabled RotateToPosition toward its target through
 * TwinLocalRotationToPosition, passing the frame's delta time. Once that call reports completion,
 * the component is disabled so the entity is skipped from then on. DisableAutoCreation means the
 * system runs only in worlds where other code creates it.
 */
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Transforms;

namespace DORVILIN.Systems.Transform
{
    [BurstCompile]
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    public partial struct RotateToPositionServerSystem : ISystem
    {
        public void OnCreate(ref SystemState state) => state.RequireForUpdate<RotateToPosition>();

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var dt = state.WorldUnmanaged.Time.DeltaTime;
            foreach (var (transform, rotate, enabled) in SystemAPI.Query<RefRW<LocalTransform>, RefRO<RotateToPosition>, EnabledRefRW<RotateToPosition>>())
            {
                // A disabled RotateToPosition means no rotation is pending for this entity.
                if (!enabled.ValueRO)
                    continue;
                transform.ValueRW.TwinLocalRotationToPosition(rotate.ValueRO, dt, out var complete);
                // Clearing the enabled bit rather than removing the component leaves the archetype
                // unchanged, so there is no structural change inside the iteration.
                if (complete)
                    enabled.ValueRW = false;
            }
        }
    }
}
