// Stand-in for Unity.Collections FixedString*Bytes: real UTF-8 bytes after a ushort length, Unity's sizes.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Unity.Collections
{
    public unsafe interface IUTF8Bytes { bool IsEmpty { get; } byte* GetUnsafePtr(); int Capacity { get; } bool TryResize(int newLength, NativeArrayOptions clearOptions = NativeArrayOptions.ClearMemory); }
    public static unsafe class FixedStringMethods
    {
        internal static string Get(byte* p) => Encoding.UTF8.GetString(p + 2, *(ushort*)p);
        internal static void Set(byte* p, int cap, string s)
        {
            s ??= ""; var b = Encoding.UTF8.GetBytes(s); int n = Math.Min(b.Length, cap);
            while (n > 0 && n < b.Length && (b[n] & 0xC0) == 0x80) n--;
            *(ushort*)p = (ushort)n; for (int i = 0; i < n; i++) p[2 + i] = b[i];
        }
        internal static int Hash(byte* p) { int h = unchecked((int)2166136261); for (int i = 0; i < *(ushort*)p; i++) h = unchecked((h ^ p[2 + i]) * 16777619); return h; }
        internal static bool Eq(byte* a, byte* b) => new ReadOnlySpan<byte>(a + 2, *(ushort*)a).SequenceEqual(new ReadOnlySpan<byte>(b + 2, *(ushort*)b));
        internal static int Cmp(byte* a, byte* b) => new ReadOnlySpan<byte>(a + 2, *(ushort*)a).SequenceCompareTo(new ReadOnlySpan<byte>(b + 2, *(ushort*)b));
    }
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public unsafe struct FixedString32Bytes : IEquatable<FixedString32Bytes>, IComparable<FixedString32Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[30];
        public const int UTF8MaxLengthInBytes = 29;
        byte* P => (byte*)Unsafe.AsPointer(ref this);
        public FixedString32Bytes(string s) { this = default; FixedStringMethods.Set(P, 29, s); }
        public static implicit operator FixedString32Bytes(string s) => new FixedString32Bytes(s);
        public int Length { get => utf8LengthInBytes; set => utf8LengthInBytes = (ushort)value; }
        public int Capacity => 29;
        public bool IsEmpty => utf8LengthInBytes == 0;
        public byte* GetUnsafePtr() => P + 2;
        public bool TryResize(int n, NativeArrayOptions o = NativeArrayOptions.ClearMemory) { if (n > 29) return false; utf8LengthInBytes = (ushort)n; return true; }
        public byte this[int i] { get => P[2 + i]; set => P[2 + i] = value; }
        public string Value => ToString();
        public override string ToString() => FixedStringMethods.Get(P);
        public string ConvertToString() => ToString();
        public void Clear() => utf8LengthInBytes = 0;
        public void CopyFrom(string s) => FixedStringMethods.Set(P, 29, s);
        public void Append(string s) => CopyFrom(ToString() + s);
        public void Append(char c) => Append(c.ToString());
        public void Append(int v) => Append(v.ToString());
        public void Append(float v) => Append(v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void Append<T>(in T s) where T : struct, IUTF8Bytes => Append(s.ToString());
        public override int GetHashCode() => FixedStringMethods.Hash(P);
        public bool Equals(FixedString32Bytes o) => FixedStringMethods.Eq(P, (byte*)Unsafe.AsPointer(ref o));
        public override bool Equals(object o) => o is FixedString32Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString32Bytes o) => FixedStringMethods.Cmp(P, (byte*)Unsafe.AsPointer(ref o));
        public static bool operator ==(FixedString32Bytes a, FixedString32Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString32Bytes a, FixedString32Bytes b) => !a.Equals(b);
    }
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public unsafe struct FixedString64Bytes : IEquatable<FixedString64Bytes>, IComparable<FixedString64Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[62];
        public const int UTF8MaxLengthInBytes = 61;
        byte* P => (byte*)Unsafe.AsPointer(ref this);
        public FixedString64Bytes(string s) { this = default; FixedStringMethods.Set(P, 61, s); }
        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);
        public static implicit operator FixedString64Bytes(in FixedString32Bytes s) => new FixedString64Bytes(s.ToString());
        public int Length { get => utf8LengthInBytes; set => utf8LengthInBytes = (ushort)value; }
        public int Capacity => 61;
        public bool IsEmpty => utf8LengthInBytes == 0;
        public byte* GetUnsafePtr() => P + 2;
        public bool TryResize(int n, NativeArrayOptions o = NativeArrayOptions.ClearMemory) { if (n > 61) return false; utf8LengthInBytes = (ushort)n; return true; }
        public byte this[int i] { get => P[2 + i]; set => P[2 + i] = value; }
        public string Value => ToString();
        public override string ToString() => FixedStringMethods.Get(P);
        public string ConvertToString() => ToString();
        public void Clear() => utf8LengthInBytes = 0;
        public void CopyFrom(string s) => FixedStringMethods.Set(P, 61, s);
        public void Append(string s) => CopyFrom(ToString() + s);
        public void Append(char c) => Append(c.ToString());
        public void Append(int v) => Append(v.ToString());
        public void Append(float v) => Append(v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void Append<T>(in T s) where T : struct, IUTF8Bytes => Append(s.ToString());
        public override int GetHashCode() => FixedStringMethods.Hash(P);
        public bool Equals(FixedString64Bytes o) => FixedStringMethods.Eq(P, (byte*)Unsafe.AsPointer(ref o));
        public override bool Equals(object o) => o is FixedString64Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString64Bytes o) => FixedStringMethods.Cmp(P, (byte*)Unsafe.AsPointer(ref o));
        public static bool operator ==(FixedString64Bytes a, FixedString64Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString64Bytes a, FixedString64Bytes b) => !a.Equals(b);
    }
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    public unsafe struct FixedString128Bytes : IEquatable<FixedString128Bytes>, IComparable<FixedString128Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[126];
        public const int UTF8MaxLengthInBytes = 125;
        byte* P => (byte*)Unsafe.AsPointer(ref this);
        public FixedString128Bytes(string s) { this = default; FixedStringMethods.Set(P, 125, s); }
        public static implicit operator FixedString128Bytes(string s) => new FixedString128Bytes(s);
        public int Length { get => utf8LengthInBytes; set => utf8LengthInBytes = (ushort)value; }
        public int Capacity => 125;
        public bool IsEmpty => utf8LengthInBytes == 0;
        public byte* GetUnsafePtr() => P + 2;
        public bool TryResize(int n, NativeArrayOptions o = NativeArrayOptions.ClearMemory) { if (n > 125) return false; utf8LengthInBytes = (ushort)n; return true; }
        public byte this[int i] { get => P[2 + i]; set => P[2 + i] = value; }
        public string Value => ToString();
        public override string ToString() => FixedStringMethods.Get(P);
        public string ConvertToString() => ToString();
        public void Clear() => utf8LengthInBytes = 0;
        public void CopyFrom(string s) => FixedStringMethods.Set(P, 125, s);
        public void Append(string s) => CopyFrom(ToString() + s);
        public void Append(char c) => Append(c.ToString());
        public void Append(int v) => Append(v.ToString());
        public void Append(float v) => Append(v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void Append<T>(in T s) where T : struct, IUTF8Bytes => Append(s.ToString());
        public override int GetHashCode() => FixedStringMethods.Hash(P);
        public bool Equals(FixedString128Bytes o) => FixedStringMethods.Eq(P, (byte*)Unsafe.AsPointer(ref o));
        public override bool Equals(object o) => o is FixedString128Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString128Bytes o) => FixedStringMethods.Cmp(P, (byte*)Unsafe.AsPointer(ref o));
        public static bool operator ==(FixedString128Bytes a, FixedString128Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString128Bytes a, FixedString128Bytes b) => !a.Equals(b);
    }
    [StructLayout(LayoutKind.Sequential, Size = 512)]
    public unsafe struct FixedString512Bytes : IEquatable<FixedString512Bytes>, IComparable<FixedString512Bytes>, IUTF8Bytes
    {
        ushort utf8LengthInBytes; fixed byte bytes[510];
        public const int UTF8MaxLengthInBytes = 509;
        byte* P => (byte*)Unsafe.AsPointer(ref this);
        public FixedString512Bytes(string s) { this = default; FixedStringMethods.Set(P, 509, s); }
        public static implicit operator FixedString512Bytes(string s) => new FixedString512Bytes(s);
        public int Length { get => utf8LengthInBytes; set => utf8LengthInBytes = (ushort)value; }
        public int Capacity => 509;
        public bool IsEmpty => utf8LengthInBytes == 0;
        public byte* GetUnsafePtr() => P + 2;
        public bool TryResize(int n, NativeArrayOptions o = NativeArrayOptions.ClearMemory) { if (n > 509) return false; utf8LengthInBytes = (ushort)n; return true; }
        public byte this[int i] { get => P[2 + i]; set => P[2 + i] = value; }
        public string Value => ToString();
        public override string ToString() => FixedStringMethods.Get(P);
        public string ConvertToString() => ToString();
        public void Clear() => utf8LengthInBytes = 0;
        public void CopyFrom(string s) => FixedStringMethods.Set(P, 509, s);
        public void Append(string s) => CopyFrom(ToString() + s);
        public void Append(char c) => Append(c.ToString());
        public void Append(int v) => Append(v.ToString());
        public void Append(float v) => Append(v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void Append<T>(in T s) where T : struct, IUTF8Bytes => Append(s.ToString());
        public override int GetHashCode() => FixedStringMethods.Hash(P);
        public bool Equals(FixedString512Bytes o) => FixedStringMethods.Eq(P, (byte*)Unsafe.AsPointer(ref o));
        public override bool Equals(object o) => o is FixedString512Bytes f ? Equals(f) : o is string s && s == ToString();
        public int CompareTo(FixedString512Bytes o) => FixedStringMethods.Cmp(P, (byte*)Unsafe.AsPointer(ref o));
        public static bool operator ==(FixedString512Bytes a, FixedString512Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString512Bytes a, FixedString512Bytes b) => !a.Equals(b);
    }
}
