// Stand-in for Unity.Collections.NativeArray<T> and NativeList<T> over real unmanaged memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal void* m_Buffer; internal int m_Length; internal Allocator m_Alloc;
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Length = length; m_Alloc = allocator;
            m_Buffer = UnsafeUtility.Malloc((long)length * Unsafe.SizeOf<T>(), 16, allocator);
            UnsafeUtility.MemClear(m_Buffer, (long)length * Unsafe.SizeOf<T>());
        }
        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator) { CopyFrom(array); }
        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator) { CopyFrom(array); }
        internal static NativeArray<T> Wrap(void* p, int len) => new NativeArray<T> { m_Buffer = p, m_Length = len, m_Alloc = Allocator.None };
        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;
        public T this[int i] { get => Unsafe.Read<T>((byte*)m_Buffer + (long)i * Unsafe.SizeOf<T>()); set => Unsafe.Write((byte*)m_Buffer + (long)i * Unsafe.SizeOf<T>(), value); }
        internal ref T RefAt(int i) => ref Unsafe.AsRef<T>((byte*)m_Buffer + (long)i * Unsafe.SizeOf<T>());
        public void Dispose() { if (m_Alloc > Allocator.None) UnsafeUtility.Free(m_Buffer, m_Alloc); m_Buffer = null; m_Length = 0; }
        public JobHandle Dispose(JobHandle dep) { Dispose(); return dep; }
        public T[] ToArray() { var a = new T[m_Length]; for (int i = 0; i < a.Length; i++) a[i] = this[i]; return a; }
        public void CopyFrom(T[] a) { for (int i = 0; i < a.Length; i++) this[i] = a[i]; }
        public void CopyFrom(NativeArray<T> a) => UnsafeUtility.MemCpy(m_Buffer, a.m_Buffer, (long)Math.Min(a.Length, m_Length) * Unsafe.SizeOf<T>());
        public void CopyTo(T[] a) { for (int i = 0; i < m_Length; i++) a[i] = this[i]; }
        public void CopyTo(NativeArray<T> a) => a.CopyFrom(this);
        public static void Copy(NativeArray<T> src, NativeArray<T> dst) => dst.CopyFrom(src);
        public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length) => UnsafeUtility.MemCpy((byte*)dst.m_Buffer + (long)dstIndex * Unsafe.SizeOf<T>(), (byte*)src.m_Buffer + (long)srcIndex * Unsafe.SizeOf<T>(), (long)length * Unsafe.SizeOf<T>());
        public NativeArray<T> GetSubArray(int start, int length) => Wrap((byte*)m_Buffer + (long)start * Unsafe.SizeOf<T>(), length);
        public NativeArray<U> Reinterpret<U>() where U : struct => NativeArray<U>.Wrap(m_Buffer, (int)((long)m_Length * Unsafe.SizeOf<T>() / Unsafe.SizeOf<U>()));
        public NativeArray<U> Reinterpret<U>(int expectedSize) where U : struct => Reinterpret<U>();
        public NativeArray<T> AsReadOnly() => this;
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < m_Length; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> o) => m_Buffer == o.m_Buffer && m_Length == o.m_Length;
        public override bool Equals(object o) => o is NativeArray<T> n && Equals(n);
        public override int GetHashCode() => ((IntPtr)m_Buffer).GetHashCode();
    }

    public unsafe struct UnsafeListData { public void* Ptr; public int Length; public int Capacity; }

    public unsafe struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal UnsafeListData* m_ListData;
        public NativeList(Allocator allocator) : this(1, allocator) { }
        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_ListData = (UnsafeListData*)UnsafeUtility.Malloc(sizeof(UnsafeListData), 16, allocator);
            *m_ListData = default; SetCapacity(Math.Max(initialCapacity, 1));
        }
        void SetCapacity(int cap)
        {
            var sz = Unsafe.SizeOf<T>(); var p = UnsafeUtility.Malloc((long)cap * sz, 16, Allocator.Persistent);
            UnsafeUtility.MemClear(p, (long)cap * sz);
            if (m_ListData->Ptr != null) { UnsafeUtility.MemCpy(p, m_ListData->Ptr, (long)m_ListData->Length * sz); UnsafeUtility.Free(m_ListData->Ptr, Allocator.Persistent); }
            m_ListData->Ptr = p; m_ListData->Capacity = cap;
        }
        public bool IsCreated => m_ListData != null;
        public bool IsEmpty => Length == 0;
        public int Length { get => m_ListData->Length; set => Resize(value, NativeArrayOptions.ClearMemory); }
        public int Capacity { get => m_ListData->Capacity; set { if (value > m_ListData->Capacity) SetCapacity(value); } }
        public T this[int i] { get => Unsafe.Read<T>((byte*)m_ListData->Ptr + (long)i * Unsafe.SizeOf<T>()); set => Unsafe.Write((byte*)m_ListData->Ptr + (long)i * Unsafe.SizeOf<T>(), value); }
        public ref T ElementAt(int i) => ref Unsafe.AsRef<T>((byte*)m_ListData->Ptr + (long)i * Unsafe.SizeOf<T>());
        public void Add(in T v) { if (m_ListData->Length == m_ListData->Capacity) SetCapacity(m_ListData->Capacity * 2); m_ListData->Length++; this[m_ListData->Length - 1] = v; }
        public void AddNoResize(T v) => Add(v);
        public void AddRange(NativeArray<T> a) { for (int i = 0; i < a.Length; i++) Add(a[i]); }
        public void AddRange(void* p, int n) { for (int i = 0; i < n; i++) Add(Unsafe.Read<T>((byte*)p + (long)i * Unsafe.SizeOf<T>())); }
        public void Resize(int n, NativeArrayOptions o)
        {
            if (n > Capacity) SetCapacity(Math.Max(n, Capacity * 2));
            if (n > Length) UnsafeUtility.MemClear((byte*)m_ListData->Ptr + (long)Length * Unsafe.SizeOf<T>(), (long)(n - Length) * Unsafe.SizeOf<T>());
            m_ListData->Length = n;
        }
        public void ResizeUninitialized(int n) => Resize(n, NativeArrayOptions.UninitializedMemory);
        public void Clear() => m_ListData->Length = 0;
        public void RemoveAt(int i) { var sz = Unsafe.SizeOf<T>(); var b = (byte*)m_ListData->Ptr; UnsafeUtility.MemMove(b + (long)i * sz, b + (long)(i + 1) * sz, (long)(Length - i - 1) * sz); m_ListData->Length--; }
        public void RemoveAtSwapBack(int i) { this[i] = this[Length - 1]; m_ListData->Length--; }
        public void Insert(int i, T v) { Add(v); var sz = Unsafe.SizeOf<T>(); var b = (byte*)m_ListData->Ptr; UnsafeUtility.MemMove(b + (long)(i + 1) * sz, b + (long)i * sz, (long)(Length - 1 - i) * sz); this[i] = v; }
        public NativeArray<T> AsArray() => NativeArray<T>.Wrap(m_ListData->Ptr, m_ListData->Length);
        public NativeArray<T> AsDeferredJobArray() => AsArray();
        public NativeArray<T> ToArray(Allocator a) => new NativeArray<T>(AsArray(), a);
        public T[] ToArray() => AsArray().ToArray();
        public void CopyFrom(NativeArray<T> a) { Clear(); AddRange(a); }
        public void Dispose() { if (m_ListData == null) return; UnsafeUtility.Free(m_ListData->Ptr, Allocator.Persistent); UnsafeUtility.Free(m_ListData, Allocator.Persistent); m_ListData = null; }
        public JobHandle Dispose(JobHandle dep) { Dispose(); return dep; }
        public void* GetUnsafePtr() => m_ListData->Ptr;
        public ParallelWriter AsParallelWriter() => new ParallelWriter { m_List = this };
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Length; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static implicit operator NativeArray<T>(NativeList<T> l) => l.AsArray();
        public struct ParallelWriter { internal NativeList<T> m_List; public void AddNoResize(T v) => m_List.Add(v); }
    }

    public static unsafe class NativeArrayExtensions
    {
        public static bool Contains<T, U>(this NativeArray<T> a, U v) where T : struct, IEquatable<U> => IndexOf(a, v) >= 0;
        public static int IndexOf<T, U>(this NativeArray<T> a, U v) where T : struct, IEquatable<U> { for (int i = 0; i < a.Length; i++) if (a[i].Equals(v)) return i; return -1; }
        public static bool Contains<T, U>(this NativeList<T> a, U v) where T : unmanaged, IEquatable<U> => IndexOf(a.AsArray(), v) >= 0;
        public static int IndexOf<T, U>(this NativeList<T> a, U v) where T : unmanaged, IEquatable<U> => IndexOf(a.AsArray(), v);
        public static void Sort<T>(this NativeArray<T> a) where T : unmanaged, IComparable<T> => new Span<T>(a.m_Buffer, a.Length).Sort();
        public static void Sort<T, U>(this NativeArray<T> a, U comp) where T : unmanaged where U : IComparer<T> => new Span<T>(a.m_Buffer, a.Length).Sort(comp);
        public static void Sort<T>(this NativeList<T> a) where T : unmanaged, IComparable<T> => a.AsArray().Sort();
        public static void Sort<T, U>(this NativeList<T> a, U comp) where T : unmanaged where U : IComparer<T> => a.AsArray().Sort(comp);
        public static NativeArray<T> ToNativeArray<T>(this T[] a, Allocator al) where T : struct => new NativeArray<T>(a, al);
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> a) where T : struct => a.m_Buffer;
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> a) where T : struct => a.m_Buffer;
        public static void* GetUnsafeBufferPointerWithoutChecks<T>(NativeArray<T> a) where T : struct => a.m_Buffer;
        public static NativeArray<T> ConvertExistingDataToNativeArray<T>(void* p, int length, Allocator a) where T : struct => NativeArray<T>.Wrap(p, length);
    }
    public static unsafe class NativeListUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeList<T> l) where T : unmanaged => l.GetUnsafePtr();
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeList<T> l) where T : unmanaged => l.GetUnsafePtr();
    }
}
