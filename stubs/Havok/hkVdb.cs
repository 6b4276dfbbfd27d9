// Stand-in for the native Havok VDB client library (hkVdbClient and its handlers, connections, command
// signals, memory stats, the tweaker, the default error filter and the deprecated stats tree with its
// hkMonitorStreamAnalyzer nodes). Plain structs on the native heap; only what a line of 018_dist calls.
using System;
using unsafe ConnectionSlot = delegate*<void*, hkVdbClient*, hkVdbConnectionUse.Enum, hkVdbConnection*, void>;
using unsafe ConnectionRequestSlot = delegate*<void*, hkVdbClient*, hkVdbConnectionUse.Enum, hkVdbConnection*, hkVdbSignalResult*, void>;

public static class hkVdbConnectionUse
{
    public enum Enum { APPLICATION, USE_REMOTE }
}

public static class hkVdbError
{
    /// <summary>VDB error types; 018_dist passes the numbers through.</summary>
    public enum Enum { }
}

/// <summary>A connection: its kind (0 none, 1 file, 2 network), its name, and its messenger once connected.</summary>
public unsafe struct hkVdbConnection
{
    public int m_type;
    public sbyte* m_name;
    public void* m_messenger;
}

public struct hkVdbSignalResult { public int m_result; }

/// <summary>The client's command signals; plugins' signals are activated on it.</summary>
public unsafe struct hkVdbCmdSignals
{
    public int m_numActive;
    public void activate(void* signals) { if (signals != null) m_numActive++; }
    public void deactivate(void* signals) { if (signals != null) m_numActive--; }
}

public struct hkVdbCmdBlock { public long m_data; }
public struct hkVdbClientInfo { public long m_data; }

public struct hkVdbTextHandler { public int m_referenceCount; public void addReference() { m_referenceCount++; } public void removeReference() { m_referenceCount--; } }
public struct hkVdbFileHandler { public int m_referenceCount; public void addReference() { m_referenceCount++; } public void removeReference() { m_referenceCount--; } }
public struct hkVdbCustomPatchReportHandler { public int m_referenceCount; public void addReference() { m_referenceCount++; } public void removeReference() { m_referenceCount--; } }
public struct hkVdbCustomHandler { public int m_referenceCount; }
public struct hkVdbProcessHandler { public int m_referenceCount; }
public struct hkVdbSetupHandler { public int m_referenceCount; }

/// <summary>The stats handler: signals each memory statistics it receives to the one slot connected to it.</summary>
public unsafe struct hkVdbStatsHandler
{
    public int m_referenceCount;
    public delegate*<void*, hkVdbMemStats*, void> m_memStatsReceived;
    public void* m_memStatsReceiver;

    public void connectMemStatsReceived(delegate*<void*, hkVdbMemStats*, void> slot, void* receiver) { m_memStatsReceived = slot; m_memStatsReceiver = receiver; }

    /// <summary>What the client does when a server's memory statistics arrive.</summary>
    public void receiveMemStats(hkVdbMemStats* stats) { if (m_memStatsReceived != null) m_memStatsReceived(m_memStatsReceiver, stats); }
}
public struct hkVdbProgressReporter { public int m_referenceCount; }

/// <summary>Every display category is enabled.</summary>
public struct hkVdbDisplayHandler
{
    public int m_referenceCount;
    public bool isCategoryEnabled(int id) => true;
}

public struct hkVdbPlaybackHandler
{
    public int m_referenceCount;
    public long m_currentFrame;
    public void addReference() { m_referenceCount++; }
    public void removeReference() { m_referenceCount--; }
    public long getCurrentFrame() => m_currentFrame;
    public void setCurrentFrame(long frame) { m_currentFrame = frame; }
}

/// <summary>A received frame; m_missingData != 0 while part of it is still to come.</summary>
public struct hkVdbFrame
{
    public long m_frameNumber;
    public int m_missingData;
}

public unsafe struct hkVdbFrameHandler
{
    public hkVdbCustomPatchReportHandler* m_customPatchReportHandler;
    public hkVdbFrame* m_frames;
    public int m_numFrames;

