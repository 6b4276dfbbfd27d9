// Stand-in for Unity.Mathematics.math component-wise functions (plain managed replacement).
using System;
namespace Unity.Mathematics
{
    public static partial class math
    {
        public static float abs(float a) => MathF.Abs(a);
        public static float floor(float a) => MathF.Floor(a);
        public static float ceil(float a) => MathF.Ceiling(a);
        public static float round(float a) => MathF.Round(a);
        public static float sqrt(float a) => MathF.Sqrt(a);
        public static float acos(float a) => MathF.Acos(a);
        public static float sign(float a) => (a > 0f ? 1f : a < 0f ? -1f : 0f);
        public static float saturate(float a) => Math.Clamp(a, 0f, 1f);
        public static float radians(float a) => (a * TORADIANS);
        /// <summary>
        /// MathF.Min and MathF.Max give NaN when either argument is NaN. Unity's math.min and
        /// math.max give the other argument when only one is NaN. So NaN inputs can give different
        /// results here, and the same holds for the float clamp overloads built on them.
        /// </summary>
        public static float min(float a, float b) => MathF.Min(a, b);
        public static float max(float a, float b) => MathF.Max(a, b);
        public static float atan2(float a, float b) => MathF.Atan2(a, b);
        public static float fmod(float a, float b) => (a % b);
        public static float clamp(float a, float b, float c) => MathF.Max(b, MathF.Min(c, a));
        public static float lerp(float a, float b, float c) => (a + c * (b - a));
        public static bool isfinite(float a) => float.IsFinite(a);
        public static float2 fmod(float2 a, float2 b) => new float2((a.x % b.x), (a.y % b.y));
        public static float2 lerp(float2 a, float2 b, float2 c) => new float2((a.x + c.x * (b.x - a.x)), (a.y + c.y * (b.y - a.y)));
        public static float3 abs(float3 a) => new float3(MathF.Abs(a.x), MathF.Abs(a.y), MathF.Abs(a.z));
        public static float3 sign(float3 a) => new float3((a.x > 0f ? 1f : a.x < 0f ? -1f : 0f), (a.y > 0f ? 1f : a.y < 0f ? -1f : 0f), (a.z > 0f ? 1f : a.z < 0f ? -1f : 0f));
        public static float3 radians(float3 a) => new float3((a.x * TORADIANS), (a.y * TORADIANS), (a.z * TORADIANS));
        public static float3 degrees(float3 a) => new float3((a.x * TODEGREES), (a.y * TODEGREES), (a.z * TODEGREES));
        public static float3 max(float3 a, float3 b) => new float3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public static float3 clamp(float3 a, float3 b, float3 c) => new float3(MathF.Max(b.x, MathF.Min(c.x, a.x)), MathF.Max(b.y, MathF.Min(c.y, a.y)), MathF.Max(b.z, MathF.Min(c.z, a.z)));
        public static float3 lerp(float3 a, float3 b, float3 c) => new float3((a.x + c.x * (b.x - a.x)), (a.y + c.y * (b.y - a.y)), (a.z + c.z * (b.z - a.z)));
        public static bool3 isfinite(float3 a) => new bool3(float.IsFinite(a.x), float.IsFinite(a.y), float.IsFinite(a.z));
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float lengthsq(float3 a) => dot(a, a);
        public static float length(float3 a) => MathF.Sqrt(dot(a, a));
        public static float distancesq(float3 a, float3 b) => lengthsq(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float3 normalize(float3 a) => 1f / MathF.Sqrt(dot(a, a)) * a;
        public static float3 normalizesafe(float3 a, float3 d = default) { float l = dot(a, a); return l > FLT_MIN_NORMAL ? a * (1f / MathF.Sqrt(l)) : d; }
        public static float4 lerp(float4 a, float4 b, float4 c) => new float4((a.x + c.x * (b.x - a.x)), (a.y + c.y * (b.y - a.y)), (a.z + c.z * (b.z - a.z)), (a.w + c.w * (b.w - a.w)));
        public static bool4 isfinite(float4 a) => new bool4(float.IsFinite(a.x), float.IsFinite(a.y), float.IsFinite(a.z), float.IsFinite(a.w));
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float lengthsq(float4 a) => dot(a, a);
        public static float4 normalize(float4 a) => 1f / MathF.Sqrt(dot(a, a)) * a;
        public static int min(int a, int b) => Math.Min(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        public static int clamp(int a, int b, int c) => Math.Max(b, Math.Min(c, a));
        public static bool any(bool3 a) => a.x || a.y || a.z;
        public static bool all(bool3 a) => a.x && a.y && a.z;
        public static bool all(bool4 a) => a.x && a.y && a.z && a.w;
    }
}
