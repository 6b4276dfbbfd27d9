// Module1's members that the rest of the assembly calls, and the C++ glue functions that Module1.cs calls
// (the destructors and sized frees keep their decompiled two- and three-letter names). They work over the native stand-in in stubs/Havok.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Havok.Vdb;
using Havok.Vdb.Convert.Object;

internal partial class Module1
{
    internal static int g_randomColorCounter;

    /// <summary>
    /// An hkColor value in ARGB order, so it can be split with AlphaOf, RedOf, GreenOf and BlueOf
    /// below.
    /// </summary>
    internal static readonly uint DefaultGeometryColor = 0xFFB4B4B4u;

    // --- memory ---
    internal static unsafe void delete(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    /// <summary>
    /// Every allocation here takes memory from hkMemHeap, and each free helper passes a size back
    /// to hkMemHeap.free, so callers hand over the size they allocated with. The ulong sizes are
    /// cast to long, so a size above long.MaxValue would arrive negative.
    /// </summary>
    internal static unsafe void* AllocateContainerHeap(ulong size) { return hkMemHeap.alloc((long)size); }
    internal static unsafe void DeallocateContainerHeap(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    internal static unsafe void DeallocateChunk(byte* data, int size) { hkMemHeap.free(data, size); }
    internal static unsafe void* AllocateStatLineGraphWidget(int size) { return hkMemHeap.alloc(size); }
    internal static unsafe void* AllocateLocalStatLineGraphWidget(int size) { return hkMemHeap.alloc(size); }
    internal static unsafe void* AllocateLocalLiveStatLineGraphWidget(int size) { return hkMemHeap.alloc(size); }
    internal static unsafe void* AllocateTransform(int size) { return hkMemHeap.alloc(size); }
    internal static unsafe void FreeStatLineGraphWidget(hkgVdbStatLineGraphWidget* p, int size) { hkMemHeap.free(p, size); }
    internal static unsafe void FreeLocalStatLineGraphWidget(hkgVdbLocalStatLineGraphWidget* p, int size) { hkMemHeap.free(p, size); }
    internal static unsafe void FreeLocalLiveStatLineGraphWidget(hkgVdbLocalLiveStatLineGraphWidget* p, int size) { hkMemHeap.free(p, size); }
    internal static unsafe void FreeTransform(hkTransformf* p, int size) { hkMemHeap.free(p, size); }
    /// <summary>
    /// The Construct helpers run no constructor: they return the pointer unchanged, so the block
    /// holds whatever the allocator left in it and the caller must fill it before use.
    /// </summary>
    internal static unsafe hkgVdbStatLineGraphWidget* ConstructStatLineGraphWidget(hkgVdbStatLineGraphWidget* p) { return p; }
    internal static unsafe hkgVdbLocalStatLineGraphWidget* ConstructLocalStatLineGraphWidget(hkgVdbLocalStatLineGraphWidget* p) { return p; }
    internal static unsafe hkgVdbLocalLiveStatLineGraphWidget* ConstructLocalLiveStatLineGraphWidget(hkgVdbLocalLiveStatLineGraphWidget* p) { return p; }
    internal static unsafe hkTransformf* ConstructTransform(hkTransformf* p) { return p; }

    // --- transforms and display objects ---
    internal static unsafe void AssignTransform(hkTransformf* dst, hkTransformf* src) { *dst = *src; }

    /// <summary>
    /// Zeroes the whole transform, then puts ones on the rotation diagonal and in the translation's
    /// fourth component: col0=(1,0,0,0), col1=(0,1,0,0), col2=(0,0,1,0), translation=(0,0,0,1).
    /// </summary>
    internal static unsafe void SetTransformIdentity(hkTransformf* t)
    {
        *t = default(hkTransformf);
        t->m_col0.m_quad[0] = 1.0f;
        t->m_col1.m_quad[1] = 1.0f;
        t->m_col2.m_quad[2] = 1.0f;
        t->m_translation.m_quad[3] = 1.0f;
    }

    internal static unsafe hkgDisplayObject* GetDisplayObject(hkgVdbGeometryControl* control, ulong id, bool create)
    {
        return hkgVdbGeometryControl.getDisplayObject(control, id);
    }

    /// <summary>
    /// Returns a pointer into the display object itself, so writes through it change that object's
    /// transform, and the pointer is only usable while the object lives.
    /// </summary>
    internal static unsafe hkTransformf* GetDisplayObjectTransform(hkgDisplayObject* displayObject) { return &displayObject->m_transform; }
    internal static unsafe hkgVdbGeometryDisplayOptions* GetGeometryDisplayOptions(hkgVdbGeometryControl* control, ulong id) { return hkgVdbGeometryControl.getDisplayOptions(control, id); }
    internal static unsafe uint GetServerColor(hkgVdbGeometryDisplayOptions* options) { return options->m_serverColor; }
    internal static unsafe uint GetCurrentColor(hkgVdbGeometryDisplayOptions* options) { return options->m_currentColor; }
    internal static unsafe void RemoveAllPropLineGraphWatches(hkgVdbPropLineGraphWidget* widget) { }

    // --- copy/release thunks of the native handle types ---
    internal static unsafe void CopyCompoundVar(hkReflect.CompoundVar* dst, hkReflect.CompoundVar* src) { *dst = *src; }
    /// <summary>
    /// Copies are bitwise and the release helpers only zero the slot, so after a copy both slots
    /// refer to the same native data and releasing one leaves the other untouched.
    /// </summary>
    internal static unsafe void ReleaseCompoundVar(hkReflect.CompoundVar* p) { *p = default(hkReflect.CompoundVar); }
    internal static unsafe void CopyNativeCopyHandle(NativeCopyHandle* dst, NativeCopyHandle* src) { *dst = *src; }
    internal static unsafe void ReleaseNativeCopyHandle(NativeCopyHandle* p) { *p = default(NativeCopyHandle); }
    internal static unsafe void CopyNativeOwnedHandle(NativeOwnedHandle* dst, NativeOwnedHandle* src) { *dst = *src; }
    internal static unsafe void ReleaseNativeOwnedHandle(NativeOwnedHandle* p) { *p = default(NativeOwnedHandle); }
    internal static unsafe void CopyNativeHandle(NativeHandle* dst, NativeHandle* src) { *dst = *src; }
    internal static unsafe void DestroyNativeHandle(NativeHandle* p) { *p = default(NativeHandle); }
    internal static unsafe void CopyNativeSlot(NativeSlot* dst, NativeSlot* src) { *dst = *src; }
    internal static unsafe void DestroyNativeSlot(NativeSlot* p) { *p = default(NativeSlot); }

    /// <summary>
    /// The bitwise copy is followed by re-running hkStringPtr's constructor on the destination with
    /// the source's m_stringAndFlag, so the destination's string is set up as its own hkStringPtr
    /// rather than left as a raw copy; the cast treats the string pointer as the first field of the
    /// frame info.
    /// </summary>
    internal static unsafe void CopyMonitorStreamFrameInfo(hkMonitorStreamFrameInfo* dst, hkMonitorStreamFrameInfo* src)
    {
        *dst = *src;
        hkStringPtr.__ctor((hkStringPtr*)dst, ((hkStringPtr*)src)->m_stringAndFlag);
    }

    // --- error filter and clock ---
    internal static unsafe hkVdbDefaultErrorFilter* GetDefaultErrorFilter() { return hkVdbDefaultErrorFilter.getInstance(); }
    /// <summary>
    /// The native filter answers a bool and these return 1 or 0; the overloads take either an
    /// hkVdbError.Enum type or a numeric id.
    /// </summary>
    internal static unsafe int GetErrorFilter(hkVdbDefaultErrorFilter* filter, hkVdbError.Enum type) { return filter->isEnabled(type) ? 1 : 0; }
    internal static unsafe int GetErrorFilter(hkVdbDefaultErrorFilter* filter, uint id) { return filter->isEnabled(id) ? 1 : 0; }
    internal static unsafe void SetErrorFilter(hkVdbDefaultErrorFilter* filter, hkVdbError.Enum type, bool enabled) { filter->setEnabled(type, enabled); }
    internal static unsafe void SetErrorFilter(hkVdbDefaultErrorFilter* filter, uint id, bool enabled) { filter->setEnabled(id, enabled); }
    /// <summary>
    /// Raw tick counts: divide a tick difference by GetSystemTicksPerSecond to get seconds, e.g.
    /// 3,000,000 ticks at 1,000,000 ticks per second is 3 s.
    /// </summary>
    internal static ulong GetSystemTicks() { return hkSystemClock.getTickCounter(); }
    internal static ulong GetSystemTicksPerSecond() { return hkSystemClock.getTicksPerSecond(); }

    // --- property enumeration ---
    internal static IEnumerator<KeyValuePair<string, IProperty>> ToEnumerator(IEnumerator<KeyValuePair<string, IProperty>> enumerator) { return enumerator; }

    /// <summary>
    /// Drains the enumerator into a new dictionary: an empty enumerator gives an empty dictionary,
    /// a repeated key keeps its last value instead of throwing, and the enumerator is left at its
    /// end.
    /// </summary>
    internal static Dictionary<string, IProperty> ToDictionary(IEnumerator<KeyValuePair<string, IProperty>> enumerator)
    {
        Dictionary<string, IProperty> dictionary = new Dictionary<string, IProperty>();
        while (enumerator.MoveNext())
            dictionary[enumerator.Current.Key] = enumerator.Current.Value;
        return dictionary;
    }

    // --- glue: colours (hkColor is ARGB) ---
    private static byte AlphaOf(uint c) { return (byte)(c >> 24); }
    /// <summary>
    /// Each helper shifts the wanted byte to the bottom and truncates, e.g. 0x80FF4020 gives alpha
    /// 0x80, red 0xFF, green 0x40, blue 0x20; ToArgb shifts the four bytes back and ORs them into
    /// the same value.
    /// </summary>
    private static byte RedOf(uint c) { return (byte)(c >> 16); }
    private static byte GreenOf(uint c) { return (byte)(c >> 8); }
    private static byte BlueOf(uint c) { return (byte)c; }
    private static uint ToArgb(byte a, byte r, byte g, byte b) { return ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b; }

    // --- glue: vectors and transforms ---
    private static unsafe float* VectorComponent(hkVector4f* v, int i) { return v->m_quad + i; }
    /// <summary>
    /// Returns the address of col0; ReadRotation then reads the other columns as col0+1 and col0+2,
    /// which relies on the three rotation columns lying next to each other in hkTransformf.
    /// </summary>
    private static unsafe hkVector4f* RotationColumns(hkTransformf* t) { return &t->m_col0; }
    private static unsafe hkVector4f* TranslationOf(hkTransformf* t) { return &t->m_translation; }

    /// <summary>
    /// Each column goes through ReadVector into the managed Rotation, so the result does not depend
    /// on the native transform afterwards.
    /// </summary>
    private static unsafe Rotation ReadRotation(hkVector4f* columns)
    {
        var rotation = new Rotation();
        rotation.Column0 = ReadVector(columns);
        rotation.Column1 = ReadVector(columns + 1);
        rotation.Column2 = ReadVector(columns + 2);
        return rotation;
    }

    // --- glue: hkArray views ---
    private static unsafe void ResizeArray(void* array, int size, int elementSize)
    {
        NativeRecord48* a = (NativeRecord48*)array;
        // At least one element is allocated, so a resize to zero still yields a non-null buffer.
        void* data = hkMemHeap.alloc(Math.Max(1, size) * (long)elementSize);
        // Copies only the elements both sizes hold: growing a ulong array from 5 to 8 allocates 64
        // bytes and copies 40, leaving the last three elements as the allocator left them;
        // shrinking from 5 to 3 copies 24 bytes.
        Buffer.MemoryCopy(a->m_data, data, (long)size * elementSize, (long)Math.Min(size, a->m_size) * elementSize);
        // The old buffer is freed right after the copy, so no pointer into it may be kept across a
        // resize.
        hkMemHeap.free(a->m_data, 0);
        a->m_data = data;
        // Capacity is set equal to the new size, replacing whatever flag bits capacityAndFlags
        // held.
        a->m_size = a->m_capacityAndFlags = size;
    }

    private static unsafe void ResizeUlongArray(NativeRecord48* a, int size) { ResizeArray(a, size, sizeof(ulong)); }
    /// <summary>
    /// The readers take different record types from the resize helpers and do no bounds check, so
    /// an index must be below SizeOf of the same array.
    /// </summary>
    private static unsafe int SizeOf(NativeRecord62* a) { return a->m_size; }
    private static unsafe void* UlongAt(NativeRecord62* a, int i) { return (ulong*)a->m_data + i; }
    private static unsafe void ResizeIntArray(NativeRecord46* a, int size) { ResizeArray(a, size, sizeof(int)); }
    private static unsafe int SizeOf(NativeRecord60* a) { return a->m_size; }
    private static unsafe int* IntAt(NativeRecord60* a, int i) { return (int*)a->m_data + i; }
    private static unsafe int SizeOf(NativeRecord66* a) { return a->m_size; }
    private static unsafe ulong* UlongAt(NativeRecord66* a, int i) { return (ulong*)a->m_data + i; }
    private static unsafe int SizeOf(NativeRecord51* a) { return a->m_size; }
    private static unsafe hkMemorySystem.MemoryStatistics.Entry* MemoryEntryAt(NativeRecord51* a, int i) { return (hkMemorySystem.MemoryStatistics.Entry*)a->m_data + i; }

    /// <summary>
    /// Sizes the list to the native count and converts each hkStringPtr in order; an empty native
    /// array gives an empty list.
    /// </summary>
    private static unsafe IList<string> ReadStrings(NativeRecord63* a, StringArrayConverter convert)
    {
        IList<string> list = new List<string>(a->m_size);
        for (int i = 0; i < a->m_size; ++i)
            list.Add(((hkStringPtr*)a->m_data)[i].cString());
        return list;
    }

    // --- glue: connection, plugin parts ---
    private static unsafe ConnectionInfo ReadConnectionInfo(hkVdbConnection* connection)
    {
        // A null connection yields Type None and Name null instead of failing; otherwise the
        // native type is cast straight to ConnectionType and the name is decoded from UTF-8.
        var info = new ConnectionInfo();
        info._Type = connection != null ? (ConnectionType)connection->m_type : ConnectionType.None;
        info._Name = connection != null ? hkMemHeap.FromUtf8(connection->m_name) : null;
        return info;
    }

    /// <summary>
    /// Reinterprets a stored integer as the plugin pointer, so the value must be an address that
    /// came from a plugin.
    /// </summary>
    private static unsafe hkgVdbPlugin* PluginOf(long core) { return (hkgVdbPlugin*)core; }
    private static unsafe hkgVdbGeometryControl* GetGeometryControl(hkgVdbPlugin* plugin) { return NativeMethods.hkgVdbPlugin__getGeometryControl(plugin); }
    /// <summary>
    /// The selection widget is reached through the plugin's widget manager rather than from the
    /// plugin directly.
    /// </summary>
    private static unsafe hkgVdbSelectionWidget* GetSelectionWidget(hkgVdbPlugin* plugin) { return NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(plugin)); }

    // --- glue: the object handler's signaler tells its handler whether objects can be tweaked ---
    private static unsafe void RaiseCanTweakObjectsChanged(ObjectHandlerSignaler* p, long canTweakObjects)
    {
        (GetWeakTarget((NativeRecord34*)p).Target as ObjectHandler)?.RaiseCanTweakObjectsChanged(canTweakObjects != 0L);
    }

    // --- glue: destructors (the stand-in's native objects own nothing more) and sized frees ---
    private static unsafe void bwi(NativeRecord73* p) { }
    /// <summary>
    /// These bodies are empty, so calling them releases nothing; of this group only bys does work.
    /// </summary>
    private static unsafe void bah(hkVdbCmdBlock* p) { }
    private static unsafe void bhl(hkVdbCmdSignals* p) { }
    /// <summary>
    /// Runs hkStringPtr's destructor on the string, the counterpart of the constructor call in
    /// CopyMonitorStreamFrameInfo.
    /// </summary>
    private static unsafe void bys(hkStringPtr* p) { hkStringPtr.__dtor(p); }
    private static unsafe void byv(hkgWindow* p) { }
    private static unsafe void byp(hkgWindow* p) { }
    private static unsafe void beu(hkgWindowWpf* p) { }
    private static unsafe void bev(hkgWindowWpf* p, long arg) { }
    private static unsafe void bey(hkgWindowWpf* p) { }
    private static unsafe void cqe(hkVersionReporter.PlatformInfo* p) { }
    private static unsafe void cvd(hkDefaultError* p) { }
    private static unsafe void cvc(hkLog.Output* p) { }
    private static unsafe void bpy(SmallRecord* p) { }
    private static unsafe void ctx(GxBlock* p) { }
    private static unsafe void ctt(GtBlock* p) { }
    private static unsafe void cgb(NativeRecord45* p) { }
    private static unsafe void cti(GzBase* p) { }
    private static unsafe void ctz(NativeRecord43* p) { }
    private static unsafe void bjk(NativeRecord71* p) { }
    private static unsafe void bwj(CommandSlots.Slot* p) { }
    private static unsafe void bwk(WindowSlots.Slot* p) { }
    private static unsafe void clg(SlotSetAu.Slot* p) { }
    private static unsafe void clh(SlotSetAt.Slot* p) { }
    private static unsafe void cls(SlotSetBa.Slot* p) { }
    private static unsafe void cnc(SlotSetAm.Slot* p) { }
    private static unsafe void cmz(SlotSetAy.Slot* p) { }
    private static unsafe void cna(SlotSetAx.Slot* p) { }
    private static unsafe void cmy(SlotSetAz.Slot* p) { }
    private static unsafe void cnb(SlotSetAw.Slot* p) { }
    private static unsafe void cor(SlotSetAn.Slot* p) { }
    private static unsafe void cpp(SlotSetAo.Slot* p) { }
    private static unsafe void cqm(SlotSetAl.Slot* p) { }
    private static unsafe void cqn(SlotSetAk.Slot* p) { }
    private static unsafe void ctc(SlotSetAr.Slot* p) { }
    private static unsafe void ctd(SlotSetAq.Slot* p) { }
    private static unsafe void cte(SlotSetAp.Slot* p) { }
    private static unsafe void cuz(SlotSetAv.Slot* p) { }
    private static unsafe void cev(SlotSetFz.Slot* p) { }
    private static unsafe void cjz(SlotSetBc.Slot* p) { }
    private static unsafe void ckq(SlotSetBb.Slot* p) { }
    /// <summary>
    /// The sized frees all forward to hkMemHeap.free with the size cast to long, the same as delete
    /// near the top.
    /// </summary>
    private static unsafe void bvk(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    private static unsafe void bze(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    private static unsafe void cur(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    private static unsafe void cue(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    private static unsafe void cug(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    private static unsafe void cuj(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
    private static unsafe void cga(void* p, ulong size) { hkMemHeap.free(p, (long)size); }
}