    public hkVdbCustomPatchReportHandler* getCustomPatchReportHandler() => m_customPatchReportHandler;

    public hkVdbFrame* getFrame(long frameNumber)
    {
        for (int i = 0; i < m_numFrames; i++)
            if (m_frames[i].m_frameNumber == frameNumber) return &m_frames[i];
        return null;
    }
}

public unsafe struct hkVdbTimelineHandler
{
    public hkVdbFileHandler* m_fileHandler;
    public hkVdbTextHandler* m_textHandler;
    public hkVdbFileHandler* getFileHandler() => m_fileHandler;
    public hkVdbTextHandler* getTextHandler() => m_textHandler;
}

/// <summary>A native signal: each slot connected to it, with its receiver, in the order they connected.</summary>
public unsafe struct hkVdbSignal
{
    public struct Subscriber { public void* m_slot; public void* m_receiver; public Subscriber* m_next; }
    public Subscriber* m_first;

    public void subscribe(void* slot, void* receiver)
    {
        if (slot == null) return;
        Subscriber* added = hkMemHeap.New<Subscriber>();
        added->m_slot = slot; added->m_receiver = receiver;
        if (m_first == null) { m_first = added; return; }
        Subscriber* last = m_first;
        while (last->m_next != null) last = last->m_next;
        last->m_next = added;
    }

    public void unsubscribe(void* receiver)
    {
        Subscriber* previous = null;
        for (Subscriber* s = m_first, next; s != null; s = next)
        {
            next = s->m_next;
            if (s->m_receiver != receiver) { previous = s; continue; }
            if (previous == null) m_first = next; else previous->m_next = next;
            hkMemHeap.free(s, sizeof(Subscriber));
        }
    }
}

/// <summary>The native client: owns every native handler and its connections, and signals their changes.</summary>
public unsafe struct hkVdbClient
{
    public int m_referenceCount;
    public hkVdbFrameHandler* m_frameHandler;
    public hkVdbTimelineHandler* m_timelineHandler;
    public hkVdbPlaybackHandler* m_playbackHandler;
    public hkVdbProcessHandler* m_processHandler;
    public hkVdbSetupHandler* m_setupHandler;
    public hkVdbStatsHandler* m_statsHandler;
    public hkVdbCustomHandler* m_customHandler;
    public hkVdbDisplayHandler* m_displayHandler;
    public hkVdbCmdSignals* m_signals;

    public hkVdbConnection* m_applicationConnection, m_remoteConnection;
    public hkVdbSignal m_connecting, m_connected, m_disconnecting, m_disconnected;

    public void addReference() { m_referenceCount++; }
    public void removeReference() { m_referenceCount--; }

    public hkVdbConnection* getConnection(hkVdbConnectionUse.Enum use) => use == hkVdbConnectionUse.Enum.APPLICATION ? m_applicationConnection : m_remoteConnection;

    /// <summary>Subscribes a receiver (of any type, as a C++ slot) to the connection signals it gives a slot for.</summary>
    public void connectConnectionSignals<T>(delegate*<T*, hkVdbClient*, hkVdbConnectionUse.Enum, hkVdbConnection*, hkVdbSignalResult*, void> connecting,
        delegate*<T*, hkVdbClient*, hkVdbConnectionUse.Enum, hkVdbConnection*, void> connected,
        delegate*<T*, hkVdbClient*, hkVdbConnectionUse.Enum, hkVdbConnection*, hkVdbSignalResult*, void> disconnecting,
        delegate*<T*, hkVdbClient*, hkVdbConnectionUse.Enum, hkVdbConnection*, void> disconnected, T* receiver) where T : unmanaged
    {
        m_connecting.subscribe(connecting, receiver); m_connected.subscribe(connected, receiver);
        m_disconnecting.subscribe(disconnecting, receiver); m_disconnected.subscribe(disconnected, receiver);
    }

