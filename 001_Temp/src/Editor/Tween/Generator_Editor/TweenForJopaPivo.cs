/*
 * Runs one frame of interpolation for entities that carry both a JopaPivo and a TweenForJopaPivo,
 * processing chunks in parallel. For each visited entity, Execute asks one of two helpers to find
 * clock data covering the tween's Index. The plain helper uses a clock whose Value is t. The group
 * helper uses a group clock whose Easing(Index) supplies t. The helper that succeeds tweens a copy
 * of the JopaPivo and stores it back. The cached clock entries and the current mode live in locals
 * of each Execute call, so neighbouring entities in the same range skip the container lookup.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using TweenDotsGen.Generator;
using TweenGenDots.Clocks;

namespace TweenDotsGen.Generator
{

    [BurstCompile]
    public struct TweenJobChunkForJopaPivo : IJobChunk
    {
        /// <summary>
        /// Marked ReadOnly so that chunks running in parallel may all read the same containers.
        /// </summary>
        [ReadOnly] public NativeRangeBinaryTreeContainer<PreparedBaseClockDataStruct> ClocksComponents;
        [ReadOnly] public NativeRangeBinaryTreeContainer<PreparedTweenBaseGroupEasingDataStruct> ClocksGroupComponents;
        [ReadOnly] public ComponentTypeHandle<TweenForJopaPivo> TweenComponentTypeHandle;
        public ComponentTypeHandle<JopaPivo> BaseComponentTypeHandle;

        public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
        {
            NativeArray<TweenForJopaPivo> tweenComponents = chunk.GetNativeArray(ref TweenComponentTypeHandle);
            NativeArray<JopaPivo> baseComponents = chunk.GetNativeArray(ref BaseComponentTypeHandle);
            
            // A container is usable only when it is allocated and non-empty. Otherwise its helper
            // returns false at once and the container is never indexed.
            bool clocksComponentsIsCreated = ClocksComponents.IsCreated && ClocksComponents.Length > 0;
            bool clocksGroupComponentsIsCreated = ClocksGroupComponents.IsCreated && ClocksGroupComponents.Length > 0;
            
            int clockIndex = 0;
            // Records which kind of clock served the previous entity, so the next entity tries
            // that kind first. It flips only when the other kind succeeds after the favoured kind
            // fails.
            bool groupEasingMode = false;

            PreparedBaseClockDataStruct clockData = PreparedBaseClockDataStruct.NullValueHandling;
            PreparedTweenBaseGroupEasingDataStruct clockGroupData = PreparedTweenBaseGroupEasingDataStruct.NullValueHandling;

            if (clocksComponentsIsCreated)
            {
                // Seeds the cache with entry 0, so the first entity's InRange test has real data
                // to check.
                clockData = ClocksComponents[clockIndex];
            }

            if (clocksGroupComponentsIsCreated)
            {
                clockGroupData = ClocksGroupComponents[clockIndex];
            }

            // When useEnabledMask is true, only entities whose enableable components are enabled
            // are visited; otherwise every index below chunk.Count is visited.
            var chunkEntityEnumerator = new ChunkEntityEnumerator(useEnabledMask, chunkEnabledMask, chunk.Count);

            while (chunkEntityEnumerator.NextEntityIndex(out int i))
            {
                if (!groupEasingMode)
                {
                    //standard node mode
                    if (!StandardUpdateTweenFrom_JopaPivo_To_JopaPivo(i, ClocksComponents, tweenComponents, ref baseComponents, ref clockIndex, ref clockData,
                        clocksComponentsIsCreated))
                    {
                        // The plain clocks had no range for this Index, or no plain clocks exist,
                        // so the group clocks get a turn. If neither kind covers the Index, the
                        // entity keeps its current JopaPivo.
                        if(StandardUpdateTweenFrom_JopaPivo_To_JopaPivoGroup(i, ClocksGroupComponents, tweenComponents, ref baseComponents, ref clockIndex, ref clockGroupData,
                             clocksGroupComponentsIsCreated))
                        {
                            groupEasingMode = true;
                        }
                    }
                }
                else
                {
                    //group node mode
                    if (!StandardUpdateTweenFrom_JopaPivo_To_JopaPivoGroup(i, ClocksGroupComponents, tweenComponents, ref baseComponents, ref clockIndex, ref clockGroupData,
                         clocksGroupComponentsIsCreated))
                    {
                        if((StandardUpdateTweenFrom_JopaPivo_To_JopaPivo(i, ClocksComponents, tweenComponents, ref baseComponents, ref clockIndex, ref clockData,
                            clocksComponentsIsCreated)))
                        {
                            groupEasingMode = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only after it finds a plain clock range containing the entity's Index and
        /// applies the tween. It updates clockIndex and clockData through ref, so the next call can
        /// reuse them.
        /// </summary>
        static bool StandardUpdateTweenFrom_JopaPivo_To_JopaPivo(int i, 
            in NativeRangeBinaryTreeContainer<PreparedBaseClockDataStruct> ClocksComponents, in NativeArray<TweenForJopaPivo> tweenComponents,
            ref NativeArray<JopaPivo> baseComponents, ref int clockIndex, ref PreparedBaseClockDataStruct clockData,
            in bool clocksComponentsIsCreated)
        {
            if (!clocksComponentsIsCreated)
                return false;

            TweenForJopaPivo tweenComponent = tweenComponents[i];

            // On a cache hit, the entity's Index lies in the cached range and clockData is reused
            // without a container lookup.
            if (!clockData.InRange(tweenComponent.Index))
            {
                clockIndex = tweenComponent.Index;
                clockData = ClocksComponents[clockIndex];
                // The entry returned by the lookup is tested again because nothing here ensures it
                // covers the Index. A false result lets Execute try the other kind of clock.
                if (!clockData.InRange(tweenComponent.Index))
                {
                    return false;
                }
            }

            JopaPivo baseComponent = baseComponents[i];

            // Reading a struct from a NativeArray yields a copy, so Tween changes a local. The
            // next line stores it back; without that store the change would be lost.
            tweenComponent.Tween(ref baseComponent, clockData.Value);
            baseComponents[i] = baseComponent;
            return true;
        }

        static bool StandardUpdateTweenFrom_JopaPivo_To_JopaPivoGroup(int i, 
            in NativeRangeBinaryTreeContainer<PreparedTweenBaseGroupEasingDataStruct> ClocksGroupComponents, in NativeArray<TweenForJopaPivo> tweenComponents,
            ref NativeArray<JopaPivo> baseComponents, ref int clockIndex, ref PreparedTweenBaseGroupEasingDataStruct clockGroupData,
            in bool clocksGroupComponentsIsCreated)
        {
            if (!clocksGroupComponentsIsCreated)
                return false;

            TweenForJopaPivo tweenComponent = tweenComponents[i];

            if (!clockGroupData.InRange(tweenComponent.Index))
            {
                clockIndex = tweenComponent.Index;
                clockGroupData = ClocksGroupComponents[clockIndex];
                if (!clockGroupData.InRange(tweenComponent.Index))
                {
                    return false;
                }
            }

            JopaPivo baseComponent = baseComponents[i];

            // Unlike the plain path, t is derived per tween from its Index, so entities that share
            // one group entry can receive different t values.
            tweenComponent.Tween(ref baseComponent, clockGroupData.Easing(tweenComponent.Index));
            baseComponents[i] = baseComponent;
            return true;
        }
    }
}
