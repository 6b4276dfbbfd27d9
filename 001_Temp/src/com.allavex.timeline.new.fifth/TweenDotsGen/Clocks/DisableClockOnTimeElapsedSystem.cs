/*
 * Decides each frame whether a tween clock has run out of time, and if so queues turning off its
 * TweenClockComponents enable flag. The change goes through the begin-simulation command buffer,
 * so it takes effect when that buffer plays back and not during this loop. The system is ordered
 * after UpdateClockOutputBaseOnEasingAndTimeSystem so that it reads that system's timer values.
 * Clocks with a loop count stop only when the count is zero. A backward loop then ends when the
 * remaining time reaches the full time, and any other clock ends when the remaining time reaches
 * zero.
 */
using TweenDotsGen;
using TweenDotsGen.Clocks;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace TweenGenDots.Clocks
{
    [UpdateInGroup(typeof (ClocksSystemGroup))]
    [UpdateAfter(typeof (UpdateClockOutputBaseOnEasingAndTimeSystem))]
    [BurstCompile(Debug = false)]
    public partial struct DisableClockOnTimeElapsedSystem : ISystem
    {
		
		[BurstCompile(Debug = false)]
		public void OnCreate(ref SystemState state)
		{
			// OnUpdate is skipped until the command buffer singleton and both clock components
			// exist in the world.
			state.RequireForUpdate<BeginSimulationEntityCommandBufferSystem.Singleton>();
			state.RequireForUpdate<TweenClockComponents>();
			state.RequireForUpdate<TweenClockTimer>();
		}

		[BurstCompile(Debug = false)]
		public void OnUpdate(ref SystemState state)
		{
			var ecb = SystemAPI.GetSingleton<BeginSimulationEntityCommandBufferSystem.Singleton>()
				.CreateCommandBuffer(state.WorldUnmanaged);
			foreach ((RefRO<TweenClockTimer> clockTimer, EnabledRefRO<TweenClockComponents> isEnabled, Entity entity)
					in SystemAPI.Query<RefRO<TweenClockTimer>, EnabledRefRO<TweenClockComponents>>()
					           .WithEntityAccess())
            {
					
	            if (SystemAPI.HasComponent<TweenClockLoopCount>(entity))
	            {
		            // The clock can stop only while it is enabled and on its last loop, with Count
		            // equal to 0.
		            if (isEnabled.ValueRO && SystemAPI.GetComponent<TweenClockLoopCount>(entity).Count == 0)
		            {
			            if (SystemAPI.HasComponent<TweenClockLoopMode>(entity) 
			                && SystemAPI.GetComponent<TweenClockLoopMode>(entity).Direction == TweenLoopDirection.Backward)
			            {
				            // A backward clock counts up toward FullTime, so with FullTime 2 it
				            // stops once RemainTime reaches 2.
				            if (clockTimer.ValueRO.RemainTime >= clockTimer.ValueRO.FullTime)
				            {
					            ecb.SetComponentEnabled<TweenClockComponents>(entity, false);
				            }
			            }
			            else if (clockTimer.ValueRO.RemainTime <= 0)
			            {
				            ecb.SetComponentEnabled<TweenClockComponents>(entity, false);
			            }
		            }
	            }
	            else if (!(clockTimer.ValueRO.RemainTime > 0) && isEnabled.ValueRO)
	            {
		            ecb.SetComponentEnabled<TweenClockComponents>(entity, false);
	            }
            }
		}

		[BurstCompile(Debug = false)]
		public void OnDestroy(ref SystemState state)
		{ }
    }
}