    /// <summary>Unsubscribes the receiver from the four connection signals.</summary>
    public void disconnectConnectionSignals(void* receiver)
    {
        m_connecting.unsubscribe(receiver); m_connected.unsubscribe(receiver);
        m_disconnecting.unsubscribe(receiver); m_disconnected.unsubscribe(receiver);
    }

    /// <summary>What the client does when the connection for that use is opened (a file or a server) or, given null, closed: it signals before and after.</summary>
    public void connect(hkVdbConnectionUse.Enum use, hkVdbConnection* connection)
    {
        fixed (hkVdbClient* self = &this)
        {
            hkVdbConnection* old = getConnection(use);
            hkVdbSignalResult result = default;
            if (old != null) signal(&self->m_disconnecting, self, use, old, &result);
            if (connection != null) signal(&self->m_connecting, self, use, connection, &result);
            if (use == hkVdbConnectionUse.Enum.APPLICATION) m_applicationConnection = connection; else m_remoteConnection = connection;
            if (old != null) signal(&self->m_disconnected, self, use, old, null);
            if (connection != null) signal(&self->m_connected, self, use, connection, null);
        }
    }

    // Calls each slot of the signal; a request signal's slots (connecting, disconnecting) also get the result. A slot may unsubscribe.
    private static void signal(hkVdbSignal* signal, hkVdbClient* self, hkVdbConnectionUse.Enum use, hkVdbConnection* connection, hkVdbSignalResult* result)
    {
        for (hkVdbSignal.Subscriber* s = signal->m_first, next; s != null; s = next)
        {
            next = s->m_next;
            if (result != null) ((ConnectionRequestSlot)s->m_slot)(s->m_receiver, self, use, connection, result);
            else ((ConnectionSlot)s->m_slot)(s->m_receiver, self, use, connection);
        }
    }

    /// <summary>A client with all its handlers, not yet connected.</summary>
    public static hkVdbClient* create()
    {
        hkVdbClient* c = hkMemHeap.New<hkVdbClient>();
        c->m_referenceCount = 1;
        c->m_frameHandler = hkMemHeap.New<hkVdbFrameHandler>();
        c->m_frameHandler->m_customPatchReportHandler = hkMemHeap.New<hkVdbCustomPatchReportHandler>();
        c->m_timelineHandler = hkMemHeap.New<hkVdbTimelineHandler>();
        c->m_timelineHandler->m_fileHandler = hkMemHeap.New<hkVdbFileHandler>();
        c->m_timelineHandler->m_textHandler = hkMemHeap.New<hkVdbTextHandler>();
        c->m_playbackHandler = hkMemHeap.New<hkVdbPlaybackHandler>();
        c->m_processHandler = hkMemHeap.New<hkVdbProcessHandler>();
        c->m_setupHandler = hkMemHeap.New<hkVdbSetupHandler>();
        c->m_statsHandler = hkMemHeap.New<hkVdbStatsHandler>();
        c->m_customHandler = hkMemHeap.New<hkVdbCustomHandler>();
        c->m_displayHandler = hkMemHeap.New<hkVdbDisplayHandler>();
        c->m_signals = hkMemHeap.New<hkVdbCmdSignals>();
        return c;
    }
}

/// <summary>Memory statistics: an hkArray of allocator entries.</summary>
public unsafe struct hkVdbMemStats
{
    public hkMemorySystem.MemoryStatistics.Entry* m_data;
    public int m_size;
    public int m_capacityAndFlags;

    public static hkVdbMemStats* create(params (string name, long allocated, long inUse, long peakInUse, long available, long totalAvailable, long largestBlock)[] entries)
    {
        hkVdbMemStats* s = hkMemHeap.New<hkVdbMemStats>();
        s->m_data = (hkMemorySystem.MemoryStatistics.Entry*)hkMemHeap.alloc(Math.Max(1, entries.Length) * sizeof(hkMemorySystem.MemoryStatistics.Entry));
        s->m_size = s->m_capacityAndFlags = entries.Length;
        for (int i = 0; i < entries.Length; i++)
        {
            hkMemorySystem.MemoryStatistics.Entry* e = &s->m_data[i];
            e->m_allocatorName.m_stringAndFlag = hkMemHeap.Utf8(entries[i].name);
            e->m_allocated = entries[i].allocated;
            e->m_inUse = entries[i].inUse;
            e->m_peakInUse = entries[i].peakInUse;
            e->m_available = entries[i].available;
            e->m_totalAvailable = entries[i].totalAvailable;
            e->m_largestBlock = entries[i].largestBlock;
        }
        return s;
    }
}

