/*
 * Once per frame, wraps tween clock timers that have crossed a loop boundary, after the base and
 * group tweening data are prepared and before the elapsed-time disabling system. For each entity
 * with a timer, loop mode and loop count, it detects a forward clock at or below zero or a
 * backward clock at its full time. It then restarts or reverses that clock, carrying the overshoot
 * into the new pass. Overshoots spanning several periods are used up in one frame, capped by the
 * loops left.
 */
using TweenDotsGen;
using TweenDotsGen.Clocks;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

#nullable enable
namespace TweenGenDots.Clocks
{
    [UpdateInGroup(typeof(ClocksSystemGroup))]
    [UpdateBefore(typeof(DisableClockOnTimeElapsedSystem))]
    [UpdateAfter(typeof(PrepareBaseDataForTweeningSystemsSys))]
    [UpdateAfter(typeof(PrepareGroupDataForTweeningSystemsSys))]
    [BurstCompile]
    public partial struct UpdateClocksLoopSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system updates only when entities carrying each of these components exist.
            state.RequireForUpdate<TweenClockTimer>();
            state.RequireForUpdate<TweenClockLoopMode>();
            state.RequireForUpdate<TweenClockLoopCount>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach ((var clockTimer, var loopMode, var loopCount) in
                SystemAPI.Query<RefRW<TweenClockTimer>, RefRW<TweenClockLoopMode>, RefRW<TweenClockLoopCount>>())
            {
                // This counts the loop being started now. A negative Count means endless looping,
                // so the budget becomes int.MaxValue. For example, Count 3 leaves 2 loops after
                // this one.
                int remainLoopCount = loopCount.ValueRO.Count < 0 ? int.MaxValue : loopCount.ValueRO.Count - 1;
                if (loopMode.ValueRO.Direction == TweenLoopDirection.Forward &&
                    clockTimer.ValueRO.RemainTime <= 0)
                {
                    switch (loopMode.ValueRO.LoopType)
                    {
                        case TweenLoopType.Restart:
                        {
                            // A zero count means no loops remain, so the timer and count are left
                            // untouched.
                            if (loopCount.ValueRO.Count == 0) continue;
                            // This starts a new forward pass that keeps the overshoot. FullTime 1
                            // and RemainTime -0.2 give 0.8.
                            clockTimer.ValueRW.RemainTime += clockTimer.ValueRO.FullTime;

                            // A value that is still negative means more than one period was
                            // overshot. For example, -2.5 becomes -1.5, ceil gives 2 extra loops,
                            // and 0.5 is left. If the budget caps the count, RemainTime stays
                            // negative.
                            if (clockTimer.ValueRO.RemainTime < 0)
                            {
                                // Multiple loop
                                int remainMultipleCount =
                                    math.min((int)math.ceil(clockTimer.ValueRO.RemainTime * -1 /
                                                            clockTimer.ValueRO.FullTime), remainLoopCount);
                                remainLoopCount -= remainMultipleCount;
                                clockTimer.ValueRW.RemainTime += clockTimer.ValueRO.FullTime * remainMultipleCount;
                            }
                        }
                            break;
                        case TweenLoopType.YoYo:
                        {
                            if (loopCount.ValueRO.Count == 0) continue;
                            // In backward direction RemainTime grows from zero toward FullTime, so
                            // the negated overshoot is the time already spent going back.
                            loopMode.ValueRW.Direction = TweenLoopDirection.Backward;
                            clockTimer.ValueRW.RemainTime *= -1f;
                            // Each whole extra period flips direction once. For FullTime 1 and
                            // 1.4, one extra loop leaves 0.4; since that count is odd, the clock
                            // goes forward with 0.6 remaining.
                            if (clockTimer.ValueRO.RemainTime >= clockTimer.ValueRO.FullTime)
                            {
                                // Multiple loop
                                int remainMultipleCount =
                                    math.min((int)math.floor(clockTimer.ValueRO.RemainTime / clockTimer.ValueRO.FullTime),
                                        remainLoopCount);
                                remainLoopCount -= remainMultipleCount;
                                clockTimer.ValueRW.RemainTime -= clockTimer.ValueRO.FullTime * remainMultipleCount;
                                if ((remainMultipleCount & 1) == 1)
                                {
                                    // Multiple loop is odd, toggle loop mode
                                    loopMode.ValueRW.Direction = TweenLoopDirection.Forward;
                                    clockTimer.ValueRW.RemainTime = clockTimer.ValueRW.RemainTime * -1f +
                                                                    clockTimer.ValueRO.FullTime;
                                }
                            }
                        }
                            break;
                    }
                }
                else if(loopMode.ValueRO.Direction == TweenLoopDirection.Backward && 
                        clockTimer.ValueRO.RemainTime >= clockTimer.ValueRO.FullTime)
                {
                    // This branch runs for any loop type in Backward direction, and a zero count
                    // skips it as above.
                    if (loopCount.ValueRO.Count == 0) continue;
                    loopMode.ValueRW.Direction = TweenLoopDirection.Forward;
                    // This mirrors the overshoot past FullTime into forward remaining time as 2 *
                    // FullTime - RemainTime, so 1.2 of 1 gives 0.8.
                    clockTimer.ValueRW.RemainTime =
                        (clockTimer.ValueRW.RemainTime - clockTimer.ValueRO.FullTime) * -1 + clockTimer.ValueRO.FullTime;
                    // For 2.5 of 1 this gives -0.5. One extra loop brings it to 0.5, and because
                    // the count is odd the clock turns backward with 0.5 spent.
                    if (clockTimer.ValueRO.RemainTime < 0)
                    {
                        // Multiple loop
                        int remainMultipleCount =
                            math.min((int)math.ceil(clockTimer.ValueRO.RemainTime * -1 / clockTimer.ValueRO.FullTime),
                                remainLoopCount);
                        remainLoopCount -= remainMultipleCount;
                        clockTimer.ValueRW.RemainTime += clockTimer.ValueRO.FullTime * remainMultipleCount;
                        if ((remainMultipleCount & 1) == 1)
                        {
                            // Multiple loop is odd, toggle loop mode
                            loopMode.ValueRW.Direction = TweenLoopDirection.Backward;
                            clockTimer.ValueRW.RemainTime = clockTimer.ValueRW.RemainTime * -1f +
                                                            clockTimer.ValueRO.FullTime;
                        }
                    }
                }
                else continue;

                // Only finite counts get the reduced budget, so endless clocks keep their negative
                // Count.
                if (loopCount.ValueRO.Count >= 0) 
                    loopCount.ValueRW.Count = remainLoopCount;
            }
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {
        }
    }
}
#nullable restore
