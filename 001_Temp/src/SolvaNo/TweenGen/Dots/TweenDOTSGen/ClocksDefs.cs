/*
 * Each frame, after clock outputs are updated, gathers one node per clock entity (its output value
 * and index range) into a temporary list, then copies it into the persistent container held by
 * every BaseClockDataTree component. The container is reallocated only when the clock count
 * changes, and it is disposed when the system is destroyed.
 */
using Unity.Mathematics;
using Unity.Entities;
using Unity.Collections;
using Unity.Burst;
using TweenDotsGen;
using TweenDotsGen.Clocks;
namespace TweenGenDots.Clocks
{
    [BurstCompile]
    [UpdateInGroup(typeof(ClocksSystemGroup))]
    [UpdateAfter(typeof(UpdateClockOutputBaseOnEasingAndTimeSystem))]
    public partial struct PrepareBaseDataForTweeningSystemsSys : ISystem
    {
        private EntityQuery _querry;
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // This query only sizes the list and tests for emptiness.
            _querry = new EntityQueryBuilder(Allocator.Temp)
                            .WithAll<TweenClockComponents,
                                     TweenClockOutputModifier,
                                     TweenClockIndexRange>().Build(ref state);
            // Updates are skipped until some entity holds a BaseClockDataTree.
            state.RequireForUpdate<BaseClockDataTree>();
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // The Temp list is sized to the clock count and disposed at the end of OnUpdate.
            var list = new NativeList<RangeBinaryTreeNode<PreparedBaseClockDataStruct>>(_querry.CalculateEntityCount(),Allocator.Temp);
            if (!_querry.IsEmpty)
            {
                foreach (var (comp, output, range) in SystemAPI.Query<TweenClockComponents,
                                                                      TweenClockOutputModifier,
                                                                      TweenClockIndexRange>())
                {
                    // Each node holds 0, the clock's current output value and its index range.
                    list.Add(new(new(0, output.Value, range.Value)));
                }
            }
            foreach (var tree in SystemAPI.Query<RefRW<BaseClockDataTree>>())
            {
                if (tree.ValueRW.Value.IsCreated)
                {
                    // A length mismatch forces reallocation. For example, a tree of length 5 with
                    // 3 clocks is disposed, recreated and filled with 3 nodes. Equal lengths reuse
                    // the container and overwrite it.
                    if (!list.IsCreated || tree.ValueRW.Value.Length != list.Length)
                    {
                        tree.ValueRW.Value.Dispose();
                    }
                }
                if (!tree.ValueRW.Value.IsCreated)
                {
                    tree.ValueRW.Value = new(Allocator.Persistent);
                }
                // With no clocks, the tree stays allocated but empty.
                if (list.IsCreated && !list.IsEmpty)
                {
                    tree.ValueRW.Value.CopyFrom(list.AsArray());
                }

            }

            list.Dispose();
        }
        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {
            // Persistent containers are freed here.
            foreach (var tree in SystemAPI.Query<RefRW<BaseClockDataTree>>())
            {
                if (tree.ValueRO.Value.IsCreated)
                {
                    tree.ValueRW.Value.Dispose();
                }
            }
        }

    }
}
