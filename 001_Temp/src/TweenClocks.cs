/*
 * Creates tween clock entities with fixed component sets, and copies float data into blob assets.
 * Base clocks carry an output modifier and a base easing function, which is the set the easing
 * update system looks for. Group clocks carry a group easing function and no output modifier, so
 * that system skips them. The two blob helpers differ only in their input type: each copies the
 * values one by one into a blob array.
 */
using TweenDotsGen;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
namespace TweenGenDots.Clocks
{
    public static class TweenClocksExtentions
    {
        /// <summary>
        /// Every component the easing update system's query requires is in this list, so base
        /// clocks are picked up by that system.
        /// </summary>
        private static readonly ComponentType[] BaseClockComponentTypes = new ComponentType[]
        {
            ComponentType.ReadOnly<TweenClockTimer>(),
            ComponentType.ReadOnly<TweenClockComponents>(),
            ComponentType.ReadOnly<TweenClockOutputModifier>(),
            ComponentType.ReadOnly<TweenClockIndexRange>(),
            ComponentType.ReadOnly<TweenClockBaseEasingFunc>(),
            ComponentType.ReadOnly<TweenClockLoopCount>(),
            ComponentType.ReadOnly<TweenClockLoopMode>(),
        };
        /// <summary>
        /// Without TweenClockOutputModifier and TweenClockBaseEasingFunc, entities built from this
        /// list never match the easing update system's query.
        /// </summary>
        private static readonly ComponentType[] GroupClockComponentTypes = new ComponentType[]
        {
            ComponentType.ReadOnly<TweenClockTimer>(),
            ComponentType.ReadOnly<TweenClockComponents>(),
            ComponentType.ReadOnly<TweenClockIndexRange>(),
            ComponentType.ReadOnly<TweenClockGroupEasingFunc>(),
            ComponentType.ReadOnly<TweenClockLoopCount>(),
            ComponentType.ReadOnly<TweenClockLoopMode>(),
        };

        public static Entity TweenGenBaseClock(this EntityManager entityManager)
        {
            // CreateEntity gives each listed component its default value, so the timer, range and
            // loop settings must be set before use.
            return entityManager.CreateEntity(BaseClockComponentTypes);
        }
        public static Entity TweenGenGroupClock(this EntityManager entityManager)
        {
            return entityManager.CreateEntity(GroupClockComponentTypes);
        }



        public static Unity.Entities.BlobAssetReference<BlobAssetWithFloatArray> CreateBlobAssetWithFloatArray(Unity.Collections.NativeArray<float> inputValues)
        {
            // The Temp builder is freed by the using block once the blob has been copied into
            // Persistent memory; the caller owns the returned reference and must dispose it.
            using (BlobBuilder builder = new BlobBuilder(Unity.Collections.Allocator.Temp))
            {
                ref BlobAssetWithFloatArray rootBlobAsset = ref builder.ConstructRoot<BlobAssetWithFloatArray>();

                // The array is sized from the input length, so an empty input gives a zero-length
                // blob array.
                BlobBuilderArray<float> values = builder.Allocate(ref rootBlobAsset.Values, inputValues.Length);
                for (int i = 0; i < inputValues.Length; i++)
                {
                    values[i] = inputValues[i];
                }

                return builder.CreateBlobAssetReference<BlobAssetWithFloatArray>(Unity.Collections.Allocator.Persistent);
            }
        }
        /// <summary>
        /// This overload matches the NativeArray one but takes a managed array; a null array throws
        /// when Length is read.
        /// </summary>
        public static Unity.Entities.BlobAssetReference<BlobAssetWithFloatArray> CreateBlobAssetWithFloatArray(float[] inputValues)
        {
            using (BlobBuilder builder = new BlobBuilder(Unity.Collections.Allocator.Temp))
            {
                ref BlobAssetWithFloatArray rootBlobAsset = ref builder.ConstructRoot<BlobAssetWithFloatArray>();

                BlobBuilderArray<float> values = builder.Allocate(ref rootBlobAsset.Values, inputValues.Length);
                for (int i = 0; i < inputValues.Length; i++)
                {
                    values[i] = inputValues[i];
                }

                return builder.CreateBlobAssetReference<BlobAssetWithFloatArray>(Unity.Collections.Allocator.Persistent);
            }
        }
    }
}
