// Stand-in for Unity.Collections.NativeArray<T> and NativeList<T> over real unmanaged memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal void* m_Buffer; internal int m_Length; internal Allocator m_Alloc;
        /// <summary>
        /// The options argument is ignored and memory is always cleared, so
        /// NativeArrayOptions.UninitializedMemory still gives zeros here. Unity also throws for a
        /// negative length or an invalid allocator, and this stub checks neither.
        /// </summary>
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
        /// <summary>
        /// Indexes are not checked against Length in this stub, whereas Unity throws
        /// IndexOutOfRangeException when collection safety checks are on.
        /// </summary>
        public T this[int i] { get => Unsafe.Read<T>((byte*)m_Buffer + (long)i * Unsafe.SizeOf<T>()); set => Unsafe.Write((byte*)m_Buffer + (long)i * Unsafe.SizeOf<T>(), value); }
        public void Dispose() { if (m_Alloc > Allocator.None) UnsafeUtility.Free(m_Buffer, m_Alloc); m_Buffer = null; m_Length = 0; }
        public T[] ToArray() { var a = new T[m_Length]; for (int i = 0; i < a.Length; i++) a[i] = this[i]; return a; }
        /// <summary>
        /// Lengths are not compared here, whereas Unity throws ArgumentException when source and
        /// destination lengths differ.
        /// </summary>
        public void CopyFrom(T[] a) { for (int i = 0; i < a.Length; i++) this[i] = a[i]; }
        /// <summary>
        /// Copies the shorter of the two lengths instead of throwing on a mismatch as Unity does.
        /// </summary>
        public void CopyFrom(NativeArray<T> a) => UnsafeUtility.MemCpy(m_Buffer, a.m_Buffer, (long)Math.Min(a.Length, m_Length) * Unsafe.SizeOf<T>());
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
        public int Length => m_ListData->Length;
        public T this[int i] { get => Unsafe.Read<T>((byte*)m_ListData->Ptr + (long)i * Unsafe.SizeOf<T>()); set => Unsafe.Write((byte*)m_ListData->Ptr + (long)i * Unsafe.SizeOf<T>(), value); }
        public void Add(in T v) { if (m_ListData->Length == m_ListData->Capacity) SetCapacity(m_ListData->Capacity * 2); m_ListData->Length++; this[m_ListData->Length - 1] = v; }
        public void Clear() => m_ListData->Length = 0;
        public NativeArray<T> AsArray() => NativeArray<T>.Wrap(m_ListData->Ptr, m_ListData->Length);
        public T[] ToArray() => AsArray().ToArray();
        public void Dispose() { if (m_ListData == null) return; UnsafeUtility.Free(m_ListData->Ptr, Allocator.Persistent); UnsafeUtility.Free(m_ListData, Allocator.Persistent); m_ListData = null; }
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Length; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static unsafe class NativeArrayExtensions
    {
        public static bool Contains<T, U>(this NativeArray<T> a, U v) where T : struct, IEquatable<U> => IndexOf(a, v) >= 0;
        public static int IndexOf<T, U>(this NativeArray<T> a, U v) where T : struct, IEquatable<U> { for (int i = 0; i < a.Length; i++) if (a[i].Equals(v)) return i; return -1; }
        public static void Sort<T>(this NativeArray<T> a) where T : unmanaged, IComparable<T> => new Span<T>(a.m_Buffer, a.Length).Sort();
        public static void Sort<T>(this NativeList<T> a) where T : unmanaged, IComparable<T> => a.AsArray().Sort();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> a) where T : struct => a.m_Buffer;
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> a) where T : struct => a.m_Buffer;
        public static NativeArray<T> ConvertExistingDataToNativeArray<T>(void* p, int length, Allocator a) where T : struct => NativeArray<T>.Wrap(p, length);
    }
}
