/*
 * Packs hue-based colours into ARGB and presents a native monitor-analyzer timer node as managed
 * data. TimerNode reads the name, type, per-thread values and counts straight from the node
 * pointer. When that pointer is null it falls back to an empty name and the Directory type. Lists
 * are built on first access and cached in their backing fields, and each child is a new TimerNode
 * that shares this node's state storage and tree. FindChild walks names down from this node, while
 * ConstructPath walks parent links up toward the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Havok.Vdb
{
    internal static class Util
    {
        // Summary:
        //     Packs a colour given as hue, saturation, value and alpha (each in [0,1]) into ARGB.
        internal static uint MakeRgb(float h, float s, float v, float a)
        {
            // Only the fraction of h counts, scaled to 0..6. Example: h 1.25, s 1, v 1 gives hue
            // 1.5, sector 1, f 0.5, p 0 and q 0.5, so the result is r 0.5, g 1, b 0.
            float hue = (h - (float)Math.Floor(h)) * 6.0f;
            int sector = (int)hue;
            float f = hue - sector;
            float p = v * (1.0f - s);
            float q = v * (1.0f - s * f);
            float t = v * (1.0f - s * (1.0f - f));
            float r, g, b;
            switch (sector)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                // Sector 5 and any value outside 0 to 4 fall here.
                default: r = v; g = p; b = q; break;
            }
            // Alpha goes in the top byte; h 0, s 1, v 1, a 1 packs to 0xFFFF0000.
            return (ToByte(a) << 24) | (ToByte(r) << 16) | (ToByte(g) << 8) | ToByte(b);
        }

        private static uint ToByte(float x)
        {
            // The value is clamped to [0,1] and rounded half up, so 0.5 gives 128 and 1.2 gives
            // 255.
            return (uint)(Math.Max(0.0f, Math.Min(1.0f, x)) * 255.0f + 0.5f);
        }
    }

    internal partial class TimerNode
    {
        public virtual unsafe string Name
        {
            get { return (m_node != null && m_node->m_name != null) ? hkMemHeap.FromUtf8(m_node->m_name) : ""; }
        }

        public virtual unsafe ITimerNode.NodeType Type
        {
            get { return m_node != null ? (ITimerNode.NodeType)m_node->m_type : ITimerNode.NodeType.Directory; }
        }

        // Summary:
        //     The calls of all direct children, summed over all frames.
        public virtual uint TotalChildCallCount
        {
            get
            {
                uint count = 0u;
                foreach (ITimerNode child in Children)
                {
                    // Goes through Children, so the first call also fills the child cache.
                    count += child.CountSum;
                }
                return count;
            }
        }

        public virtual unsafe IReadOnlyList<float> ThreadData
        {
            // With a null node the count is 0 and the lambda is never called, so the pointer is
            // not dereferenced.
            get { return CachedList(ref _ThreadData, m_node != null ? m_node->m_numThreads : 0, i => m_node->m_value[i]); }
        }

        public virtual unsafe IReadOnlyList<uint> ThreadDataCount
        {
            get { return CachedList(ref _ThreadDataCount, m_node != null ? m_node->m_numThreads : 0, i => m_node->m_count[i]); }
        }

        public virtual unsafe IReadOnlyList<ITimerNode> Children
        {
            get { return CachedList(ref _Children, m_node != null ? m_node->m_numChildren : 0, i => new TimerNode(m_stateStorage, m_tree, m_node->m_children[i])); }
        }

        // Summary:
        //     The cached list, made of the node's first count items on first use.
        private static ReadOnlyCollection<T> CachedList<T>(ref IList<T> cache, int count, Func<int, T> item)
        {
            // The cache is filled only once, so later changes to the native node do not show; each
            // call wraps the same list in a new ReadOnlyCollection.
            if (cache == null)
            {
                cache = new List<T>();
                for (int i = 0; i < count; i++)
                {
                    cache.Add(item(i));
                }
            }
            return new ReadOnlyCollection<T>(cache);
        }

        // Summary:
        //     Finds a descendant by its '/'-separated names below this node; null if there is none.
        public virtual unsafe ITimerNode FindChild(string pathToNode)
        {
            hkMonitorStreamAnalyzer.Node* node = m_node;
            // Empty segments are dropped, so "a//b/" searches like "a/b" and an empty path returns
            // a wrapper of this node; the first child with a matching name wins.
            foreach (string name in pathToNode.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                hkMonitorStreamAnalyzer.Node* found = null;
                for (int i = 0; node != null && i < node->m_numChildren && found == null; i++)
                {
                    if (hkMemHeap.FromUtf8(node->m_children[i]->m_name) == name)
                    {
                        found = node->m_children[i];
                    }
                }
                node = found;
            }
            return node != null ? new TimerNode(m_stateStorage, m_tree, node) : null;
        }

        // Summary:
        //     The names of the node's ancestors below the root, each followed by '/'.
        private static unsafe string ConstructPath(hkMonitorStreamAnalyzer.Node* node)
        {
            string path = "";
            // Walking starts at the parent and stops before the root, so for root/A/B/node the
            // result is "A/B/".
            for (hkMonitorStreamAnalyzer.Node* parent = node != null ? node->m_parent : null; parent != null && parent->m_parent != null; parent = parent->m_parent)
            {
                path = hkMemHeap.FromUtf8(parent->m_name) + "/" + path;
            }
            return path;
        }
    }
}
