/*
 * Advances every TweenClockTimer once per frame by the world delta time, and runs only while at
 * least one timer exists. Clocks with a TweenClockLoopMode move RemainTime up or down according to
 * their direction, and this system does not clamp them. Plain clocks count down and stop changing
 * once RemainTime is zero or below.
 */
using TweenGenDots.Clocks;
using TweenDotsGen;
using Unity.Entities;
using Unity.Burst;
using Unity.NetCode;
using Unity.Collections;
using Unity.Mathematics;
using Debug = UnityEngine.Debug;


namespace TweenGenDots.Clocks
{
    [UpdateInGroup(typeof(TweenDotsGen.Clocks.ClocksSystemGroup))]
    [BurstCompile]
    public partial struct UpdateClocksTimeSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<TweenClockTimer>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;

            foreach (var (timer, entity) in SystemAPI.Query<RefRW<TweenClockTimer>>().WithEntityAccess())
            {
                //if its timer has LoopMode Component - then calculate time in its Direction

                if (SystemAPI.HasComponent<TweenClockLoopMode>(entity))
                {
                    
                    var loopMode = SystemAPI.GetComponent<TweenClockLoopMode>(entity);
                    
                    if(loopMode.Direction == TweenLoopDirection.Backward)
                    {
                        // Adding time runs the clock in reverse. With FullTime 1, RemainTime 0.2
                        // and delta 0.1, RemainTime becomes 0.3 and Time01 drops from 0.8 to 0.7.
                        timer.ValueRW.RemainTime += deltaTime;
                    }
                    else
                    {
                        timer.ValueRW.RemainTime -= deltaTime; 
                    }
                }
                //if timer is simple - then changed it only if it is not at the end 
                else if(!(timer.ValueRO.RemainTime <= 0))
                {
                    // The last step can go below zero by part of a frame: 0.05 remaining minus 0.1
                    // gives -0.05. Time01 clamps that to 1.
                    timer.ValueRW.RemainTime -= deltaTime;
                }
                
            }
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {

        }
    }
}
