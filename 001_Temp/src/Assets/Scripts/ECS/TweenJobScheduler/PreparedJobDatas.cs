using System.Runtime.CompilerServices;
using TweenGenDots.Clocks;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace TweenDotsGen
{
    /// <summary>
    /// Data for colletion of single tween clock(IEast) to execute in burst
    /// </summary>
    public struct PreparedBaseClockDataStruct : IRangeBinaryTreeNode
    {
        public int ClockIndex; //Index of clock in array TweenClockEntities
        public float Value; //Normalized [0,1] value of clock
        /// <summary>
        /// Both ends are inclusive, as in TweenClockIndexRange.
        /// </summary>
        public int2 Range { get;set; } //range of components affected by this clock

        public PreparedBaseClockDataStruct(int clockIndex, float value, int2 range)
        {
            ClockIndex = clockIndex;
            Value = value;
            Range = range;
        }

        /// <summary>
        /// The NullValueHandling sentinel has Range (int.MinValue, int.MinValue), so it only
        /// matches int.MinValue. It never matches a real component index, and tree lookups can
        /// return it instead of null.
        /// </summary>
        public bool InRange(int index)
        {
            return index >= Range.x && index <= Range.y;
        }
        /// <summary>
        /// Static Field which contains null value for insertin inside tree if we want to avoid null checks in burst job
        /// </summary>
        public static readonly PreparedBaseClockDataStruct NullValueHandling = new PreparedBaseClockDataStruct
            (
                int.MinValue,
                float.NaN,
                new int2(int.MinValue, int.MinValue)
            );
    }


    /// <summary>
    /// Data for each GeneratedClass of type TweenGroupEasingClass when using TweenSystemForEasingGroup class
    /// </summary>
    public struct PreparedTweenBaseGroupEasingDataStruct : IRangeBinaryTreeNode
    {
        public int ClockIndex; //Index of clock in array TweenClockEntities
        /// <summary>
        /// Backing field with a readonly getter, so reading Range through a readonly reference does
        /// not make a defensive copy.
        /// </summary>
        int2 range;
        public BlobAssetReference<BlobAssetWithFloatArray> Value; //additional data for easings which can't be used as function arguments when using burst compiler
        /// <summary>
        /// One clock time shared by every component in Range. GroupEasing combines it with the
        /// component index, so each component can get a different eased value.
        /// </summary>
        public float Normalized01Time;
        public byte GroupEasingIndex;
        public int2 Range { readonly get => range; set => range = value; }

        public PreparedTweenBaseGroupEasingDataStruct(int clockIndex, BlobAssetReference<BlobAssetWithFloatArray> value, float normalized01Time, byte groupEasingIndex, int2 range)
        {
            ClockIndex = clockIndex;
            Value = value;
            Normalized01Time = normalized01Time;
            GroupEasingIndex = groupEasingIndex;
            Range = range;
        }
        public bool InRange(int index)
        {
            return index >= Range.x && index <= Range.y;
        }
        /// <summary>
        /// For the sentinel, the time is NaN and Value is Null. The group easings in
        /// TweenBaseGroupEasingClass return the time unchanged when the blob is not created, so the
        /// sentinel yields NaN.
        /// </summary>
        public float Easing(int compIndex)
        {
            return Generator.TweenGroupEasing.GroupEasing(in Normalized01Time, in compIndex, in Value, GroupEasingIndex);
        }

        /// <summary>
        /// Static Field which contains null value for insertin inside tree if we want to avoid null checks in burst job
        /// </summary>
        public static readonly PreparedTweenBaseGroupEasingDataStruct NullValueHandling = new PreparedTweenBaseGroupEasingDataStruct
            (
                int.MinValue,
                BlobAssetReference<BlobAssetWithFloatArray>.Null,
                float.NaN,
                0,
                new int2(int.MinValue, int.MinValue)
            );
    }
}
