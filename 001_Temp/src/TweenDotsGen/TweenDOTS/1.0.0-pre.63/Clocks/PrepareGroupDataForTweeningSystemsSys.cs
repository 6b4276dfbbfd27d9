/*
 * Each update, builds one range-tree node per clock entity that has components, timer, index range
 * and group easing function, and copies these nodes into the persistent container held by every
 * GroupClockDataTree component. The container is recreated whenever the node count changes, and is
 * disposed when the system is destroyed. Updates run only once a BaseClockDataTree exists, and
 * only after clock outputs are updated from easing and time.
 */
using TweenDotsGen;
using TweenDotsGen.Clocks;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Mathematics;


namespace TweenGenDots.Clocks
{
	[UpdateInGroup(typeof(ClocksSystemGroup))]
    [UpdateAfter(typeof(UpdateClockOutputBaseOnEasingAndTimeSystem))]
    [BurstCompile]
    public partial struct PrepareGroupDataForTweeningSystemsSys : ISystem
    {
        private EntityQuery _querry;
        
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // This query is used only to size the list and to skip the loop when empty; the loop
            // below queries the same four components through SystemAPI.
            _querry = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<TweenClockComponents, TweenClockTimer, TweenClockIndexRange, TweenClockGroupEasingFunc>()
                .Build(ref state);
            state.RequireForUpdate<BaseClockDataTree>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // The Temp list is pre-sized to the entity count and is disposed at the end of
            // OnUpdate, so nodes never outlive this frame.
            NativeList<RangeBinaryTreeNode<PreparedTweenBaseGroupEasingDataStruct>> list = 
                new NativeList<RangeBinaryTreeNode<PreparedTweenBaseGroupEasingDataStruct>>(_querry.CalculateEntityCount(), Allocator.Temp);

            if (!_querry.IsEmpty)
            {
                foreach (var (components, timer, range, easingFunc) 
                         in SystemAPI.Query<RefRO<TweenClockComponents>, RefRO<TweenClockTimer>, RefRO<TweenClockIndexRange>,
                             RefRO<TweenClockGroupEasingFunc>>())
                {
                    // Each prepared node starts with a state of 0.
                    int currentState = 0;
                    var easingData = easingFunc.ValueRO.AdditionalData;
                    var t = timer.ValueRO;
                    
                    var newItem = new RangeBinaryTreeNode<PreparedTweenBaseGroupEasingDataStruct>(
                        new PreparedTweenBaseGroupEasingDataStruct(
                            currentState,
                            easingData,
                            t.Time01,
                            easingFunc.ValueRO.GroupEasingIndex,
                            range.ValueRO.Value),
                        -1,
                        -1);
                    
                    list.Add(newItem);
                }
            }   
            
            foreach (var dataTree in SystemAPI.Query<RefRW<GroupClockDataTree>>())
            {
                if (dataTree.ValueRW.Value.IsCreated)
                {
                    // A length mismatch forces a rebuild: for example, 3 stored nodes and 5 clocks
                    // now means the old container is disposed and a new one is allocated below.
                    if (!list.IsCreated || dataTree.ValueRW.Value.Length != list.Length)
                    {
                        dataTree.ValueRW.Value.Dispose();
                    }
                }
                
                if (!dataTree.ValueRW.Value.IsCreated)
                {
                    dataTree.ValueRW.Value = new NativeRangeBinaryTreeContainer<PreparedTweenBaseGroupEasingDataStruct>(Allocator.Persistent);
                }
                
                // With no clocks, nothing is copied, so the container stays allocated but holds no
                // nodes.
                if (list.IsCreated && !list.IsEmpty)
                {
                    dataTree.ValueRW.Value.CopyFrom(list.AsArray());
                }
            }
            list.Dispose();
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {
            foreach (var dataTree in SystemAPI.Query<RefRW<GroupClockDataTree>>())
            {
                var container = dataTree.ValueRO.Value;
                // Only created containers are disposed, so a component whose container was never
                // allocated is skipped.
                if (container.IsCreated)
                {
                    dataTree.ValueRW.Value.Dispose();
                }
            }
        }
    }
}
