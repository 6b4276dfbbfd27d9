// Stand-in for Unity.Mathematics.bool2 (plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct bool2 : IEquatable<bool2>
    {
        public bool x, y;
        public bool2(bool x, bool y) { this.x = x; this.y = y; }
        public bool2(bool v) { x = v; y = v; }
        public static implicit operator bool2(bool v) => new bool2(v);
        public static bool2 operator ==(bool2 a, bool2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(bool2 a, bool b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator ==(bool a, bool2 b) => new bool2(a == b.x, a == b.y);
        public static bool2 operator !=(bool2 a, bool2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(bool2 a, bool b) => new bool2(a.x != b, a.y != b);
        public static bool2 operator !=(bool a, bool2 b) => new bool2(a != b.x, a != b.y);
        public bool this[int i] { get => i switch { 0 => x, 1 => y, _ => throw new IndexOutOfRangeException() }; set { switch (i) { case 0: x = value; break; case 1: y = value; break; default: throw new IndexOutOfRangeException(); } } }
        public bool Equals(bool2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is bool2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format("bool2({0}, {1})", x, y);
    }
}
