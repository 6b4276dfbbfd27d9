/*
 * Builds, once, the singleton entity that holds two range-tree containers for prepared clock data.
 * It runs before PrepareBaseDataForTweeningSystemsSys so those containers exist when that system
 * runs.
 */
using TweenDotsGen;
using TweenDotsGen.Clocks;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace TweenGenDots.Clocks
{
    [UpdateInGroup(typeof(ClocksSystemGroup))]
    [UpdateBefore(typeof(PrepareBaseDataForTweeningSystemsSys))]
    [BurstCompile]
    public partial struct InitBaseComponentsSystem: ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
			// Disabling the system before building makes the singleton get created on the first
			// update only.
			state.Enabled = false;
			CreateSingleton(state.EntityManager);
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state) { }
        
        
        /// <summary>
        /// Every call creates a new entity, so calling it again adds another singleton.
        /// </summary>
        public static Entity CreateSingleton(EntityManager entityManager)
        {
            Entity singleton = entityManager.CreateEntity();
            entityManager.AddComponent<TweenSingletonTag>(singleton);
            // SetComponentData needs the component to already be present, which is why each
            // container component is added first.
            entityManager.AddComponent<BaseClockDataTree>(singleton);
            entityManager.SetComponentData(entity: singleton, new BaseClockDataTree
            {
	            Value = new NativeRangeBinaryTreeContainer<PreparedBaseClockDataStruct>(Allocator.Persistent)
            });

            entityManager.AddComponent<GroupClockDataTree>(singleton);
            entityManager.SetComponentData(entity: singleton, new GroupClockDataTree
            {
	            Value = new NativeRangeBinaryTreeContainer<PreparedTweenBaseGroupEasingDataStruct>(Allocator.Persistent)
            });

            return singleton;
        }
    }
}
