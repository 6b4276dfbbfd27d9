/*
 * Holds range-keyed nodes in one flat NativeArray sorted by range start. CopyFrom rebuilds that
 * array wholesale, and the indexer looks nodes up in it by binary search. CopyFrom disposes the
 * previous array and insertion-sorts the incoming node values by Range.x, which is the order the
 * indexer's search depends on. Every rebuild reuses the allocator given to the constructor, and
 * the owner must call Dispose to release the array.
 */
using Unity.Collections;
using Unity.Mathematics;

namespace TweenGenDots.Clocks
{
    public interface IRangeBinaryTreeNode
    {
        int2 Range { get; set; }
        bool InRange(int index);
    }

    // Clock data ordered by the start of their component ranges; the indexer finds the node whose range
    // holds a component index (callers check InRange, since an index outside every range gets a neighbour).
    public struct NativeRangeBinaryTreeContainer<T> where T : unmanaged, IRangeBinaryTreeNode
    {
        private NativeArray<T> _nodes;
        private Allocator _allocator;

        public NativeRangeBinaryTreeContainer(Allocator allocator)
        {
            _allocator = allocator;
            _nodes = new NativeArray<T>(0, allocator);
        }

        public bool IsCreated => _nodes.IsCreated;
        public int Length => _nodes.IsCreated ? _nodes.Length : 0;

        public void CopyFrom(NativeArray<RangeBinaryTreeNode<T>> nodes)
        {
            if (_nodes.IsCreated) _nodes.Dispose();
            _nodes = new NativeArray<T>(nodes.Length, _allocator);
            for (int i = 0; i < nodes.Length; i++)
            {
                var value = nodes[i].Value;
                int j = i - 1;
                // Shifts nodes with a larger start one slot right; the strict > keeps nodes with
                // equal starts in input order, so starts 5, 0, 5 become 0, 5, 5.
                for (; j >= 0 && _nodes[j].Range.x > value.Range.x; j--) _nodes[j + 1] = _nodes[j];
                _nodes[j + 1] = value;
            }
        }

        public T this[int componentIndex]
        {
            get
            {
                // Finds the last node whose start is at or below componentIndex: with starts 0,
                // 10, 20 and index 15, mid 1 matches (found 1), then mid 2 fails, so node 1 is
                // returned. An index below every start returns node 0.
                int lo = 0, hi = _nodes.Length - 1, found = 0;
                while (lo <= hi)
                {
                    int mid = (lo + hi) >> 1;
                    if (_nodes[mid].Range.x <= componentIndex) { found = mid; lo = mid + 1; }
                    else hi = mid - 1;
                }
                return _nodes[found];
            }
        }

        public void Dispose()
        {
            if (_nodes.IsCreated) _nodes.Dispose();
        }
    }
}
