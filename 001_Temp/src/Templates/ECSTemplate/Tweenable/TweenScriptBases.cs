/*
 * Burst-compiled easing functions, each tagged with a byte index. The single easings map 0..1 time
 * onto a curve: EaseIn is cubic, and EaseOut and EaseOut3 mirror it around the midpoint. The group
 * easings shift time per component index by a factor and offset read from a blob, then clamp the
 * result to 0..1 so components can start staggered.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine.Scripting;
using UnityEngine;
using Unity.Entities;
using Unity.Collections.LowLevel.Unsafe;
using Debug = UnityEngine.Debug;


namespace TweenDotsGen
{
    [BurstCompile]
    public static class TweenBaseEasingDeclarations
    {
        [TweenSingleEasingGen(0)]
        [BurstCompile, MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float EaseIn(float t)
        {
            // Cubic ease-in: t 0.5 gives 0.125, so progress starts slowly.
            return t * t * t;
        }

        [TweenSingleEasingGen(1)]
        [BurstCompile, MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float EaseOut(float t)
        {
            // Reflects EaseIn, so t 0.5 gives 1 - 0.125 = 0.875: progress starts fast and slows
            // toward 1.
            return 1-EaseIn(1-t);
        }

        [TweenSingleEasingGen(3)]
        [BurstCompile, MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float EaseOut3(float t)
        {
            return 1-EaseIn(1-t);
        }
    }

    [BurstCompile]
    public static class TweenBaseGroupEasingClass
    {
        [TweenGroupEasingGen(4)]
        [BurstCompile, MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float Linear(in float time, in int index, in BlobAssetReference<BlobAssetWithFloatArray> indexVariationFactor)
        {
            if (!indexVariationFactor.IsCreated || indexVariationFactor.Value.Values.Length < 2)
            {
                return time;
            }
            // Values[0] is the step per index and Values[1] is an offset. With 0.1 and 0.2, time
            // 0.5 at index 3 gives 0.5 + 0.3 - 0.2 = 0.6.
            return math.clamp(time + index * indexVariationFactor.Value.Values[0] - indexVariationFactor.Value.Values[1], 0, 1);
        }

        [TweenGroupEasingGen(5)]
        [BurstCompile, MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float Linear2(in float time, in int index, in BlobAssetReference<BlobAssetWithFloatArray> indexVariationFactor)
        {
            if (!indexVariationFactor.IsCreated || indexVariationFactor.Value.Values.Length < 2)
            {
                return time;
            }
            return math.clamp(time + index * indexVariationFactor.Value.Values[0] - indexVariationFactor.Value.Values[1], 0, 1);
        }
    }
}
