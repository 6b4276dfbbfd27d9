// Stand-in for Unity.Collections hash containers (NativeHashMap, NativeParallelHashMap, NativeParallelMultiHashMap, NativeHashSet, NativeQueue) over managed collections held by a handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct KVPair<TKey, TValue> { public TKey Key; public TValue Value; public void Deconstruct(out TKey k, out TValue v) { k = Key; v = Value; } }
    public struct NativeKeyValueArrays<TKey, TValue> : IDisposable where TKey : struct where TValue : struct
    {
        public NativeArray<TKey> Keys; public NativeArray<TValue> Values;
        public int Length => Keys.Length;
        public void Dispose() { Keys.Dispose(); Values.Dispose(); }
    }
    internal static class Handles
    {
        public static IntPtr New(object o) => GCHandle.ToIntPtr(GCHandle.Alloc(o));
        public static T Get<T>(IntPtr h) => (T)GCHandle.FromIntPtr(h).Target;
        public static void Free(ref IntPtr h) { if (h != IntPtr.Zero) GCHandle.FromIntPtr(h).Free(); h = IntPtr.Zero; }
    }

    public struct NativeHashMap<TKey, TValue> : IDisposable, IEnumerable<KVPair<TKey, TValue>> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        IntPtr h;
        Dictionary<TKey, TValue> D => Handles.Get<Dictionary<TKey, TValue>>(h);
        public NativeHashMap(int capacity, Allocator allocator) { h = Handles.New(new Dictionary<TKey, TValue>(capacity)); }
        public bool IsCreated => h != IntPtr.Zero;
        public bool IsEmpty => D.Count == 0;
        public int Count => D.Count;
        public int Capacity { get => Math.Max(D.Count, 16); set => D.EnsureCapacity(value); }
        public TValue this[TKey k] { get => D[k]; set => D[k] = value; }
        public bool TryAdd(TKey k, TValue v) => D.TryAdd(k, v);
        public void Add(TKey k, TValue v) => D.Add(k, v);
        public bool TryGetValue(TKey k, out TValue v) => D.TryGetValue(k, out v);
        public bool ContainsKey(TKey k) => D.ContainsKey(k);
        public bool Remove(TKey k) => D.Remove(k);
        public void Clear() => D.Clear();
        public NativeArray<TKey> GetKeyArray(Allocator a) => new NativeArray<TKey>(new List<TKey>(D.Keys).ToArray(), a);
        public NativeArray<TValue> GetValueArray(Allocator a) => new NativeArray<TValue>(new List<TValue>(D.Values).ToArray(), a);
        public NativeKeyValueArrays<TKey, TValue> GetKeyValueArrays(Allocator a) => new NativeKeyValueArrays<TKey, TValue> { Keys = GetKeyArray(a), Values = GetValueArray(a) };
        public void Dispose() => Handles.Free(ref h);
        public JobHandle Dispose(JobHandle d) { Dispose(); return d; }
        public ParallelWriter AsParallelWriter() => new ParallelWriter { m = this };
        public IEnumerator<KVPair<TKey, TValue>> GetEnumerator() { foreach (var kv in new List<KeyValuePair<TKey, TValue>>(D)) yield return new KVPair<TKey, TValue> { Key = kv.Key, Value = kv.Value }; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public struct ParallelWriter { internal NativeHashMap<TKey, TValue> m; public bool TryAdd(TKey k, TValue v) => m.TryAdd(k, v); }
    }

    public struct NativeParallelHashMap<TKey, TValue> : IDisposable, IEnumerable<KVPair<TKey, TValue>> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        NativeHashMap<TKey, TValue> m;
        public NativeParallelHashMap(int capacity, Allocator allocator) { m = new NativeHashMap<TKey, TValue>(capacity, allocator); }
        public bool IsCreated => m.IsCreated;
        public bool IsEmpty => m.IsEmpty;
        public int Count() => m.Count;
        public int Capacity { get => m.Capacity; set => m.Capacity = value; }
        public TValue this[TKey k] { get => m[k]; set => m[k] = value; }
        public bool TryAdd(TKey k, TValue v) => m.TryAdd(k, v);
        public void Add(TKey k, TValue v) => m.Add(k, v);
        public bool TryGetValue(TKey k, out TValue v) => m.TryGetValue(k, out v);
        public bool ContainsKey(TKey k) => m.ContainsKey(k);
        public bool Remove(TKey k) => m.Remove(k);
        public void Clear() => m.Clear();
        public NativeArray<TKey> GetKeyArray(Allocator a) => m.GetKeyArray(a);
        public NativeArray<TValue> GetValueArray(Allocator a) => m.GetValueArray(a);
        public void Dispose() => m.Dispose();
        public JobHandle Dispose(JobHandle d) { Dispose(); return d; }
        public NativeHashMap<TKey, TValue>.ParallelWriter AsParallelWriter() => m.AsParallelWriter();
        public IEnumerator<KVPair<TKey, TValue>> GetEnumerator() => m.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct { internal TKey key; internal int index; }

    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable, IEnumerable<KVPair<TKey, TValue>> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        IntPtr h;
        Dictionary<TKey, List<TValue>> D => Handles.Get<Dictionary<TKey, List<TValue>>>(h);
        public NativeParallelMultiHashMap(int capacity, Allocator allocator) { h = Handles.New(new Dictionary<TKey, List<TValue>>()); }
        public bool IsCreated => h != IntPtr.Zero;
        public bool IsEmpty => D.Count == 0;
        public int Count() { int n = 0; foreach (var l in D.Values) n += l.Count; return n; }
        public int Capacity { get => Math.Max(16, Count()); set { } }
        public void Add(TKey k, TValue v) { if (!D.TryGetValue(k, out var l)) D[k] = l = new List<TValue>(); l.Add(v); }
        public bool ContainsKey(TKey k) => D.ContainsKey(k);
        public int CountValuesForKey(TKey k) => D.TryGetValue(k, out var l) ? l.Count : 0;
        public int Remove(TKey k) { int n = CountValuesForKey(k); D.Remove(k); return n; }
        public void Clear() => D.Clear();
        public bool TryGetFirstValue(TKey k, out TValue v, out NativeParallelMultiHashMapIterator<TKey> it)
        {
            it = new NativeParallelMultiHashMapIterator<TKey> { key = k, index = 0 };
            if (D.TryGetValue(k, out var l) && l.Count > 0) { v = l[0]; return true; }
            v = default; return false;
        }
        public bool TryGetNextValue(out TValue v, ref NativeParallelMultiHashMapIterator<TKey> it)
        {
            it.index++;
            if (D.TryGetValue(it.key, out var l) && it.index < l.Count) { v = l[it.index]; return true; }
            v = default; return false;
        }
        public NativeArray<TKey> GetKeyArray(Allocator a) { var r = new List<TKey>(); foreach (var kv in D) foreach (var _ in kv.Value) r.Add(kv.Key); return new NativeArray<TKey>(r.ToArray(), a); }
        public NativeArray<TValue> GetValueArray(Allocator a) { var r = new List<TValue>(); foreach (var l in D.Values) r.AddRange(l); return new NativeArray<TValue>(r.ToArray(), a); }
        public (NativeArray<TKey>, int) GetUniqueKeyArray(Allocator a) { var k = new NativeArray<TKey>(new List<TKey>(D.Keys).ToArray(), a); return (k, k.Length); }
        public IEnumerable<TValue> GetValuesForKey(TKey k) => D.TryGetValue(k, out var l) ? l.ToArray() : Array.Empty<TValue>();
        public void Dispose() => Handles.Free(ref h);
        public JobHandle Dispose(JobHandle d) { Dispose(); return d; }
        public ParallelWriter AsParallelWriter() => new ParallelWriter { m = this };
        public IEnumerator<KVPair<TKey, TValue>> GetEnumerator() { foreach (var kv in D) foreach (var v in kv.Value.ToArray()) yield return new KVPair<TKey, TValue> { Key = kv.Key, Value = v }; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public struct ParallelWriter { internal NativeParallelMultiHashMap<TKey, TValue> m; public void Add(TKey k, TValue v) => m.Add(k, v); }
    }

    public struct NativeHashSet<T> : IDisposable, IEnumerable<T> where T : struct, IEquatable<T>
    {
        IntPtr h;
        HashSet<T> S => Handles.Get<HashSet<T>>(h);
        public NativeHashSet(int capacity, Allocator allocator) { h = Handles.New(new HashSet<T>(capacity)); }
        public bool IsCreated => h != IntPtr.Zero;
        public bool IsEmpty => S.Count == 0;
        public int Count => S.Count;
        public int Capacity { get => Math.Max(16, S.Count); set { } }
        public bool Add(T v) => S.Add(v);
        public bool Remove(T v) => S.Remove(v);
        public bool Contains(T v) => S.Contains(v);
        public void Clear() => S.Clear();
        public NativeArray<T> ToNativeArray(Allocator a) => new NativeArray<T>(new List<T>(S).ToArray(), a);
        public void Dispose() => Handles.Free(ref h);
        public JobHandle Dispose(JobHandle d) { Dispose(); return d; }
        public IEnumerator<T> GetEnumerator() { foreach (var v in new List<T>(S)) yield return v; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeQueue<T> : IDisposable where T : struct
    {
        IntPtr h;
        Queue<T> Q => Handles.Get<Queue<T>>(h);
        public NativeQueue(Allocator allocator) { h = Handles.New(new Queue<T>()); }
        public bool IsCreated => h != IntPtr.Zero;
        public int Count => Q.Count;
        public bool IsEmpty() => Q.Count == 0;
        public void Enqueue(T v) => Q.Enqueue(v);
        public T Dequeue() => Q.Dequeue();
        public bool TryDequeue(out T v) => Q.TryDequeue(out v);
        public T Peek() => Q.Peek();
        public void Clear() => Q.Clear();
        public NativeArray<T> ToArray(Allocator a) => new NativeArray<T>(Q.ToArray(), a);
        public void Dispose() => Handles.Free(ref h);
        public ParallelWriter AsParallelWriter() => new ParallelWriter { q = this };
        public struct ParallelWriter { internal NativeQueue<T> q; public void Enqueue(T v) => q.Enqueue(v); }
    }
}
