/*
 * Wraps a native VDB client for managed code. Client creates the native client; most handlers and
 * the render surface are built over that same native pointer the first time their property is
 * read. Client, ObjectHandler and StatsHandler each allocate a small-block slot whose first eight
 * bytes hold a SignalerTarget handle to themselves. Native callbacks such as
 * StatsHandler.OnMemStatsReceived and Module1.RaiseCanTweakObjectsChanged read that handle back
 * through GetWeakTarget to reach the managed object and raise its event source. Dispose, or the
 * finalizer, disconnects and frees the client's and the object handler's slots before dropping the
 * native client's reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    // Summary:
    //     Information about a connection of the client: a file or a network peer.
    public sealed class ConnectionInfo
    {
        /// <summary>
        /// Module1.ReadConnectionInfo fills this: ConnectionType.None when the native connection
        /// pointer is null, otherwise the native m_type cast across.
        /// </summary>
        public ConnectionType Type { get { return _Type; } }
        internal ConnectionType _Type;

        /// <summary>
        /// Decoded from the native UTF-8 name by hkMemHeap.FromUtf8, or null when there is no
        /// native connection.
        /// </summary>
        public string Name { get { return _Name; } }
        internal string _Name;
    }

    // Summary:
    //     This class is used to raise the Connecting, Connected, Disconnecting and Disconnected events.
    public class ConnectionEventSource
    {
        /// <summary>
        /// The combined invocation list; null means no subscribers, which raise_Event checks before
        /// invoking.
        /// </summary>
        private ConnectionEventHandler m_delegate;

        public event ConnectionEventHandler Event
        {
            // Delegate.Combine with a null current list just returns the new handler, so the first
            // subscription needs no special case; removing a handler that was never added leaves
            // the list unchanged, and removing the last one sets it back to null.
            add { m_delegate = (ConnectionEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (ConnectionEventHandler)Delegate.Remove(m_delegate, value); }
        }

        /// <summary>
        /// SpecialName marks this as the event's raise method, but it is still an ordinary public
        /// method, so any caller holding the source can fire the event. Handlers run synchronously
        /// in subscription order on the raising thread, and an exception from one stops the rest.
        /// </summary>
        [SpecialName]
        public void raise_Event(Client client, ConnectionInfo connectionInfo)
        {
            if (m_delegate != null)
            {
                m_delegate.Invoke(client, connectionInfo);
            }
        }
    }

    // Summary:
    //     The VDB client. It owns the native client, raises the connection events (the native client
    //     signals them through Module1.RaiseConnecting/RaiseConnected/RaiseDisconnecting/RaiseDisconnected)
    //     and creates each handler and the render surface from its native client when first asked for it.
    public sealed class Client : IDisposable
    {
        /// <summary>
        /// All four sources are created in the constructor before the native signals are connected,
        /// so none of them is null when those signals can arrive.
        /// </summary>
        public readonly ConnectionEventSource Connecting;
        public readonly ConnectionEventSource Connected;
        public readonly ConnectionEventSource Disconnecting;
        public readonly ConnectionEventSource Disconnected;

        /// <summary>
        /// The native client this object owns; Dispose drops its reference but does not clear the
        /// pointer, so it must not be used after disposal.
        /// </summary>
        internal unsafe hkVdbClient* m_client;
        /// <summary>
        /// Small-block slot whose first eight bytes hold this client's SignalerTarget handle; it is
        /// the context passed with all four connection callbacks, and its being non-null is what
        /// marks the client as not yet disposed.
        /// </summary>
        internal unsafe ClientSignaler* m_signaler;

        /// <summary>
        /// Each of these starts null, is built on the first read of its property, and is then
        /// reused for the client's lifetime.
        /// </summary>
        private ObjectHandler m_objectHandler;
        private TextHandler m_textHandler;
        private FileHandler m_fileHandler;
        private CustomHandler m_customHandler;
        private CustomPatchReportHandler m_customPatchReportHandler;
        private PlaybackHandler m_playbackHandler;
        private ProcessHandler m_processHandler;
        private SetupHandler m_setupHandler;
        private DisplayHandler m_displayHandler;
        private StatsHandler m_statsHandler;
        private RenderSurface m_renderSurface;

        public unsafe Client()
        {
            Connecting = new ConnectionEventSource();
            Connected = new ConnectionEventSource();
            Disconnecting = new ConnectionEventSource();
            Disconnected = new ConnectionEventSource();
            // The native client has to exist first because the signals below are connected on it.
            m_client = hkVdbClient.create();
            // Sized with sizeof(ClientSignaler), the same size Dispose later passes to
            // hkMemSmallBlockFree.
            m_signaler = (ClientSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(ClientSignaler));
            *(long*)m_signaler = SignalerTarget.Alloc(this);
            // The handle was written into the signaler just above, so by the time any of the four
            // raise functions can receive the signaler it already leads back to this client.
            m_client->connectConnectionSignals(&Module1.RaiseConnecting, &Module1.RaiseConnected, &Module1.RaiseDisconnecting, &Module1.RaiseDisconnected, m_signaler);
        }

        /// <summary>
        /// Runs only when Dispose() was never called, since that suppresses finalization; it takes
        /// the same release path, so an undisposed client still gives back its signaler and native
        /// reference.
        /// </summary>
        ~Client()
        {
            Dispose(false);
        }

        public unsafe ObjectHandler ObjectHandler { get { return m_objectHandler ?? (m_objectHandler = new ObjectHandler(m_client)); } }
        public unsafe TextHandler TextHandler { get { return m_textHandler ?? (m_textHandler = new TextHandler(m_client)); } }
        public unsafe FileHandler FileHandler { get { return m_fileHandler ?? (m_fileHandler = new FileHandler(m_client)); } }
        public unsafe CustomHandler CustomHandler { get { return m_customHandler ?? (m_customHandler = new CustomHandler(m_client)); } }
        public unsafe CustomPatchReportHandler CustomPatchReportHandler { get { return m_customPatchReportHandler ?? (m_customPatchReportHandler = new CustomPatchReportHandler(m_client)); } }
        public unsafe PlaybackHandler PlaybackHandler { get { return m_playbackHandler ?? (m_playbackHandler = new PlaybackHandler(m_client)); } }
        /// <summary>
        /// Reading ProcessHandler or SetupHandler also builds ObjectHandler if it does not exist
        /// yet, because each is given the ObjectHandler property; they therefore share the one
        /// object handler whose signaler Dispose frees.
        /// </summary>
        public unsafe ProcessHandler ProcessHandler { get { return m_processHandler ?? (m_processHandler = new ProcessHandler(m_client, ObjectHandler)); } }
        public unsafe SetupHandler SetupHandler { get { return m_setupHandler ?? (m_setupHandler = new SetupHandler(m_client, ObjectHandler)); } }
        /// <summary>
        /// Purely managed: it takes no native client, and its event sources exist as soon as it is
        /// constructed.
        /// </summary>
        public DisplayHandler DisplayHandler { get { return m_displayHandler ?? (m_displayHandler = new DisplayHandler()); } }
        public unsafe StatsHandler StatsHandler { get { return m_statsHandler ?? (m_statsHandler = new StatsHandler(m_client)); } }

        // Summary:
        //     The render surface, connected to the graphics plugin made for it and told when the display
        //     options are set.
        public unsafe RenderSurface RenderSurface
        {
            get
            {
                // Only the first read builds the surface, creates its graphics plugin and command
                // signals, and subscribes it to DisplayOptionsSet; later reads skip all three, so
                // the surface is subscribed once.
                if (m_renderSurface == null)
                {
                    m_renderSurface = new RenderSurface(m_client);
                    m_renderSurface.InitializeHkgRenderSurface((hkgVdbPlugin*)hkgVdbPluginParts.create(), hkMemHeap.New<hkVdbCmdSignals>());
                    // Going through the DisplayHandler property creates the display handler here
                    // if nothing has read it yet.
                    DisplayHandler.DisplayOptionsSet.Event += m_renderSurface.OnDisplayOptionsSet;
                }
                return m_renderSurface;
            }
        }

        private unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // m_signaler doubles as the disposed flag: it is set to null inside this block, so a
            // second Dispose, or the finalizer after an explicit Dispose, does nothing.
            if (m_signaler != null)
            {
                // Disconnecting first means no raise function can receive the signaler while its
                // handle and memory are freed below.
                m_client->disconnectConnectionSignals(m_signaler);
                // The object handler's slot is connected on this same native client, so it is
                // disconnected and freed while the client still holds its reference.
                if (m_objectHandler != null) m_objectHandler.Free(m_client);
                // Frees the handle stored in the signaler's first eight bytes before the memory
                // that holds it is returned.
                SignalerTarget.Free(ref *(long*)m_signaler);
                NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(ClientSignaler));
                m_signaler = null;
                // Dropping the native reference comes last because every step above still calls
                // through m_client.
                m_client->removeReference();
            }
        }

        public void Dispose()
        {
            // The release has already happened, so the finalizer is suppressed to keep it from
            // running later.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    // Summary:
    //     Dispatches object events; tells the process and setup handlers when objects can be tweaked.
    public sealed class ObjectHandler
    {
        /// <summary>
        /// Raised from RaiseCanTweakObjectsChanged, which Module1 calls when the native side
        /// reports the state; with no subscriber nothing is called.
        /// </summary>
        public event CanTweakObjectsChangedEventHandler OnCanTweakObjectsChanged;

        // The native client's connection signal reaches it through its signaler (Module1.OnObjectHandlerConnection).
        internal unsafe ObjectHandlerSignaler* m_signaler;

        internal unsafe ObjectHandler(hkVdbClient* client)
        {
            // Same handle pattern as Client: the first eight bytes of a small-block signaler hold
            // this handler's SignalerTarget handle, which Module1.RaiseCanTweakObjectsChanged
            // reads back through GetWeakTarget.
            m_signaler = (ObjectHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(ObjectHandlerSignaler));
            *(long*)m_signaler = SignalerTarget.Alloc(this);
            // Only the connected slot, the second of the four, gets a callback; the connecting,
            // disconnecting and disconnected slots are passed null.
            client->connectConnectionSignals(null, &Module1.OnObjectHandlerConnection, null, null, m_signaler);
        }

        // The client frees the signaler when it is disposed.
        internal unsafe void Free(hkVdbClient* client)
        {
            // Reverse of the constructor: disconnect, free the handle, return the memory, then
            // clear the pointer. Client.Dispose calls it at most once, inside its m_signaler
            // guard.
            client->disconnectConnectionSignals(m_signaler);
            SignalerTarget.Free(ref *(long*)m_signaler);
            NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(ObjectHandlerSignaler));
            m_signaler = null;
        }

        internal void RaiseCanTweakObjectsChanged(bool canTweakObjects)
        {
            // canTweakObjects reaches subscribers as given; Module1 derives it from a native long,
            // where any non-zero value counts as true.
            if (OnCanTweakObjectsChanged != null)
            {
                OnCanTweakObjectsChanged(this, canTweakObjects);
            }
        }
    }

    // Summary:
    //     Dispatches display events: the server's display options and its cameras.
    public sealed class DisplayHandler
    {
        /// <summary>
        /// Both sources exist from construction, so subscribers can attach before any display data
        /// arrives; Client.RenderSurface subscribes to DisplayOptionsSet when it is first read.
        /// </summary>
        public readonly DisplayOptionsSetEventSource DisplayOptionsSet = new DisplayOptionsSetEventSource();
        public readonly CameraEventSource Camera = new CameraEventSource();
    }

    public class DisplayOptionsSetEventSource
    {
        private DisplayOptionsSetEventHandler m_delegate;

        public event DisplayOptionsSetEventHandler Event
        {
            add { m_delegate = (DisplayOptionsSetEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (DisplayOptionsSetEventHandler)Delegate.Remove(m_delegate, value); }
        }

        /// <summary>
        /// Same null-guarded raise as ConnectionEventSource, with the display handler passed as
        /// sender.
        /// </summary>
        [SpecialName]
        public void raise_Event(DisplayHandler handler, DisplayOptionsSetEventArgs args)
        {
            if (m_delegate != null)
            {
                m_delegate.Invoke(handler, args);
            }
        }
    }

    public class CameraEventSource
    {
        private CameraEventHandler m_delegate;

        public event CameraEventHandler Event
        {
            add { m_delegate = (CameraEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (CameraEventHandler)Delegate.Remove(m_delegate, value); }
        }

        /// <summary>
        /// Same pattern again: does nothing without a subscriber, otherwise invokes the whole list
        /// synchronously.
        /// </summary>
        [SpecialName]
        public void raise_Event(DisplayHandler handler, CameraEventArgs args)
        {
            if (m_delegate != null)
            {
                m_delegate.Invoke(handler, args);
            }
        }
    }

    // Summary:
    //     Dispatches statistics events. Timer node state changes come back from TimerNodeStateStorage;
    //     memory statistics come from the native stats handler, which signals each one it receives.
    public sealed class StatsHandler
    {
        /// <summary>
        /// Perf updates come from OnTimerNodesCleared and OnTimerNodeChanged; memory updates come
        /// from the native callback OnMemStatsReceived.
        /// </summary>
        public readonly PerfStatsUpdatedEventSource PerfStatsUpdated = new PerfStatsUpdatedEventSource();
        public readonly MemStatsUpdatedEventSource MemStatsUpdated = new MemStatsUpdatedEventSource();

        // The native stats handler's slot holds this handler weakly (the NativeRecord34 layout).
        private unsafe long* m_receiver;

        internal unsafe StatsHandler(hkVdbClient* client)
        {
            // A single long of small-block memory holds the SignalerTarget handle; its address is
            // the context the native stats handler hands back to OnMemStatsReceived.
            m_receiver = (long*)NativeCalls.hkMemSmallBlockAlloc(sizeof(long));
            *m_receiver = SignalerTarget.Alloc(this);
            // The native client's own stats handler, reached through its m_statsHandler field, is
            // the source of the memory statistics.
            client->m_statsHandler->connectMemStatsReceived(&OnMemStatsReceived, m_receiver);
        }

        /// <summary>
        /// Static because native code calls it through a function pointer; it recovers the handler
        /// from the receiver's handle, and when that handle's Target is null or not a StatsHandler
        /// the stats are dropped and no event is raised.
        /// </summary>
        private static unsafe void OnMemStatsReceived(void* receiver, hkVdbMemStats* stats)
        {
            StatsHandler target = Module1.GetWeakTarget((NativeRecord34*)receiver).Target as StatsHandler;
            if (target != null)
            {
                var args = new MemStatsUpdatedEventArgs();
                // The args are filled completely before the event is raised, so subscribers never
                // see a half-filled update.
                Module1.FillMemoryChildren(target, args, stats);
                target.MemStatsUpdated.raise_Event(target, args);
            }
        }

        /// <summary>
        /// Only the type is set and the node keeps its default, whereas OnTimerNodeChanged also
        /// supplies the node.
        /// </summary>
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

        /// <summary>
        /// Runs subscribers on the thread that called OnTimerNodesCleared or OnTimerNodeChanged.
        /// </summary>
        [SpecialName]
        public void raise_Event(StatsHandler handler, PerfStatsUpdatedEventArgs args)
        {
            if (m_delegate != null)
            {
                m_delegate.Invoke(handler, args);
            }
        }
    }

    public class MemStatsUpdatedEventSource
    {
        private MemStatsUpdatedEventHandler m_delegate;

        public event MemStatsUpdatedEventHandler Event
        {
            add { m_delegate = (MemStatsUpdatedEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (MemStatsUpdatedEventHandler)Delegate.Remove(m_delegate, value); }
        }

        /// <summary>
        /// Runs subscribers on the thread from which the native stats handler called
        /// OnMemStatsReceived.
        /// </summary>
        [SpecialName]
        public void raise_Event(StatsHandler handler, MemStatsUpdatedEventArgs args)
        {
            if (m_delegate != null)
            {
                m_delegate.Invoke(handler, args);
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

        /// <summary>
        /// Every value is copied out of the native entry here, so the node never reads that entry
        /// again after construction.
        /// </summary>
        internal unsafe MemoryNode(StatsHandler handler, hkMemorySystem.MemoryStatistics.Entry* entry)
        {
            // cString yields the allocator name as a string at this point, so the name is a copy
            // as well.
            _Name = entry->m_allocatorName.cString();
            _MemAllocated = entry->m_allocated;
            _MemAvailable = entry->m_available;
            _MemInUse = entry->m_inUse;
            _MemLargestBlock = entry->m_largestBlock;
            _MemPeakInUse = entry->m_peakInUse;
            _MemTotalAvailable = entry->m_totalAvailable;
        }

        /// <summary>
        /// Virtual getters over the copied fields; none of them touches native memory.
        /// </summary>
        public virtual string Name { get { return _Name; } }
        public virtual long MemAllocated { get { return _MemAllocated; } }
        public virtual long MemAvailable { get { return _MemAvailable; } }
        public virtual long MemInUse { get { return _MemInUse; } }
        public virtual long MemLargestBlock { get { return _MemLargestBlock; } }
        public virtual long MemPeakInUse { get { return _MemPeakInUse; } }
        public virtual long MemTotalAvailable { get { return _MemTotalAvailable; } }
    }
}
