/*
 * Burst-compiled system that writes each base clock's output as its easing function applied to the
 * timer's normalized time. It runs in the clocks group after UpdateClocksTimeSystem, so it reads
 * timers already advanced this frame. RequireForUpdate skips the system entirely when no base
 * clock exists.
 */
using TweenDotsGen;
using Unity.Entities;
namespace TweenGenDots.Clocks
{
    [UpdateInGroup(typeof(TweenDotsGen.Clocks.ClocksSystemGroup))]
    [UpdateAfter(typeof(UpdateClocksTimeSystem))]
    [Unity.Burst.BurstCompile]
    public partial struct UpdateClockOutputBaseOnEasingAndTimeSystem : ISystem
    {
        [Unity.Burst.BurstCompile]
        public void OnCreate(ref Unity.Entities.SystemState state)
        {
            var query = new Unity.Entities.EntityQueryBuilder(Unity.Collections.Allocator.Temp)
            .WithAll<TweenClockTimer, TweenClockOutputModifier, TweenClockBaseEasingFunc, TweenClockComponents>().Build(ref state);
            state.RequireForUpdate(query);
        }

        [Unity.Burst.BurstCompile]
        public void OnUpdate(ref Unity.Entities.SystemState state)
        {
            foreach (var (output, timer, easing) in SystemAPI.Query<RefRW<TweenClockOutputModifier>, RefRO<TweenClockTimer>, RefRO<TweenClockBaseEasingFunc>>())
            {
                ref var o = ref output.ValueRW;
                var e = easing.ValueRO;
                var t = timer.ValueRO;
                // The easing receives Time01 rather than raw time, so the output follows the
                // curve's shape over one normalized cycle.
                o.Value = e.Easing(t.Time01);
            }
        }

        [Unity.Burst.BurstCompile]
        public void OnDestroy(ref Unity.Entities.SystemState state)
        {
        }
    }

}
