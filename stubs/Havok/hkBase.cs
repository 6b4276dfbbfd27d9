// Stand-in for Havok's native base library (hkBase): memory, reference counting, strings, clock,
// and the reporter/version types that 018_dist's decompiled C++/CLI code names. Plain managed code over
// unmanaged memory; only what a line of 018_dist calls.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>Native heap: zeroed unmanaged blocks (hkMemoryRouter / hkMemSmallBlock* / operator new stand-in).</summary>
public static unsafe class hkMemHeap
{
    public static void* alloc(long size)
    {
        IntPtr p = Marshal.AllocHGlobal(new IntPtr(size));
        byte* b = (byte*)p;
        for (long i = 0; i < size; i++) b[i] = 0;
        return (void*)p;
    }

    public static void free(void* p, long size)
    {
        if (p != null) Marshal.FreeHGlobal(new IntPtr(p));
    }

    public static T* New<T>() where T : unmanaged => (T*)alloc(sizeof(T));

    /// <summary>A NUL-terminated UTF-8 copy of <paramref name="s"/> on the native heap (null for null).</summary>
    public static sbyte* Utf8(string s)
    {
        if (s == null) return null;
        byte[] bytes = Encoding.UTF8.GetBytes(s);
        byte* p = (byte*)alloc(bytes.Length + 1);
        Marshal.Copy(bytes, 0, new IntPtr(p), bytes.Length);
        return (sbyte*)p;
    }

    public static string FromUtf8(sbyte* s)
    {
        if (s == null) return null;
        int n = 0;
        while (s[n] != 0) n++;
        return Encoding.UTF8.GetString((byte*)s, n);
    }
}

/// <summary>Every referenced native object starts with its reference count.</summary>
public unsafe struct hkReferencedObject
{
    public int m_referenceCount;

    public static void referenceNoCheck(hkReferencedObject* o) { if (o != null) o->m_referenceCount++; }
    public static void removeReferenceNoCheck(hkReferencedObject* o) { if (o != null) o->m_referenceCount--; }
}

public static class hkUntracked
{
    public static void markThreadAsNotLeakingUntrackedMemory() { }
}

/// <summary>An owned UTF-8 string pointer (8 bytes).</summary>
public unsafe struct hkStringPtr
{
    public sbyte* m_stringAndFlag;

    public static hkStringPtr* __ctor(hkStringPtr* self, sbyte* s) => __ctor(self, s, -1);

    public static hkStringPtr* __ctor(hkStringPtr* self, sbyte* s, int len)
    {
        string str = hkMemHeap.FromUtf8(s);
        if (str != null && len >= 0 && len < str.Length) str = str.Substring(0, len);
        self->m_stringAndFlag = hkMemHeap.Utf8(str);
        return self;
    }

    public static void __dtor(hkStringPtr* self)
    {
        hkMemHeap.free(self->m_stringAndFlag, 0);
        self->m_stringAndFlag = null;
    }

    /// <summary>Destroys the string; with (flags &amp; 1) frees the 8-byte holder too.</summary>
    public static void cleanupLoadedObject(hkStringPtr* self, uint flags)
    {
        __dtor(self);
        if ((flags & 1u) != 0u) hkMemHeap.free(self, 8);
    }

    public string cString() { fixed (hkStringPtr* p = &this) return hkMemHeap.FromUtf8(p->m_stringAndFlag); }
}

public static class hkUtf8
{
    public struct Utf8FromWide { public long m_data; }
}

public static class hkLog
{
    public struct Output { public long m_data; }
}

public struct hkDefaultError { public long m_data; }

public static class hkVersionReporter
{
    public struct PlatformInfo { public long m_data; }
}

public static class hkVisualDebuggerReporter
{
    public struct ErrorReporter { public long m_data; }
    public struct LogReporter { public long m_data; }
}

public static class hkMemorySystem
{
    public struct MemoryStatistics
    {
        /// <summary>One allocator's statistics (56 bytes: name + six counters).</summary>
        public struct Entry
        {
            public hkStringPtr m_allocatorName;
            public long m_allocated;
            public long m_inUse;
            public long m_peakInUse;
            public long m_available;
            public long m_totalAvailable;
            public long m_largestBlock;
        }
    }
}

public unsafe struct hkVector4f
{
    public fixed float m_quad[4];
}

/// <summary>Rotation (three column vectors) then translation: 64 bytes.</summary>
public struct hkTransformf
{
    public hkVector4f m_col0;
    public hkVector4f m_col1;
    public hkVector4f m_col2;
    public hkVector4f m_translation;
}

/// <summary>The system clock: real ticks.</summary>
public static class hkSystemClock
{
    public static ulong getTickCounter() => (ulong)Stopwatch.GetTimestamp();
    public static ulong getTicksPerSecond() => (ulong)Stopwatch.Frequency;
}

/// <summary>The process-wide stopwatch the client starts while it renders.</summary>
public unsafe struct hkStopwatch
{
    public long m_ticksAtStart;
    public long m_ticksTotal;
    public int m_running;

    private static hkStopwatch* s_instance;

    public static hkStopwatch* singletonInstance()
    {
        if (s_instance == null) s_instance = hkMemHeap.New<hkStopwatch>();
        return s_instance;
    }

    public void start() { if (m_running == 0) { m_ticksAtStart = Stopwatch.GetTimestamp(); m_running = 1; } }
    public void stop() { if (m_running != 0) { m_ticksTotal += Stopwatch.GetTimestamp() - m_ticksAtStart; m_running = 0; } }
    public void reset() { m_ticksTotal = 0; m_running = 0; }
}
