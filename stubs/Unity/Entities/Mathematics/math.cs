// Stand-in for Unity.Mathematics.math (constants, geometry, quaternion and matrix functions; plain managed replacement).
using System;
namespace Unity.Mathematics
{
    public static partial class math
    {
        public const float PI = 3.14159265358979323846f, FLT_MIN_NORMAL = 1.175494351e-38f, TORADIANS = PI / 180f, TODEGREES = 180f / PI;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float3 up() => new float3(0f, 1f, 0f);
        public static float3 forward() => new float3(0f, 0f, 1f);
        public static float3 right() => new float3(1f, 0f, 0f);
        public static float3 forward(quaternion q) => rotate(q, forward());
        public static void sincos(float a, out float s, out float c) { s = MathF.Sin(a); c = MathF.Cos(a); }

        public static float dot(quaternion a, quaternion b) => dot(a.value, b.value);
        public static quaternion conjugate(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);
        public static quaternion inverse(quaternion q) => new quaternion(conjugate(q).value / dot(q.value, q.value));
        public static quaternion normalize(quaternion q) => new quaternion(normalize(q.value));
        public static quaternion normalizesafe(quaternion q) { float l = dot(q.value, q.value); return l > FLT_MIN_NORMAL ? new quaternion(q.value * (1f / MathF.Sqrt(l))) : Mathematics.quaternion.identity; }
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y, p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w, p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }
        public static float3 rotate(quaternion q, float3 v) { var u = new float3(q.value.x, q.value.y, q.value.z); var t = 2f * cross(u, v); return v + q.value.w * t + cross(u, t); }
        public static float3 mul(quaternion q, float3 v) => rotate(q, v);
        public static quaternion nlerp(quaternion a, quaternion b, float t) => new quaternion(normalize(lerp(a.value, dot(a, b) < 0f ? -b.value : b.value, t)));
        public static quaternion slerp(quaternion a, quaternion b, float t)
        {
            float d = dot(a, b); float4 bv = b.value;
            if (d < 0f) { d = -d; bv = -bv; }
            if (d >= 0.9995f) return nlerp(a, new quaternion(bv), t);
            float ang = MathF.Acos(d), s = 1f / MathF.Sqrt(1f - d * d);
            return new quaternion(a.value * (MathF.Sin(ang * (1f - t)) * s) + bv * (MathF.Sin(ang * t) * s));
        }

        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        public static float3 transform(float4x4 m, float3 p) => mul(m, new float4(p, 1f)).xyz;
    }
}
