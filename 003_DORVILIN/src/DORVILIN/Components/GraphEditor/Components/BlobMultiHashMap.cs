/*
 * A multi-value map kept in blob memory as two parallel arrays, which readers search by linear
 * scan rather than by hashing. AllocateMultiHashMap reserves both arrays at a fixed capacity and
 * aims the builder's counter at the map's own Count field. Each Add therefore raises the same
 * count that readers later scan up to. An iterator remembers the last matched slot, so
 * TryGetNextValue resumes just after it, in insertion order.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.Collections
{
    /// <summary>Blob-stored multi map: keys and values in insertion order, several values per key.</summary>
    public struct BlobMultiHashMap<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        internal BlobArray<TKey> Keys;
        internal BlobArray<TValue> Values;
        /// <summary>
        /// Number of filled slots; slots from Count up to the arrays' capacity are never read.
        /// </summary>
        internal int Count;

        public bool TryGetFirstValue(TKey key, out TValue value, out BlobMultiHashMapIterator<TKey> iterator)
        {
            // Index -1 makes the first scan start at slot 0.
            iterator = new BlobMultiHashMapIterator<TKey> { Key = key, Index = -1 };
            return TryGetNextValue(out value, ref iterator);
        }

        public bool TryGetNextValue(out TValue value, ref BlobMultiHashMapIterator<TKey> iterator)
        {
            // Scans on from one past the last match: for keys a, b, a and key a, the first call
            // stops at slot 0, the next at slot 2, and the third finds nothing.
            for (int i = iterator.Index + 1; i < Count; i++)
                if (Keys[i].Equals(iterator.Key)) { iterator.Index = i; value = Values[i]; return true; }
            // Parking Index at Count makes any later call with this iterator return false at once.
            iterator.Index = Count;
            value = default;
            return false;
        }

        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            // Each key appears once per stored value, duplicates included; the caller owns the
            // returned NativeArray and must dispose it.
            var keys = new TKey[Count];
            for (int i = 0; i < Count; i++) keys[i] = Keys[i];
            return new NativeArray<TKey>(keys, allocator);
        }

        public NativeArray<TValue> GetValueArray(Allocator allocator)
        {
            var values = new TValue[Count];
            for (int i = 0; i < Count; i++) values[i] = Values[i];
            return new NativeArray<TValue>(values, allocator);
        }
    }

    public struct BlobMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey Key;
        internal int Index;
    }

    /// <summary>Fills a <see cref="BlobMultiHashMap{TKey,TValue}"/> allocated in a <see cref="BlobBuilder"/>.</summary>
    public unsafe struct BlobBuilderMultiHashMap<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        internal BlobBuilderArray<TKey> Keys;
        internal BlobBuilderArray<TValue> Values;
        internal int* Count;

        public void Add(TKey key, TValue value)
        {
            // Capacity is fixed when AllocateMultiHashMap runs; adding past it throws instead of
            // writing beyond the blob arrays.
            if (*Count >= Keys.Length) throw new InvalidOperationException("BlobMultiHashMap capacity exceeded.");
            Keys[*Count] = key;
            Values[*Count] = value;
            (*Count)++;
        }
    }

    public static class BlobBuilderMultiHashMapExtensions
    {
        public static unsafe BlobBuilderMultiHashMap<TKey, TValue> AllocateMultiHashMap<TKey, TValue>(
            this ref BlobBuilder builder, ref BlobMultiHashMap<TKey, TValue> map, int capacity)
            where TKey : struct, IEquatable<TKey> where TValue : struct
        {
            // Count is reset before its address is taken, so the builder starts filling at slot 0
            // and writes the count straight into the map being built.
            map.Count = 0;
            return new BlobBuilderMultiHashMap<TKey, TValue>
            {
                Keys = builder.Allocate(ref map.Keys, capacity),
                Values = builder.Allocate(ref map.Values, capacity),
                Count = (int*)Unsafe.AsPointer(ref map.Count)
            };
        }
    }
}
