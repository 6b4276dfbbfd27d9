// Stand-in for Unity.Mathematics.int2 (plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct int2 : IEquatable<int2>
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public bool Equals(int2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        /// <summary>
        /// Seeded anew each run, unlike Unity.Mathematics' fixed hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format("int2({0}, {1})", x, y);
    }
}
