// Stand-in for Unity.Collections FixedString*Bytes: real UTF-8 bytes after a ushort length, Unity's sizes.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Unity.Collections
{
    /// <summary>
    /// Make cuts text that is too long back to a whole character. For FixedString32Bytes, 28 ASCII
    /// bytes followed by a three-byte character make 31 bytes. The cut n starts at 29; b[29] is a
    /// continuation byte, so n drops to 28, the lead byte, and only the 28 ASCII bytes are kept.
    /// Append rebuilds through a string and truncates the same way. Hashing, equality and ordering
    /// look only at the counted bytes.
    /// </summary>
    public interface IUTF8Bytes { }
    // What every size shares: a struct's bytes are a ushort length, then that many UTF-8 bytes (at most the size less 3).
    static class FixedStringMethods
    {
        static Span<byte> Raw<T>(ref T s) where T : struct => MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref s, 1));
        static ReadOnlySpan<byte> Text<T>(ref T s) where T : struct { var r = Raw(ref s); return r.Slice(2, MemoryMarshal.Read<ushort>(r)); }
        internal static T Make<T>(string s) where T : struct
        {
            T r = default; var raw = Raw(ref r); var b = Encoding.UTF8.GetBytes(s ?? ""); int n = Math.Min(b.Length, raw.Length - 3);
            while (n > 0 && n < b.Length && (b[n] & 0xC0) == 0x80) n--;
            MemoryMarshal.Write(raw, (ushort)n); b.AsSpan(0, n).CopyTo(raw.Slice(2));
            return r;
        }
        internal static string Get<T>(ref T s) where T : struct => Encoding.UTF8.GetString(Text(ref s));
        internal static int Hash<T>(ref T s) where T : struct { int h = unchecked((int)2166136261); foreach (var c in Text(ref s)) h = unchecked((h ^ c) * 16777619); return h; }
        internal static bool Eq<T>(ref T a, ref T b) where T : struct => Text(ref a).SequenceEqual(Text(ref b));
        internal static int Cmp<T>(ref T a, ref T b) where T : struct => Text(ref a).SequenceCompareTo(Text(ref b));
    }
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public unsafe struct FixedString32Bytes : IEquatable<FixedString32Bytes>, IComparable<FixedString32Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[30];
        public FixedString32Bytes(string s) { this = FixedStringMethods.Make<FixedString32Bytes>(s); }
        public static implicit operator FixedString32Bytes(string s) => new FixedString32Bytes(s);
        public int Length { get => utf8LengthInBytes; set => utf8LengthInBytes = (ushort)value; }
        public int Capacity => 29;
        public bool IsEmpty => utf8LengthInBytes == 0;
        public byte this[int i] => bytes[i];
        public void Append(int v) => this = new FixedString32Bytes(ToString() + v.ToString());
        public void Append<T>(in T s) where T : struct, IUTF8Bytes => this = new FixedString32Bytes(ToString() + s.ToString());
        public override string ToString() => FixedStringMethods.Get(ref this);
        public override int GetHashCode() => FixedStringMethods.Hash(ref this);
        public bool Equals(FixedString32Bytes o) => FixedStringMethods.Eq(ref this, ref o);
        public override bool Equals(object o) => o is FixedString32Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString32Bytes o) => FixedStringMethods.Cmp(ref this, ref o);
    }
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public unsafe struct FixedString64Bytes : IEquatable<FixedString64Bytes>, IComparable<FixedString64Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[62];
        public static implicit operator FixedString64Bytes(string s) => FixedStringMethods.Make<FixedString64Bytes>(s);
        public static implicit operator FixedString64Bytes(in FixedString32Bytes s) => FixedStringMethods.Make<FixedString64Bytes>(s.ToString());
        public int Length => utf8LengthInBytes;
        public byte this[int i] => bytes[i];
        public override string ToString() => FixedStringMethods.Get(ref this);
        public override int GetHashCode() => FixedStringMethods.Hash(ref this);
        public bool Equals(FixedString64Bytes o) => FixedStringMethods.Eq(ref this, ref o);
        public override bool Equals(object o) => o is FixedString64Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString64Bytes o) => FixedStringMethods.Cmp(ref this, ref o);
    }
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    public unsafe struct FixedString128Bytes : IEquatable<FixedString128Bytes>, IComparable<FixedString128Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[126];
        public FixedString128Bytes(string s) { this = FixedStringMethods.Make<FixedString128Bytes>(s); }
        public static implicit operator FixedString128Bytes(string s) => new FixedString128Bytes(s);
        public override string ToString() => FixedStringMethods.Get(ref this);
        public override int GetHashCode() => FixedStringMethods.Hash(ref this);
        public bool Equals(FixedString128Bytes o) => FixedStringMethods.Eq(ref this, ref o);
        public override bool Equals(object o) => o is FixedString128Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString128Bytes o) => FixedStringMethods.Cmp(ref this, ref o);
    }
    [StructLayout(LayoutKind.Sequential, Size = 512)]
    public unsafe struct FixedString512Bytes : IEquatable<FixedString512Bytes>, IComparable<FixedString512Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[510];
        public static implicit operator FixedString512Bytes(string s) => FixedStringMethods.Make<FixedString512Bytes>(s);
        public override string ToString() => FixedStringMethods.Get(ref this);
        public override int GetHashCode() => FixedStringMethods.Hash(ref this);
        public bool Equals(FixedString512Bytes o) => FixedStringMethods.Eq(ref this, ref o);
        public override bool Equals(object o) => o is FixedString512Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString512Bytes o) => FixedStringMethods.Cmp(ref this, ref o);
    }
}
