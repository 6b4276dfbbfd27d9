/*
 * Per-clock tween components: an inclusive index range of affected components, an easing selector
 * (a single byte index, or a group index plus blob data) and a countdown timer.
 * UpdateClocksTimeSystem lowers RemainTime each frame, and Time01 turns it into 0..1 progress for
 * the easings to reshape.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine.Scripting;

namespace TweenDotsGen
{
    public struct TweenClockIndexRange : IComponentData
    {
        public int2 Value;
        /// <summary>
        /// Both ends are inclusive. With Value (2,5), indexes 2 through 5 match and 6 does not. If
        /// x exceeds y, no index matches.
        /// </summary>
        public bool InRange(int index)
        {
            return index >= Value.x && index <= Value.y;
        }
    }
    public struct TweenClockBaseEasingFunc : IComponentData
    {
        public byte EasingIndex;
        public float Easing(float t)
        {
            return Generator.TweenSingleEasing.SingleEasing(t, EasingIndex);
        }

    }

    public struct TweenClockGroupEasingFunc : IComponentData, System.IDisposable
    {
        public byte GroupEasingIndex;
        public BlobAssetReference<BlobAssetWithFloatArray> AdditionalData;

        public float Easing(in float t, in int compIndex)
        {
            return Generator.TweenGroupEasing.GroupEasing(in t, in compIndex, AdditionalData, GroupEasingIndex);
        }

        /// <summary>
        /// Releases the blob in AdditionalData. Call it only once for each blob, because copies of
        /// this struct hold the same reference.
        /// </summary>
        public void Dispose()
        {
            AdditionalData.Dispose();
        }
    }


    public struct TweenClockTimer : IComponentData, IEnableableComponent
    {
        public float FullTime;
        public float RemainTime;
        /// <summary>
        /// Progress rises as RemainTime falls. FullTime 2 with RemainTime 0.5 gives 1 - 0.25 =
        /// 0.75. A RemainTime above FullTime, as during a delay, gives a negative value that is
        /// clamped to 0.
        /// </summary>
        public float Time01 => math.clamp(1 - (RemainTime / FullTime), 0, 1);

        public static TweenClockTimer CreateTimer(float t)
        {
            return new()
            {
                FullTime = t,
                RemainTime = t
            };
        }
        public static TweenClockTimer CreateTimerWithDelay(float t, float delay)
        {
            // A negative delay counts as zero. With t 2 and delay 0.5, RemainTime starts at 2.5,
            // so Time01 stays 0 for the first 0.5 seconds.
            return new()
            {
                FullTime = t,
                RemainTime = t + math.max(delay, 0)
            };
        }
    }
    //Collection of Components which are needed for Updating child entity(for example Position or Scale)
    public struct TweenClockComponentsCollectionForUpdateEntities
    {
        public TweenClockOutputModifier OutputModifier;
        public TweenClockIndexRange TweenClockIndexRange;

        public TweenClockComponentsCollectionForUpdateEntities(TweenClockOutputModifier outputModifier, TweenClockIndexRange tweenClockIndexRange)
        {
            OutputModifier = outputModifier;
            TweenClockIndexRange = tweenClockIndexRange;
        }
    }
}
