// Stand-in for Unity.Mathematics.float2 (plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct float2 : IEquatable<float2>
    {
        public float x, y;
        public static readonly float2 zero;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) { x = v; y = v; }
        public static implicit operator float2(float v) => new float2(v);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public bool Equals(float2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is float2 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded anew each run, unlike Unity.Mathematics' fixed hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format("float2({0}f, {1}f)", x, y);
    }
}
