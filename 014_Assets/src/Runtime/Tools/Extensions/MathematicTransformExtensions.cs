/*
 * Interpolates between quaternions without slerp's instability at very small angles.
 */
using System.Runtime.CompilerServices;
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

public static class MathematicsTransformExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static quaternion SafeSlerp(quaternion a, quaternion b, float t, float threshold = 0.001f)
    {
        // The dot is clamped so that rounding just past ±1 cannot make acos return NaN. When the
        // angle is below the threshold, normalized lerp is used in place of slerp, whose sine
        // division breaks down near zero.
        if (math.acos(math.clamp(math.dot(a.value, b.value), -1f, 1f)) < threshold)
        {
            return math.nlerp(a, b, t);
        }
        return math.slerp(a, b, t);
    }
}
