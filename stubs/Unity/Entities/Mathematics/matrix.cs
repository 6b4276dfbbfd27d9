// Stand-in for Unity.Mathematics.float3x3 and float4x4 (column-major; plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct float3x3 : IEquatable<float3x3>
    {
        public float3 c0, c1, c2;
        public static readonly float3x3 identity = new float3x3(new float3(1f, 0f, 0f), new float3(0f, 1f, 0f), new float3(0f, 0f, 1f));
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public float3x3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        { c0 = new float3(m00, m10, m20); c1 = new float3(m01, m11, m21); c2 = new float3(m02, m12, m22); }
        public float3x3(float4x4 m) { c0 = new float3(m.c0.x, m.c0.y, m.c0.z); c1 = new float3(m.c1.x, m.c1.y, m.c1.z); c2 = new float3(m.c2.x, m.c2.y, m.c2.z); }
        public float3x3(quaternion q)
        {
            float4 v = q.value; float x = v.x, y = v.y, z = v.z, w = v.w;
            c0 = new float3(1f - 2f * (y * y + z * z), 2f * (x * y + w * z), 2f * (x * z - w * y));
            c1 = new float3(2f * (x * y - w * z), 1f - 2f * (x * x + z * z), 2f * (y * z + w * x));
            c2 = new float3(2f * (x * z + w * y), 2f * (y * z - w * x), 1f - 2f * (x * x + y * y));
        }
        public float3 this[int i] { get => i switch { 0 => c0, 1 => c1, 2 => c2, _ => throw new IndexOutOfRangeException() }; set { if (i == 0) c0 = value; else if (i == 1) c1 = value; else if (i == 2) c2 = value; else throw new IndexOutOfRangeException(); } }
        public static float3x3 operator *(float3x3 a, float b) => new float3x3(a.c0 * b, a.c1 * b, a.c2 * b);
        public bool Equals(float3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is float3x3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
        public override string ToString() => $"float3x3({c0}, {c1}, {c2})";
    }

    [Serializable] public partial struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0, c1, c2, c3;
        public static readonly float4x4 identity = new float4x4(new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(0f, 0f, 0f, 1f));
        public static readonly float4x4 zero;
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public float4x4(float3x3 r, float3 t) { c0 = new float4(r.c0, 0f); c1 = new float4(r.c1, 0f); c2 = new float4(r.c2, 0f); c3 = new float4(t, 1f); }
        public float4x4(quaternion r, float3 t) : this(new float3x3(r), t) { }
        public float4 this[int i] { get => i switch { 0 => c0, 1 => c1, 2 => c2, 3 => c3, _ => throw new IndexOutOfRangeException() }; set { if (i == 0) c0 = value; else if (i == 1) c1 = value; else if (i == 2) c2 = value; else if (i == 3) c3 = value; else throw new IndexOutOfRangeException(); } }
        public static float4x4 TRS(float3 t, quaternion r, float3 s) { var m = new float3x3(r); return new float4x4(new float4(m.c0 * s.x, 0f), new float4(m.c1 * s.y, 0f), new float4(m.c2 * s.z, 0f), new float4(t, 1f)); }
        public static float4x4 Translate(float3 t) => new float4x4(float3x3.identity, t);
        public static float4x4 Scale(float3 s) => new float4x4(new float4(s.x, 0f, 0f, 0f), new float4(0f, s.y, 0f, 0f), new float4(0f, 0f, s.z, 0f), new float4(0f, 0f, 0f, 1f));
        public static float4x4 Scale(float s) => Scale(new float3(s));
        public static float4x4 LookAt(float3 eye, float3 target, float3 up)
        {
            var f = math.normalize(target - eye); var r = math.normalize(math.cross(up, f));
            return new float4x4(new float3x3(r, math.cross(f, r), f), eye);
        }
        public static float4x4 operator *(float4x4 a, float b) => new float4x4(a.c0 * b, a.c1 * b, a.c2 * b, a.c3 * b);
        public bool Equals(float4x4 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2) && c3.Equals(o.c3);
        public override bool Equals(object o) => o is float4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
        public override string ToString() => $"float4x4({c0}, {c1}, {c2}, {c3})";
    }
}
