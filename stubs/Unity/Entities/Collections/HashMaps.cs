// Stand-in for Unity.Collections hash containers (NativeHashMap, NativeParallelHashMap, NativeParallelMultiHashMap, NativeHashSet) over managed collections held by a handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    /// <summary>
    /// Each container keeps its contents in a managed Dictionary or HashSet reached through a
    /// GCHandle, so the allocator argument is ignored and enumeration walks a snapshot copy. Unlike
    /// Unity's NativeHashMap, whose indexer also reads, the indexer here can only set.
    /// </summary>
    public struct KVPair<TKey, TValue> { public TKey Key; public TValue Value; }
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
        public TValue this[TKey k] { set => D[k] = value; }
        public bool TryAdd(TKey k, TValue v) => D.TryAdd(k, v);
        public bool TryGetValue(TKey k, out TValue v) => D.TryGetValue(k, out v);
        public bool Remove(TKey k) => D.Remove(k);
        public void Clear() => D.Clear();
        public void Dispose() => Handles.Free(ref h);
        public IEnumerator<KVPair<TKey, TValue>> GetEnumerator() { foreach (var kv in new List<KeyValuePair<TKey, TValue>>(D)) yield return new KVPair<TKey, TValue> { Key = kv.Key, Value = kv.Value }; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeParallelHashMap<TKey, TValue> : IEnumerable<KVPair<TKey, TValue>> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        NativeHashMap<TKey, TValue> m;
        public NativeParallelHashMap(int capacity, Allocator allocator) { m = new NativeHashMap<TKey, TValue>(capacity, allocator); }
        public bool TryAdd(TKey k, TValue v) => m.TryAdd(k, v);
        public bool TryGetValue(TKey k, out TValue v) => m.TryGetValue(k, out v);
        public bool Remove(TKey k) => m.Remove(k);
        public void Clear() => m.Clear();
        public IEnumerator<KVPair<TKey, TValue>> GetEnumerator() => m.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        IntPtr h;
        Dictionary<TKey, List<TValue>> D => Handles.Get<Dictionary<TKey, List<TValue>>>(h);
        public NativeParallelMultiHashMap(int capacity, Allocator allocator) { h = Handles.New(new Dictionary<TKey, List<TValue>>()); }
        public void Add(TKey k, TValue v) { if (!D.TryGetValue(k, out var l)) D[k] = l = new List<TValue>(); l.Add(v); }
        public IEnumerable<TValue> GetValuesForKey(TKey k) => D.TryGetValue(k, out var l) ? l.ToArray() : Array.Empty<TValue>();
        public void Dispose() => Handles.Free(ref h);
    }

    public struct NativeHashSet<T> : IDisposable, IEnumerable<T> where T : struct, IEquatable<T>
    {
        IntPtr h;
        HashSet<T> S => Handles.Get<HashSet<T>>(h);
        public NativeHashSet(int capacity, Allocator allocator) { h = Handles.New(new HashSet<T>(capacity)); }
        public bool Add(T v) => S.Add(v);
        public void Dispose() => Handles.Free(ref h);
        public IEnumerator<T> GetEnumerator() { foreach (var v in new List<T>(S)) yield return v; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
