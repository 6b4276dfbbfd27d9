/*
 * Schedules the WorldPosition2D tween job each update. Two queries gate the system: one for
 * entities with WorldPosition2D and its tween component, and one for an entity that holds
 * BaseClockDataTree and GroupClockDataTree. Each update copies the trees out of the first clock
 * entity and skips scheduling when neither tree is allocated. Otherwise it hands both trees and
 * fresh type handles to a parallel chunk job.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using TweenDotsGen.Generator;
using TweenGenDots.Clocks;

namespace TweenDotsGen.Generator
{

    [BurstCompile]
    [UpdateInGroup(typeof(BaseTweensSystemGroup))]
    public partial struct TweenUpdateComponentsSystemForWorldPosition2D : ISystem
    {
        private EntityQuery _jobQuerry;
        private ComponentTypeHandle<WorldPosition2D> _baseCompHandle;
        private ComponentTypeHandle<TweenForWorldPosition2D> _tweenCompHandle;
        private EntityQuery _clocksQuerry;
        
        public void OnCreate(ref SystemState state)
        {
            _jobQuerry = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<WorldPosition2D, TweenForWorldPosition2D>()
                .Build(ref state);

            state.RequireForUpdate(_jobQuerry);
            
            // Both trees must share one entity; an entity with only one of them does not match.
            _clocksQuerry = new EntityQueryBuilder(Allocator.Temp).WithAll<BaseClockDataTree,  GroupClockDataTree>().Build(ref state);
            state.RequireForUpdate(_clocksQuerry);
            
            // This handle is writable because the job stores tweened WorldPosition2D values back
            // through it.
            _baseCompHandle = state.GetComponentTypeHandle<WorldPosition2D>();
            _tweenCompHandle = state.GetComponentTypeHandle<TweenForWorldPosition2D>(isReadOnly: true);
        }
        
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            if (_clocksQuerry.IsEmpty)
                return;

            NativeRangeBinaryTreeContainer<PreparedBaseClockDataStruct> clocksComponents;
            NativeRangeBinaryTreeContainer<PreparedTweenBaseGroupEasingDataStruct> clocksGroupComponents;
            
            var dataArray = _clocksQuerry.ToComponentDataArray<BaseClockDataTree>(Allocator.Temp);
            // Only index 0 is read, so if several clock entities exist, only the first is used.
            clocksComponents = dataArray[0].Value;
            
            var groupDataArray = _clocksQuerry.ToComponentDataArray<GroupClockDataTree>(Allocator.Temp);
            clocksGroupComponents = groupDataArray[0].Value;

            // The job runs whenever at least one tree is allocated, and it handles a missing tree
            // through its own flags.
            if (!clocksComponents.IsCreated && !clocksGroupComponents.IsCreated)
                return;
            
            if (_jobQuerry.IsEmpty)
                return;
            
            // Handles created in OnCreate become stale, so they are refreshed here before they are
            // passed to the job.
            _baseCompHandle.Update(ref state);
            _tweenCompHandle.Update(ref state);

            // The job is chained after the existing dependency, and the result replaces it so that
            // later systems wait on this job.
            state.Dependency = new TweenJobChunkForWorldPosition2D
            {
                TweenComponentTypeHandle = _tweenCompHandle,
                BaseComponentTypeHandle = _baseCompHandle,
                ClocksGroupComponents = clocksGroupComponents,
                ClocksComponents = clocksComponents,
            }.ScheduleParallel(_jobQuerry, state.Dependency);
        }
    }
}
