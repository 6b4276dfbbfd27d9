using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    // Summary:
    //     Information about a connection of the client: a file or a network peer.
    public sealed class ConnectionInfo
    {
        public ConnectionType Type { get { return _Type; } }
        internal ConnectionType _Type;

        public string Name { get { return _Name; } }
        internal string _Name;
    }

    // Summary:
    //     This class is used to raise the Connecting, Connected, Disconnecting and Disconnected events.
    public class ConnectionEventSource
    {
        private ConnectionEventHandler m_delegate;

        public event ConnectionEventHandler Event
        {
            add { m_delegate = (ConnectionEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (ConnectionEventHandler)Delegate.Remove(m_delegate, value); }
        }

        [SpecialName]
        public void raise_Event(Client a1, ConnectionInfo a0)
        {
            if (m_delegate != null)
            {
                m_delegate.Invoke(a1, a0);
            }
        }
    }

    // Summary:
    //     The VDB client. It owns the native client, raises the connection events (the native client
    //     signals them through Module1.RaiseConnecting/RaiseConnected/RaiseDisconnecting/RaiseDisconnected).
    public sealed class Client : IDisposable
    {
        public readonly ConnectionEventSource Connecting;
        public readonly ConnectionEventSource Connected;
        public readonly ConnectionEventSource Disconnecting;
        public readonly ConnectionEventSource Disconnected;

        internal unsafe hkVdbClient* m_client;
        internal unsafe ClientSignaler* m_signaler;

        public unsafe Client()
        {
            Connecting = new ConnectionEventSource();
            Connected = new ConnectionEventSource();
            Disconnecting = new ConnectionEventSource();
            Disconnected = new ConnectionEventSource();
            m_client = hkVdbClient.create();
            m_signaler = (ClientSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(ClientSignaler));
            *(long*)m_signaler = SignalerTarget.Alloc(this);
        }

        ~Client()
        {
            Dispose(false);
        }

        private unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (m_signaler != null)
            {
                SignalerTarget.Free(ref *(long*)m_signaler);
                NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(ClientSignaler));
                m_signaler = null;
                m_client->removeReference();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    // Summary:
    //     Dispatches object events; tells the process and setup handlers when objects can be tweaked.
    public sealed class ObjectHandler
    {
        public event CanTweakObjectsChangedEventHandler OnCanTweakObjectsChanged;
    }

    public sealed class DisplayHandler
    {
    }

    // Summary:
    //     Dispatches statistics events. Timer node state changes come back from TimerNodeStateStorage.
    public sealed class StatsHandler
    {
        public readonly PerfStatsUpdatedEventSource PerfStatsUpdated = new PerfStatsUpdatedEventSource();

        internal void OnTimerNodesCleared(PerfStatsType type)
        {
            var args = new PerfStatsUpdatedEventArgs();
            args._Type = type;
            PerfStatsUpdated.raise_Event(this, args);
        }

        internal void OnTimerNodeChanged(PerfStatsType type, ITimerNode node)
        {
            var args = new PerfStatsUpdatedEventArgs();
            args._Type = type;
            args._Node = node;
            PerfStatsUpdated.raise_Event(this, args);
        }
    }

    public class PerfStatsUpdatedEventSource
    {
        private PerfStatsUpdatedEventHandler m_delegate;

        public event PerfStatsUpdatedEventHandler Event
        {
            add { m_delegate = (PerfStatsUpdatedEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (PerfStatsUpdatedEventHandler)Delegate.Remove(m_delegate, value); }
        }

        [SpecialName]
        public void raise_Event(StatsHandler a1, PerfStatsUpdatedEventArgs a0)
        {
            if (m_delegate != null)
            {
                m_delegate.Invoke(a1, a0);
            }
        }
    }

    // Summary:
    //     One allocator's memory statistics, copied from the native entry when the stats arrive.
    internal class MemoryNode : IMemoryNode
    {
        private string _Name;
        private long _MemAllocated;
        private long _MemAvailable;
        private long _MemInUse;
        private long _MemLargestBlock;
        private long _MemPeakInUse;
        private long _MemTotalAvailable;

        internal unsafe MemoryNode(StatsHandler handler, hkMemorySystem.MemoryStatistics.Entry* entry)
        {
            _Name = entry->m_allocatorName.cString();
            _MemAllocated = entry->m_allocated;
            _MemAvailable = entry->m_available;
            _MemInUse = entry->m_inUse;
            _MemLargestBlock = entry->m_largestBlock;
            _MemPeakInUse = entry->m_peakInUse;
            _MemTotalAvailable = entry->m_totalAvailable;
        }

        public virtual string Name { get { return _Name; } }
        public virtual long MemAllocated { get { return _MemAllocated; } }
        public virtual long MemAvailable { get { return _MemAvailable; } }
        public virtual long MemInUse { get { return _MemInUse; } }
        public virtual long MemLargestBlock { get { return _MemLargestBlock; } }
        public virtual long MemPeakInUse { get { return _MemPeakInUse; } }
        public virtual long MemTotalAvailable { get { return _MemTotalAvailable; } }
    }
}
