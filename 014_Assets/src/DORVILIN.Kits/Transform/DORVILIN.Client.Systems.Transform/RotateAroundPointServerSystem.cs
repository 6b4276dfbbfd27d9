/*
 * Rotates entities matched by RotateAroundPointAspect by calling the aspect's Rotate with the
 * frame's delta time, either inline or through a parallel job. The query built in OnCreate both
 * gates updates and gives the entity count that picks the path.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using DORVILIN.Aspects;
using DORVILIN.Mechanics.Components;

namespace DORVILIN.Systems.Transform
{
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    [BurstCompile]
    public partial struct RotateAroundPointServerSystem : ISystem
    {
        EntityQuery _rotAroundPointQuere;

        public void OnCreate(ref SystemState state)
        {
            _rotAroundPointQuere = SystemAPI.QueryBuilder().WithAll<RotateAroundPoint>().Build();
            
            state.RequireForUpdate(_rotAroundPointQuere);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;

            var count = _rotAroundPointQuere.CalculateEntityCount();
            // Below 30 entities the work runs inline in a foreach; at 30 or more a parallel job is
            // scheduled instead.
            if (count < 30)
            {
                foreach (RotateAroundPointAspect aspect in SystemAPI.Query<RotateAroundPointAspect>())
                {
                    aspect.Rotate(deltaTime);
                }
            }
            else
            {
                var rotateAroundPointJob = new RotateAroundPointJob
                {
                    DeltaTime = deltaTime
                };

                // Chaining onto state.Dependency makes the job run after earlier scheduled work.
                state.Dependency = rotateAroundPointJob.ScheduleParallel(state.Dependency);
            }
        }

        [BurstCompile]
        partial struct RotateAroundPointJob : IJobEntity
        {
            /// <summary>
            /// Set once at scheduling, so each entity in one update rotates by the same delta.
            /// </summary>
            [ReadOnly] public float DeltaTime;
            
            public void Execute(RotateAroundPointAspect rotateAroundPoint_A)
            {
                rotateAroundPoint_A.Rotate(DeltaTime);
            }
        }
    }
}
