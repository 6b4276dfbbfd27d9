/*
 * Provides float3 and quaternion comparisons with tolerances.
 */
using Unity.Mathematics;

public static class MathematicEqualsExtensions
{
    public static bool IsZero(this float3 value, float epsilon = 0.0001f)
    {
        return math.all(math.abs(value) < epsilon);
    }
    
    public static bool IsApproxEqual(this float3 value, float3 otherValue, float epsilon = 0.0001f)
    {
        // This compares the squared distance, so the default 0.0001 lets the vectors be up to 0.01
        // apart.
        return (math.distancesq(value, otherValue) < epsilon);
    }
    
    // target Quaternion was calculated with quaternion.LookRotation(targetDir)
    public static bool IsRotationDotProductEqual(this quaternion origin, quaternion target, float threshold = 0.999f)
    {
        // The absolute value is used because q and -q are the same rotation, so their dot of about
        // -1 also counts as equal.
        return math.abs(math.dot(origin, target)) >= threshold;
    }
}
