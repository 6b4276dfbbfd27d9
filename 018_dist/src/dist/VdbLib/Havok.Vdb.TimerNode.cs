using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace Havok.Vdb
{
    ///<summary>
    /// Provides access and manipulation to the stored state of ITimerNodes.
    ///</summary>
    internal class TimerNodeStateStorage
    {
        public TimerNodeStateStorage(StatsHandler handler, PerfStatsType type)
        {
            m_handler = handler;
            m_type = type;
            m_timerPathToStateMap = new ConcurrentDictionary<string, TimerNodeState>();
        }

        /// <summary>
        /// The key is Path + Name with no separator added. A proxy's Path keeps its trailing '/',
        /// so "Physics/" + "Step" gives "Physics/Step". Nodes with equal keys share one state
        /// object.
        /// </summary>
        public TimerNodeState GetOrCreateTimerState(ITimerNode node)
        {
            string path = node.Path + node.Name;
            // Under contention GetOrAdd may call the factory more than once but stores only one
            // result. Each call still advances the colour counter.
            return m_timerPathToStateMap.GetOrAdd(path, CreateDefaultTimerStateInternal);
        }

        /// <summary>
        /// Nodes holding a state object keep it. Only later lookups get fresh defaults. The handler
        /// is told after the map is empty.
        /// </summary>
        public void ClearAllState()
        {
            m_timerPathToStateMap.Clear();
            m_handler.OnTimerNodesCleared(m_type);
        }

        public void NotifyTimerNodeChanged(ITimerNode node)
        {
            m_handler.OnTimerNodeChanged(m_type, node);
        }

        private static TimerNodeState CreateDefaultTimerStateInternal(string path)
        {
            TimerNodeState newState = new TimerNodeState();
            newState.Enabled = ITimerNode.EnabledFlags.Default;

            // The counter steps by 77 modulo 256. Because 77 and 256 share no factor, all 256
            // values come up before any repeats. Divided by 256 the first argument runs 0, 0.30,
            // 0.60, 0.90, then 0.20 (counter 52).
            uint normalRgb = Util.MakeRgb((float)(Module1.g_randomColorCounter) / 256.0f, .6f, 1.0f, 1.0f);
            Module1.g_randomColorCounter = (Module1.g_randomColorCounter + 77) % 256;
            var newColor = Module1.ToWpfColorFromHk(normalRgb);
            newState.Color = newColor;

            return newState;
        }

        private StatsHandler m_handler;
        private PerfStatsType m_type;
        private ConcurrentDictionary<string, TimerNodeState> m_timerPathToStateMap;
    }

    ///<summary>
    /// Represents an ITimerNode node that exists in a hkMonitorStreamAnalyzer::Node. Used to wrap this native data.
    /// Can serve as a placeholder node with invalid data if the passed in native node is null, with special calls into native code ignored.
    ///</summary>
    internal partial class TimerNode : IDisposable, ITimerNode
    {
        /// <summary>
        /// Shared with every node of the same path. Setters below change it in place and notify the
        /// handler.
        /// </summary>
        protected TimerNodeStateStorage m_stateStorage;
        protected TimerNodeState m_state;

        /// <summary>
        /// The native monitor tree which contains the node, from the monitor tree root. We need this to keep native nodes alive.
        /// </summary>
        protected unsafe hkVdbStatsDeprecatedTree* m_tree;

        /// <summary>
        /// Pointer to the native hkMonitorStreamAnalyzer node wrapper. The tree also keeps the monitor streams alive.
        /// </summary>
        protected unsafe hkMonitorStreamAnalyzer.Node* m_node;

        protected IList<ITimerNode> _Children;

        protected IList<float> _ThreadData;

        protected IList<uint> _ThreadDataCount;

        /// <summary>
        /// Takes a reference on the tree so the native node stays valid while this wrapper lives.
        /// Release drops it.
        /// </summary>
        public unsafe TimerNode(TimerNodeStateStorage stateStorage, hkVdbStatsDeprecatedTree* rootTree, hkMonitorStreamAnalyzer.Node* node)
        {
            m_stateStorage = stateStorage;
            m_tree = rootTree;
            m_node = node;

            // m_node must be assigned before this call because Path reads it.
            m_state = stateStorage.GetOrCreateTimerState(this);

            if (rootTree != null)
            {
                hkReferencedObject.referenceNoCheck((hkReferencedObject*)rootTree);
            }
        }

        public unsafe TimerNode(TimerNodeStateStorage stateStorage, hkVdbStatsDeprecatedTree* tree)
        {
            m_stateStorage = stateStorage;
            m_tree = tree;
            m_node = (hkMonitorStreamAnalyzer.Node*)hkVdbStatsDeprecatedTree.getRootNode(tree);

            // Runs after m_node is set from the tree's root node, for the same reason.
            m_state = stateStorage.GetOrCreateTimerState(this);

            if (tree != null)
            {
                hkReferencedObject.referenceNoCheck((hkReferencedObject*)tree);
            }
        }

        /// <summary>
        /// Constructor for subclasses. Implementor should handle all behaviors that require native nodes.
        /// </summary>
        protected unsafe TimerNode(TimerNodeStateStorage stateStorage)
        {
            m_stateStorage = stateStorage;
            m_tree = null;
            m_node = null;
        }

        ~TimerNode()
        {
            Dispose(false);
        }

        public virtual unsafe string Path
        {
            get
            {
                return ConstructPath(m_node);
            }
        }

        public virtual unsafe float ValueSum
        {
            get
            {
                // A node without native data reports zero. CountSum does the same.
                return m_node != null ? hkMonitorStreamAnalyzer.Node.getTimeSumOverAllFrames(m_node) : 0.0f;
            }
        }

        public virtual unsafe uint CountSum
        {
            get
            {
                return ((m_node) != null) ? hkMonitorStreamAnalyzer.Node.getCountSumOverAllFrames(m_node) : 0u;
            }
        }

        public virtual ITimerNode.EnabledFlags Enabled
        {
            get
            {
                return m_state.Enabled;
            }

            set
            {
                // The handler is notified only when the value actually changes.
                if (m_state.Enabled != value)
                {
                    m_state.Enabled = value;
                    m_stateStorage.NotifyTimerNodeChanged(this);
                }
            }
        }

        public virtual System.Windows.Media.Color Color
        {
            get
            {
                return m_state.Color;
            }

            set
            {
                // The handler is notified only when the colour actually changes.
                if (m_state.Color != value)
                {
                    m_state.Color = value;
                    m_stateStorage.NotifyTimerNodeChanged(this);
                }
            }
        }

        /// <summary>
        /// Never returns null. With no native child, a proxy keyed by Path + pathToNode stands in
        /// and keeps that path's colour and flags.
        /// </summary>
        public virtual ITimerNode FindOrCreateChild(string pathToNode)
        {
            ITimerNode foundChild = FindChild(pathToNode);
            if (foundChild == null)
            {
                // We couldn't find the child. Return a proxy that has a valid path and name, but with some disabled functionality since it is without a native node.
                foundChild = new TimerNodeProxy(m_stateStorage, Path + pathToNode);
            }

            return foundChild;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                Release();
            }
            else
            {
                Release();
            }
        }

        private unsafe void Release()
        {
            hkUntracked.markThreadAsNotLeakingUntrackedMemory();
            // Drops the reference taken in the constructor. Proxies have no tree, so they skip
            // this.
            if ((m_tree) != null)
            {
                hkReferencedObject.removeReferenceNoCheck((hkReferencedObject*)m_tree);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    ///<summary>
    /// Represents an ITimerNode that does not have a hkMonitorStreamAnalyzer::Node. This can be used to represent
    /// invalid/stale hkMonitorStreamAnalyzer nodes, or nodes that still exist in the UI. It uses state that's stored
    /// outside the ITimerNode object so that state can persist while the UI state doesn't.
    /// 
    /// Because this object doesn't have enough data to construct a native hkMonitorStreamAnalyzer node, upon
    /// disposal this object will not attempt to dispose the node.
    ///</summary>
    internal class TimerNodeProxy : TimerNode
    {
        /// <summary>
        /// A proxy's Path and Name are fixed at construction.
        /// </summary>
        protected string _Path;
        protected string _Name;

        public TimerNodeProxy(TimerNodeStateStorage stateStorage, string fullPathAndName) : base(stateStorage)
        {
            // Initialize the data with invalid/default values.
            _Path = "";
            _Name = "";

            bool success = false;
            try
            {
                // A null input leaves both strings empty, so the state key is "".
                if (fullPathAndName != null)
                {
                    // Valid objects may have zero-length paths.
                    int lastDivider = fullPathAndName.LastIndexOf('/');
                    // Splits at the last '/'. "a/b/c" gives Path "a/b/" and Name "c", and "a/"
                    // gives Name "". With no '/', the whole string is the Name.
                    if (lastDivider != -1)
                    {
                        int firstIndexOfTrailingPart = lastDivider + 1;
                        _Path = fullPathAndName.Substring(0, firstIndexOfTrailingPart);
                        _Name = fullPathAndName.Substring(firstIndexOfTrailingPart);
                    }
                    else
                    {
                        _Name = fullPathAndName;
                    }
                }

                // Must follow the split because the state key is Path + Name.
                m_state = stateStorage.GetOrCreateTimerState(this);

                success = true;
            }
            finally
            {
                // If anything above throws, the partly built proxy is disposed before the
                // exception leaves the constructor.
                if (!success)
                {
                    Dispose(true);
                }
            }
        }

        public override string Path
        {
            get
            {
                return _Path;
            }
        }

        public override string Name
        {
            get
            {
                return _Name;
            }
        }
    }
}
