/*
 * Schedules the JopaPivo tween job each update. OnCreate builds one query for entities that carry
 * both JopaPivo and TweenForJopaPivo, and another for an entity that holds both clock trees; the
 * system requires both queries to match before it updates. OnUpdate reads the trees from the first
 * clock entity and stops when neither tree is allocated. It then refreshes the type handles and
 * chains a parallel job onto state.Dependency.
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
    public partial struct TweenUpdateComponentsSystemForJopaPivo : ISystem
    {
        private EntityQuery _jobQuerry;
        private ComponentTypeHandle<JopaPivo> _baseCompHandle;
        private ComponentTypeHandle<TweenForJopaPivo> _tweenCompHandle;
        private EntityQuery _clocksQuerry;
        
        public void OnCreate(ref SystemState state)
        {
            _jobQuerry = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<JopaPivo, TweenForJopaPivo>()
                .Build(ref state);

            state.RequireForUpdate(_jobQuerry);
            
            // An entity matches this query only when both tree components sit on it.
            _clocksQuerry = new EntityQueryBuilder(Allocator.Temp).WithAll<BaseClockDataTree,  GroupClockDataTree>().Build(ref state);
            state.RequireForUpdate(_clocksQuerry);
            
            _baseCompHandle = state.GetComponentTypeHandle<JopaPivo>();
            // This handle is read-only because the job reads tweens and writes only JopaPivo.
            _tweenCompHandle = state.GetComponentTypeHandle<TweenForJopaPivo>(isReadOnly: true);
        }
        
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            if (_clocksQuerry.IsEmpty)
                return;

            NativeRangeBinaryTreeContainer<PreparedBaseClockDataStruct> clocksComponents;
            NativeRangeBinaryTreeContainer<PreparedTweenBaseGroupEasingDataStruct> clocksGroupComponents;
            
            var dataArray = _clocksQuerry.ToComponentDataArray<BaseClockDataTree>(Allocator.Temp);
            // If several entities match, only the tree of the first one is used.
            clocksComponents = dataArray[0].Value;
            
            var groupDataArray = _clocksQuerry.ToComponentDataArray<GroupClockDataTree>(Allocator.Temp);
            clocksGroupComponents = groupDataArray[0].Value;

            // One allocated tree is enough to continue, because the job tests each tree's
            // IsCreated and Length separately.
            if (!clocksComponents.IsCreated && !clocksGroupComponents.IsCreated)
                return;
            
            if (_jobQuerry.IsEmpty)
                return;
            
            // Type handles must be refreshed every update before scheduling, or the job's safety
            // checks reject them.
            _baseCompHandle.Update(ref state);
            _tweenCompHandle.Update(ref state);

            // Assigning the returned handle to state.Dependency makes later work on these
            // components wait for this job.
            state.Dependency = new TweenJobChunkForJopaPivo
            {
                TweenComponentTypeHandle = _tweenCompHandle,
                BaseComponentTypeHandle = _baseCompHandle,
                ClocksGroupComponents = clocksGroupComponents,
                ClocksComponents = clocksComponents,
            }.ScheduleParallel(_jobQuerry, state.Dependency);
        }
    }
}