/// <summary>The default error filter: every type and id is enabled until it is disabled.</summary>
public unsafe struct hkVdbDefaultErrorFilter
{
    private const int Capacity = 256;
    private fixed int m_disabledTypes[Capacity];
    private int m_numDisabledTypes;
    private fixed uint m_disabledIds[Capacity];
    private int m_numDisabledIds;

    private static hkVdbDefaultErrorFilter* s_instance;

    public static hkVdbDefaultErrorFilter* getInstance()
    {
        if (s_instance == null) s_instance = hkMemHeap.New<hkVdbDefaultErrorFilter>();
        return s_instance;
    }

    public bool isEnabled(hkVdbError.Enum type)
    {
        for (int i = 0; i < m_numDisabledTypes; i++) if (m_disabledTypes[i] == (int)type) return false;
        return true;
    }

    public void setEnabled(hkVdbError.Enum type, bool enabled)
    {
        for (int i = 0; i < m_numDisabledTypes; i++)
        {
            if (m_disabledTypes[i] != (int)type) continue;
            if (enabled) m_disabledTypes[i] = m_disabledTypes[--m_numDisabledTypes];
            return;
        }
        if (!enabled && m_numDisabledTypes < Capacity) m_disabledTypes[m_numDisabledTypes++] = (int)type;
    }

    public bool isEnabled(uint id)
    {
        for (int i = 0; i < m_numDisabledIds; i++) if (m_disabledIds[i] == id) return false;
        return true;
    }

    public void setEnabled(uint id, bool enabled)
    {
        for (int i = 0; i < m_numDisabledIds; i++)
        {
            if (m_disabledIds[i] != id) continue;
            if (enabled) m_disabledIds[i] = m_disabledIds[--m_numDisabledIds];
            return;
        }
        if (!enabled && m_numDisabledIds < Capacity) m_disabledIds[m_numDisabledIds++] = id;
    }
}

public static class hkMonitorStreamAnalyzer
{
    /// <summary>A timer node: name, type, parent, children, and one value/count per thread.</summary>
    public unsafe struct Node
    {
        public sbyte* m_name;
        public int m_type;
        public Node* m_parent;
        public Node** m_children;
        public int m_numChildren;
        public float* m_value;
        public uint* m_count;
        public int m_numThreads;

        public static float getTimeSumOverAllFrames(Node* n)
        {
            float sum = 0.0f;
            for (int i = 0; i < n->m_numThreads; i++) sum += n->m_value[i];
            return sum;
        }

        public static uint getCountSumOverAllFrames(Node* n)
        {
            uint sum = 0u;
            for (int i = 0; i < n->m_numThreads; i++) sum += n->m_count[i];
            return sum;
        }
    }
}

/// <summary>A referenced stats tree holding its root node.</summary>
public unsafe struct hkVdbStatsDeprecatedTree
{
    public int m_referenceCount;
    public hkMonitorStreamAnalyzer.Node* m_root;

    public static hkMonitorStreamAnalyzer.Node* getRootNode(hkVdbStatsDeprecatedTree* t) => t != null ? t->m_root : null;
}

/// <summary>The object tweaker: hands out a live reflected object for an id until that object goes away.</summary>
public unsafe struct hkVdbTweaker
{
    public uint m_frame;
    public int m_numObjects;
    public ulong* m_ids;
    public hkReflect.RecordVar** m_objects;

    public static hkReflect.RecordVar* getObject(hkVdbTweaker* t, ulong id)
    {
        for (int i = 0; i < t->m_numObjects; i++) if (t->m_ids[i] == id) return t->m_objects[i];
        return null;
    }
}
