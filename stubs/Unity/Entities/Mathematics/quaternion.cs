// Stand-in for Unity.Mathematics.quaternion (xyzw in value; Unity's left-handed rotation conventions).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }
        public quaternion(float3x3 m)
        {
            float3 a = m.c0, b = m.c1, c = m.c2; float tr = a.x + b.y + c.z, s;
            if (tr > 0f) { s = MathF.Sqrt(tr + 1f) * 2f; value = new float4((b.z - c.y) / s, (c.x - a.z) / s, (a.y - b.x) / s, 0.25f * s); }
            else if (a.x > b.y && a.x > c.z) { s = MathF.Sqrt(1f + a.x - b.y - c.z) * 2f; value = new float4(0.25f * s, (b.x + a.y) / s, (c.x + a.z) / s, (b.z - c.y) / s); }
            else if (b.y > c.z) { s = MathF.Sqrt(1f + b.y - a.x - c.z) * 2f; value = new float4((b.x + a.y) / s, 0.25f * s, (c.y + b.z) / s, (c.x - a.z) / s); }
            else { s = MathF.Sqrt(1f + c.z - a.x - b.y) * 2f; value = new float4((c.x + a.z) / s, (c.y + b.z) / s, 0.25f * s, (a.y - b.x) / s); }
            value = math.normalize(value);
        }
        public static quaternion AxisAngle(float3 axis, float angle) { math.sincos(0.5f * angle, out float s, out float c); return new quaternion(new float4(axis * s, c)); }
        public static quaternion RotateX(float a) { math.sincos(0.5f * a, out float s, out float c); return new quaternion(s, 0f, 0f, c); }
        public static quaternion RotateY(float a) { math.sincos(0.5f * a, out float s, out float c); return new quaternion(0f, s, 0f, c); }
        public static quaternion RotateZ(float a) { math.sincos(0.5f * a, out float s, out float c); return new quaternion(0f, 0f, s, c); }
        /// <summary>
        /// Built by multiplying three single-axis rotations, whereas Unity computes the same z·y·x
        /// product directly from the half-angle sines and cosines, so results may differ by float
        /// rounding.
        /// </summary>
        public static quaternion EulerXYZ(float3 r) => math.mul(RotateZ(r.z), math.mul(RotateY(r.y), RotateX(r.x)));
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            var t = math.normalize(math.cross(up, forward));
            return new quaternion(new float3x3(t, math.cross(forward, t), forward));
        }
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float fl = math.dot(forward, forward), ul = math.dot(up, up);
            forward *= 1f / MathF.Sqrt(fl); up *= 1f / MathF.Sqrt(ul);
            var t = math.cross(up, forward); float tl = math.dot(t, t); t *= 1f / MathF.Sqrt(tl);
            float mn = MathF.Min(MathF.Min(fl, ul), tl), mx = MathF.Max(MathF.Max(fl, ul), tl);
            bool ok = mn > 1e-35f && mx < 1e35f && float.IsFinite(fl) && float.IsFinite(ul) && float.IsFinite(tl);
            return ok ? new quaternion(new float3x3(t, math.cross(forward, t), forward)) : identity;
        }
        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => string.Format("quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
    }
}
