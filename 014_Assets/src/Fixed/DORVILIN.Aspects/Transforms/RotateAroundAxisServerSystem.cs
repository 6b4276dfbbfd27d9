/*
 * Each frame, turns every entity that has RotateAroundAxis by calling Rotate on its aspect with
 * the world's delta time. Below 30 matching entities the loop runs on the main thread; from 30 up,
 * a parallel job makes the same call. The query built in OnCreate is used both to gate updates and
 * to pick the path.
 */
using DORVILIN.Aspects;
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Jobs;

namespace DORVILIN.Systems.Transform
{
    [DisableAutoCreation]
    [BurstCompile]
    public partial struct RotateAroundAxisServerSystem : ISystem
    {
        private EntityQuery _rotAroundQuere;
        public void OnCreate(ref SystemState state)
        {
            _rotAroundQuere = SystemAPI.QueryBuilder().WithAll<RotateAroundAxis>().Build();
            // OnUpdate is skipped while no entity matches the query.
            state.RequireForUpdate(_rotAroundQuere);
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            var rotateAroundAxisAmount = _rotAroundQuere.CalculateEntityCount();
            const int rotationThresholdForRegularSystem = 30;

            // For example, 29 entities rotate inline and 30 go to the job.
            if(rotateAroundAxisAmount < rotationThresholdForRegularSystem)
            {
                foreach (var rotateAroundAxis in SystemAPI.Query<RotateAroundAxisAspect>())
                {
                    rotateAroundAxis.Rotate(deltaTime);
                }
            }
            else
            {
                new RotateAxisJob{
                    DeltaTime = deltaTime}.ScheduleParallel(); 
            }
            
        }
        [BurstCompile]
        private partial struct RotateAxisJob : IJobEntity
        {
            /// <summary>
            /// Every entity in the job gets the same frame step.
            /// </summary>
            [ReadOnly]
            public float DeltaTime;
            public void Execute(RotateAroundAxisAspect rotateAroundAxis)
            {
                rotateAroundAxis.Rotate(DeltaTime);
            }
        }
    }
}
