/*
 * Bridges native Havok visual debugger structures and managed WPF objects. Many native records
 * keep a GCHandle in their first eight bytes: Alloc*Ref methods create an empty handle, Set*
 * methods change its target, Get* and Read* methods cast the target back, and Free* methods
 * release the handle and zero the slot, so each record goes through allocate, set, use and free in
 * that order. Connection callbacks act only on application connections and raise managed events on
 * a Client reached through a weak reference. Other helpers copy vectors, boxes, transforms,
 * colours and arrays between the two sides, and Destroy* methods tear down native blocks and slot
 * entries, releasing storage when the flag bits ask for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Controls;
using System.Windows.Interop;

using Havok.Vdb;
using Havok.Vdb.d.__l6;

internal partial class Module1
{
    /// <summary>
    /// Reinterprets the converter pointer as NativeRecord73 and passes it to bwi; no other work
    /// happens here.
    /// </summary>
    internal static unsafe void DisposeUtf8FromWide(hkUtf8.Utf8FromWide* converter)
    {
        bwi((NativeRecord73*)converter);
    }

    /// <summary>
    /// Only connections whose use is APPLICATION raise Connecting; every other use returns without
    /// touching the signaler. The signaler's handle slot must hold a WeakReference whose target is
    /// the Client. The event is raised with that Client as sender and the connection details as
    /// argument. The client and result pointers are not read here.
    /// </summary>
    internal static unsafe void RaiseConnecting(ClientSignaler* signaler, hkVdbClient* client, hkVdbConnectionUse.Enum use, hkVdbConnection* connection, hkVdbSignalResult* result)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            // The connection details are copied into a managed ConnectionInfo before the event
            // fires, so handlers receive managed data rather than the native connection.
            ConnectionInfo info = ReadConnectionInfo(connection);
            Client target = GetWeakTarget((NativeRecord34*)signaler).Target as Client;
            target.Connecting.raise_Event(target, info);
        }
    }

    /// <summary>
    /// Same filter and weak-reference lookup as RaiseConnecting, raising Connected; this callback
    /// has no result pointer.
    /// </summary>
    internal static unsafe void RaiseConnected(ClientSignaler* signaler, hkVdbClient* client, hkVdbConnectionUse.Enum use, hkVdbConnection* connection)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            ConnectionInfo info = ReadConnectionInfo(connection);
            Client target = GetWeakTarget((NativeRecord34*)signaler).Target as Client;
            target.Connected.raise_Event(target, info);
        }
    }

    /// <summary>
    /// Same filter and lookup as RaiseConnecting, raising Disconnecting; the result pointer is not
    /// read here.
    /// </summary>
    internal static unsafe void RaiseDisconnecting(ClientSignaler* signaler, hkVdbClient* client, hkVdbConnectionUse.Enum use, hkVdbConnection* connection, hkVdbSignalResult* result)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            ConnectionInfo info = ReadConnectionInfo(connection);
            Client target = GetWeakTarget((NativeRecord34*)signaler).Target as Client;
            target.Disconnecting.raise_Event(target, info);
        }
    }

    /// <summary>
    /// Same filter and lookup as RaiseConnected, raising Disconnected once the connection is gone.
    /// </summary>
    internal static unsafe void RaiseDisconnected(ClientSignaler* signaler, hkVdbClient* client, hkVdbConnectionUse.Enum use, hkVdbConnection* connection)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            ConnectionInfo info = ReadConnectionInfo(connection);
            Client target = GetWeakTarget((NativeRecord34*)signaler).Target as Client;
            target.Disconnected.raise_Event(target, info);
        }
    }

    /// <summary>
    /// Treats the owner as a handle-slot record, so its first eight bytes must hold a live
    /// GCHandle; afterwards the slot reads zero.
    /// </summary>
    internal static unsafe void ReleaseGcHandleOwner(NativeRecord10* owner)
    {
        FreeGcHandle((NativeRecord34*)owner);
    }

    /// <summary>
    /// Frees the GCHandle stored in the record's first eight bytes and writes zero there. The zero
    /// marks the slot as released. GCHandle.FromIntPtr throws InvalidOperationException on a zero
    /// pointer, so a second free, or any getter called later on the same record, fails rather than
    /// reaching a released handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeGcHandle(NativeRecord34* record)
    {
        // The slot holds the handle as a 64-bit integer, so the value must have come from
        // GCHandle.ToIntPtr, as in the Alloc methods below.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// Returns the handle's target cast to WeakReference; a target of another type throws
    /// InvalidCastException, and a null target gives null. Callers then read WeakReference.Target,
    /// which becomes null once the referenced object has been collected.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe WeakReference GetWeakTarget(NativeRecord34* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (WeakReference)handle.Target;
    }

    /// <summary>
    /// bah always runs first; the flags then decide whether storage is released. Bit 1 asks for
    /// release, and bit 4 chooses delete over bvk, with the constant 40 passed to either call. For
    /// example, flags 5 reaches delete, flags 1 reaches bvk, and flags 0 or 4 runs only bah. The
    /// same pointer is returned in every case.
    /// </summary>
    internal static unsafe void* DestroyCmdBlock(hkVdbCmdBlock* block, uint flags)
    {
        bah(block);
        if ((flags & 1u) != 0u)
        {
            if ((flags & 4u) == 0u)
                bvk(block, 40ul);
            else
                delete(block, 40ul);
        }
        return block;
    }

    /// <summary>
    /// Reinterprets the entry as a CommandSlots.Slot for bwj; the Ik, Jj, Lf, Le and Ld entry
    /// variants below use the same call.
    /// </summary>
    internal static unsafe void DestroyCommandSlotEntry(CommandSlots.CommandSlotEntry* entry)
    {
        bwj((CommandSlots.Slot*)entry);
    }

    internal static unsafe void DestroyWindowSlotEntry(WindowSlots.WindowSlotEntry* entry)
    {
        bwk((WindowSlots.Slot*)entry);
    }

    /// <summary>
    /// Bitwise union of two window creation flag sets; IntersectWindowFlags keeps only shared bits,
    /// and InvertWindowFlags flips every bit, including bits that no named flag uses.
    /// </summary>
    internal static hkg.flags.HKG_WINDOW_CREATE_FLAG CombineWindowFlags(hkg.flags.HKG_WINDOW_CREATE_FLAG lhs, hkg.flags.HKG_WINDOW_CREATE_FLAG rhs)
    {
        return lhs | rhs;
    }

    internal static hkg.flags.HKG_WINDOW_CREATE_FLAG IntersectWindowFlags(hkg.flags.HKG_WINDOW_CREATE_FLAG lhs, hkg.flags.HKG_WINDOW_CREATE_FLAG rhs)
    {
        return lhs & rhs;
    }

    internal static hkg.flags.HKG_WINDOW_CREATE_FLAG InvertWindowFlags(hkg.flags.HKG_WINDOW_CREATE_FLAG lhs)
    {
        return ~lhs;
    }

    /// <summary>
    /// Reinterprets the DX11 window as its hkgWindow view and passes it to byv.
    /// </summary>
    internal static unsafe void DestroyWindowDX11(hkgWindowDX11Base* window)
    {
        byv((hkgWindow*)window);
    }

    /// <summary>
    /// Reports the message as handled whatever the window or the inViewportResize value, so this
    /// path never yields any other status.
    /// </summary>
    internal static unsafe HKG_WINDOW_MSG_STATUS HandleViewportResize(hkgWindowWpf* window, [MarshalAs(UnmanagedType.U1)] bool inViewportResize)
    {
        return HKG_WINDOW_MSG_STATUS.HKG_WINDOW_MSG_HANDLED;
    }

    /// <summary>
    /// The window, width and height are not read. userContext is cast to hkgWindowWpf, so whoever
    /// registers this callback must pass the WPF window as its context; bev receives that window
    /// and a zero.
    /// </summary>
    internal static unsafe void OnWindowResized(hkgWindow* window, uint width, uint height, void* userContext)
    {
        bev((hkgWindowWpf*)userContext, 0L);
    }

    /// <summary>
    /// Each DisposeXOwner method below reinterprets its owner as the record type of the matching
    /// FreeXRef method, which frees the handle stored there and zeroes the slot.
    /// </summary>
    internal static unsafe void DisposeRenderSurfaceOwner(NativeRecord03* owner)
    {
        FreeRenderSurfaceRef((NativeRecord28*)owner);
    }

    internal static unsafe void DisposeActionOwner(NativeRecord05* owner)
    {
        FreeActionRef((NativeRecord30*)owner);
    }

    internal static unsafe void DisposeObjectOwner(NativeRecord06* owner)
    {
        FreeObjectRef((NativeRecord31*)owner);
    }

    internal static unsafe void DisposePanelOwner(NativeRecord08* owner)
    {
        FreePanelRef((NativeRecord35*)owner);
    }

    internal static unsafe void DisposeD3DImageOwner(NativeRecord09* owner)
    {
        FreeD3DImageRef((NativeRecord36*)owner);
    }

    internal static unsafe void DisposeValueOwner(NativeRecord07* owner)
    {
        FreeValueRef((NativeRecord33*)owner);
    }

    /// <summary>
    /// Panel and HwndSource holders keep a WeakReference in their handle, so they are released
    /// through FreeGcHandle; only the handle is freed, not the WPF object it refers to.
    /// </summary>
    internal static unsafe void ReleasePanelHolder(NativeRecord24* holder)
    {
        FreeGcHandle((NativeRecord34*)holder);
    }

    internal static unsafe void ReleaseHwndHolder(NativeRecord25* holder)
    {
        FreeGcHandle((NativeRecord34*)holder);
    }

    /// <summary>
    /// Returns false for every combination of arguments, none of which is read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CreateWindow(hkgWindowWpf* window, hkg.flags.HKG_WINDOW_CREATE_FLAG flags, hkg.flags.HKG_WINDOW_BUFFERS buffers, int w, int h, sbyte* name, void* platformHandle, void* platformParentHandle)
    {
        return false;
    }

    /// <summary>
    /// byp runs on the hkgWindow view of the window before beu runs on the WPF window itself.
    /// </summary>
    internal static unsafe void DestroyWpfWindow(hkgWindowWpf* window)
    {
        byp((hkgWindow*)window);
        beu(window);
    }

    /// <summary>
    /// sender and e are ignored; every size change leads to bey on the window.
    /// </summary>
    internal static unsafe void OnSizeChanged(hkgWindowWpf* window, object sender, System.Windows.SizeChangedEventArgs e)
    {
        bey(window);
    }

    /// <summary>
    /// True only while the weak reference's target is alive and is an HwndSource; a collected
    /// target reads as null and gives false, which lets callers test before calling GetHwndSource.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasHwndSource(NativeRecord25* holder)
    {
        return GetWeakTarget((NativeRecord34*)holder).Target is HwndSource;
    }

    /// <summary>
    /// Returns null when the target has been collected or is not an HwndSource.
    /// </summary>
    internal static unsafe HwndSource GetHwndSource(NativeRecord25* holder)
    {
        return GetWeakTarget((NativeRecord34*)holder).Target as HwndSource;
    }

    /// <summary>
    /// Same check as HasHwndSource, for a Panel target; GetPanel below returns that Panel or null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasPanel(NativeRecord24* holder)
    {
        return GetWeakTarget((NativeRecord34*)holder).Target is Panel;
    }

    internal static unsafe Panel GetPanel(NativeRecord24* holder)
    {
        return GetWeakTarget((NativeRecord34*)holder).Target as Panel;
    }

    /// <summary>
    /// The stored object must be a boxed value or null; any other type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe ValueType GetValueTarget(NativeRecord33* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (ValueType)handle.Target;
    }

    /// <summary>
    /// Like every FreeXRef method here, this frees the handle and zeroes the slot, after which
    /// GetValueTarget on the same record throws.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeValueRef(NativeRecord33* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// GetD3DImageTarget and ReadD3DImageTarget do the same cast on the same slot and return the
    /// same object.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe D3DImage GetD3DImageTarget(NativeRecord36* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (D3DImage)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe D3DImage ReadD3DImageTarget(NativeRecord36* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (D3DImage)handle.Target;
    }

    /// <summary>
    /// Releases the handle that keeps the D3DImage reachable; after this call the record must go
    /// through AllocD3DImageRef again before any Set or Get.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeD3DImageRef(NativeRecord36* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// GetPanelTarget and ReadPanelTarget return the same object through the same cast.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Panel GetPanelTarget(NativeRecord35* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (Panel)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe Panel ReadPanelTarget(NativeRecord35* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (Panel)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreePanelRef(NativeRecord35* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// Returns the target with no cast, so any type, or null, comes back as stored.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe object GetObjectTarget(NativeRecord31* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeObjectRef(NativeRecord31* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// A target that is not an Action throws InvalidCastException; ReadActionTarget below does the
    /// same.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Action GetActionTarget(NativeRecord30* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (Action)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeActionRef(NativeRecord30* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// The target must be a RenderSurface or null; FreeRenderSurfaceRef releases it.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe RenderSurface GetRenderSurface(NativeRecord28* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (RenderSurface)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRenderSurfaceRef(NativeRecord28* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// Changes the target of the existing handle in place, so the slot value stays the same and the
    /// record keeps referring to one handle. The slot must already hold a live handle, or
    /// FromIntPtr throws. Returns the record so calls can be chained.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe NativeRecord33* SetValueTarget(NativeRecord33* record, ValueType target)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Target = target;
        return record;
    }

    /// <summary>
    /// Same in-place retargeting as SetValueTarget, for a D3DImage.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeRecord36* SetD3DImageTarget(NativeRecord36* record, D3DImage target)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Target = target;
        return record;
    }

    /// <summary>
    /// Allocates a normal, strong GCHandle with a null target and stores its pointer as a long in
    /// the first eight bytes. Any earlier value in the slot is overwritten, so the slot must be
    /// empty or already freed. SetD3DImageTarget then fills in the target, and the handle keeps
    /// that object alive until FreeD3DImageRef.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe NativeRecord36* AllocD3DImageRef(NativeRecord36* record)
    {
        *(long*)record = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
        return record;
    }

    /// <summary>
    /// Retargets the Panel handle in place; a null target keeps the handle but lets the Panel be
    /// collected.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeRecord35* SetPanelTarget(NativeRecord35* record, Panel target)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Target = target;
        return record;
    }

    /// <summary>
    /// Same allocation as AllocD3DImageRef, for a Panel record.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeRecord35* AllocPanelRef(NativeRecord35* record)
    {
        *(long*)record = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
        return record;
    }

    /// <summary>
    /// Retargets the object handle; any type is accepted because the target is typed as object.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeRecord31* SetObjectTarget(NativeRecord31* record, object target)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Target = target;
        return record;
    }

    /// <summary>
    /// Same null-target allocation as AllocD3DImageRef, for an object record.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe NativeRecord31* AllocObjectRef(NativeRecord31* record)
    {
        *(long*)record = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
        return record;
    }

    [SecuritySafeCritical]
    internal static unsafe Action ReadActionTarget(NativeRecord30* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (Action)handle.Target;
    }

    /// <summary>
    /// Copies components 0 to 3 of the native vector into X, Y, Z and W, in that order.
    /// </summary>
    internal static unsafe Vector ReadVector(hkVector4f* hkvec)
    {
        var vector = new Vector();
        vector.X = *VectorComponent(hkvec, 0);
        vector.Y = *VectorComponent(hkvec, 1);
        vector.Z = *VectorComponent(hkvec, 2);
        vector.W = *VectorComponent(hkvec, 3);
        return vector;
    }

    /// <summary>
    /// Writes X, Y and Z into components 0 to 2; component 3 keeps whatever the storage held.
    /// Returns the storage pointer so the call can be nested.
    /// </summary>
    internal static unsafe hkVector4f* WriteVector(Vector clivec, hkVector4f* hkstorage)
    {
        *VectorComponent(hkstorage, 0) = clivec.X;
        *VectorComponent(hkstorage, 1) = clivec.Y;
        *VectorComponent(hkstorage, 2) = clivec.Z;
        return hkstorage;
    }

    /// <summary>
    /// Each float pointer is read as a four-component vector, so both must point at four readable
    /// floats. The two reads are independent, so their order has no effect on the result.
    /// </summary>
    internal static unsafe Aabb ReadAabb(float* hkmin, float* hkmax)
    {
        Vector max = ReadVector((hkVector4f*)hkmax);
        Vector min = ReadVector((hkVector4f*)hkmin);

        var aabb = new Aabb();
        aabb.Min = min;
        aabb.Max = max;
        return aabb;
    }

    /// <summary>
    /// Both halves go through WriteVector, so only the first three floats of each storage area are
    /// set.
    /// </summary>
    internal static unsafe void WriteAabb(Aabb cliaabb, float* hkminstorage, float* hkmaxstorage)
    {
        WriteVector(cliaabb.Min, (hkVector4f*)hkminstorage);
        WriteVector(cliaabb.Max, (hkVector4f*)hkmaxstorage);
    }

    /// <summary>
    /// Rotation comes from the columns that RotationColumns points at, and translation from
    /// TranslationOf; both are views into the same native transform.
    /// </summary>
    internal static unsafe Transform ReadTransform(hkTransformf* hktransform)
    {
        Rotation rotation = ReadRotation(RotationColumns(hktransform));
        Vector translation = ReadVector(TranslationOf(hktransform));

        var transform = new Transform();
        transform.Translation = translation;
        transform.Rotation = rotation;
        return transform;
    }

    /// <summary>
    /// Splits the packed colour into channels with AlphaOf, RedOf, GreenOf and BlueOf. FromWpfColor
    /// repacks through ToArgb in A, R, G, B order, and ToWpfColorFromUint and ToWpfColorFromHk
    /// repeat these same steps.
    /// </summary>
    internal static System.Windows.Media.Color ToWpfColor(uint hkcolor)
    {
        var color = default(System.Windows.Media.Color);
        color.A = AlphaOf(hkcolor);
        color.R = RedOf(hkcolor);
        color.G = GreenOf(hkcolor);
        color.B = BlueOf(hkcolor);
        return color;
    }

    internal static uint FromWpfColor(System.Windows.Media.Color clicolor)
    {
        return ToArgb(clicolor.A, clicolor.R, clicolor.G, clicolor.B);
    }

    /// <summary>
    /// Reads a long from the start of core and passes it to PluginOf twice, once for the geometry
    /// control and once for the selection widget. The new RenderObjectImpl receives both, the key
    /// value and -1, and the tuple pairs the key with it. val is not read.
    /// </summary>
    internal static unsafe Tuple<ulong, RenderObject> CreateRenderObjectEntry(CoreRecord* core, ulong* key, gd* val)
    {
        hkgVdbGeometryControl* geometryControl = GetGeometryControl(PluginOf(*(long*)core));
        hkgVdbSelectionWidget* selectionWidget = GetSelectionWidget(PluginOf(*(long*)core));

        RenderObject renderObject = new RenderObjectImpl(geometryControl, selectionWidget, *key, -1);
        return Tuple.Create(*key, renderObject);
    }

    internal static unsafe void ReleaseRenderObjectRef(NativeRecord20* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    /// <summary>
    /// Same flag scheme as DestroyCmdBlock: bhl always runs, bit 1 releases storage, and bit 4
    /// chooses delete over bze, with 416 passed to either call.
    /// </summary>
    internal static unsafe void* DestroyCmdSignals(hkVdbCmdSignals* signals, uint flags)
    {
        bhl(signals);
        if ((flags & 1u) != 0u)
        {
            if ((flags & 4u) == 0u)
                bze(signals, 416ul);
            else
                delete(signals, 416ul);
        }
        return signals;
    }

    /// <summary>
    /// Resizes the native array to the list's count, or to zero when the list is null, then copies
    /// element by element up to the native size read after the resize.
    /// </summary>
    internal static unsafe void WriteUlongArray(IList<ulong> cliarray, NativeRecord48* hkarray, UlongArrayConverter convert)
    {
        ResizeUlongArray(hkarray, cliarray != null ? cliarray.Count : 0);

        // Each ulong is stored through a long pointer; in the default unchecked context this keeps
        // the 64 bits unchanged, so ulong.MaxValue is stored as the bit pattern of -1.
        for (int i = 0; i < SizeOf((NativeRecord62*)hkarray); ++i)
            *(long*)UlongAt((NativeRecord62*)hkarray, i) = (long)cliarray[i];
    }

    /// <summary>
    /// Same resize-then-copy sequence as WriteUlongArray, storing int values through IntAt.
    /// </summary>
    internal static unsafe void WriteIntArray(IList<int> cliarray, NativeRecord46* hkarray, IntArrayConverter convert)
    {
        ResizeIntArray(hkarray, cliarray != null ? cliarray.Count : 0);

        for (int i = 0; i < SizeOf((NativeRecord60*)hkarray); ++i)
            *IntAt((NativeRecord60*)hkarray, i) = cliarray[i];
    }

    /// <summary>
    /// Each DestroySlotSetXEntry method reinterprets its entry as that set's Slot type and passes
    /// it to the set's own teardown call. Entry variants of one set share a call, for example Am
    /// with Kb, Kx and Kw, and Ap with La, Kz and Ky.
    /// </summary>
    internal static unsafe void DestroySlotSetFzEntry(SlotSetFz.SlotSetFzEntry* entry)
    {
        cev((SlotSetFz.Slot*)entry);
    }

    /// <summary>
    /// cgb always runs; bit 1 of flags then releases storage through cga, or through delete when
    /// bit 4 is also set, with 16 passed to either call.
    /// </summary>
    internal static unsafe void* DestroyCommandBlockGy(NativeRecord45* block, uint flags)
    {
        cgb(block);
        if ((flags & 1u) != 0u)
        {
            if ((flags & 4u) == 0u)
                cga(block, 16ul);
            else
                delete(block, 16ul);
        }
        return block;
    }

    /// <summary>
    /// Like the other Release*Ref wrappers, this views its record as a plain handle slot and goes
    /// through FreeGcHandle.
    /// </summary>
    internal static unsafe void ReleaseHuRef(NativeRecord11* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    internal static unsafe void DestroySlotSetBcEntry(SlotSetBc.SlotSetBcEntry* entry)
    {
        cjz((SlotSetBc.Slot*)entry);
    }

    internal static unsafe void ReleaseHyRef(NativeRecord12* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    internal static unsafe void DestroySlotSetBbEntry(SlotSetBb.SlotSetBbEntry* entry)
    {
        ckq((SlotSetBb.Slot*)entry);
    }

    /// <summary>
    /// Performs the same four-component copy as ReadVector.
    /// </summary>
    internal static unsafe Vector ReadVector4(hkVector4f* hkvec)
    {
        var vector = new Vector();
        vector.X = *VectorComponent(hkvec, 0);
        vector.Y = *VectorComponent(hkvec, 1);
        vector.Z = *VectorComponent(hkvec, 2);
        vector.W = *VectorComponent(hkvec, 3);
        return vector;
    }

    /// <summary>
    /// Reinterprets the record as NativeRecord71 for bjk.
    /// </summary>
    internal static unsafe void DestroyGbRef(NativeRecord72* record)
    {
        bjk((NativeRecord71*)record);
    }

    internal static unsafe void ReleaseIlRef(NativeRecord13* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    internal static unsafe void DestroySlotSetAuEntry(SlotSetAu.SlotSetAuEntry* entry)
    {
        clg((SlotSetAu.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAtEntry(SlotSetAt.SlotSetAtEntry* entry)
    {
        clh((SlotSetAt.Slot*)entry);
    }

    internal static unsafe void DestroyCommandSlotEntryIk(CommandSlots.CommandSlotEntryIk* entry)
    {
        bwj((CommandSlots.Slot*)entry);
    }

    /// <summary>
    /// Delegates to ReadStrings with a new StringArrayConverter on each call.
    /// </summary>
    internal static unsafe IList<string> ReadStringArray(NativeRecord63* hkarray)
    {
        return ReadStrings(hkarray, new StringArrayConverter());
    }

    internal static unsafe void ReleaseIrRef(NativeRecord15* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    internal static unsafe void DestroySlotSetBaEntry(SlotSetBa.SlotSetBaEntry* entry)
    {
        cls((SlotSetBa.Slot*)entry);
    }

    internal static System.Windows.Media.Color ToWpfColorFromUint(uint hkcolor)
    {
        var color = default(System.Windows.Media.Color);
        color.A = AlphaOf(hkcolor);
        color.R = RedOf(hkcolor);
        color.G = GreenOf(hkcolor);
        color.B = BlueOf(hkcolor);
        return color;
    }

    /// <summary>
    /// Only application connections call RaiseCanTweakObjectsChanged, passing a zero second
    /// argument; other uses are ignored, and the client and connection are not read.
    /// </summary>
    internal static unsafe void OnObjectHandlerConnection(ObjectHandlerSignaler* signaler, hkVdbClient* client, hkVdbConnectionUse.Enum use, hkVdbConnection* connection)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
            RaiseCanTweakObjectsChanged(signaler, 0L);
    }

    internal static unsafe void ReleaseJmRef(NativeRecord16* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    /// <summary>
    /// Goes through the typed FreeDisposedRegistryRef rather than FreeGcHandle, but the release is
    /// the same: the handle is freed and the slot is zeroed.
    /// </summary>
    internal static unsafe void DestroyJnRef(NativeRecord01* record)
    {
        FreeDisposedRegistryRef((NativeRecord26*)record);
    }

    /// <summary>
    /// Frees the ObjectsChangedEventArgs handle through its typed release method.
    /// </summary>
    internal static unsafe void DestroyJoRef(NativeRecord02* record)
    {
        FreeObjectsChangedRef((NativeRecord27*)record);
    }

    internal static unsafe void ReleaseJlRef(NativeRecord14* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    /// <summary>
    /// GetObjectsChangedArgs and ReadObjectsChangedArgs cast the same target in the same way.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe ObjectsChangedEventArgs GetObjectsChangedArgs(NativeRecord27* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (ObjectsChangedEventArgs)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe ObjectsChangedEventArgs ReadObjectsChangedArgs(NativeRecord27* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (ObjectsChangedEventArgs)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeObjectsChangedRef(NativeRecord27* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// The target must be a DisposedObjectRegistry or null; ReadDisposedRegistry below is
    /// identical.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe DisposedObjectRegistry GetDisposedRegistry(NativeRecord26* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (DisposedObjectRegistry)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe DisposedObjectRegistry ReadDisposedRegistry(NativeRecord26* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (DisposedObjectRegistry)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeDisposedRegistryRef(NativeRecord26* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// Retargets the existing handle in place; the slot must already hold a live handle, or
    /// FromIntPtr throws.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeRecord27* SetObjectsChangedArgs(NativeRecord27* record, ObjectsChangedEventArgs target)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Target = target;
        return record;
    }

    /// <summary>
    /// Creates a new UlongListConverter on each call and delegates to ReadUlongListWith.
    /// </summary>
    internal static unsafe IList<ulong> ReadUlongList(NativeRecord66* hkarray)
    {
        return ReadUlongListWith(hkarray, new UlongListConverter());
    }

    /// <summary>
    /// Pre-sizes the list to the native count and appends each element in index order; a
    /// zero-length array gives an empty, non-null list.
    /// </summary>
    internal static unsafe IList<ulong> ReadUlongListWith(NativeRecord66* hkarray, UlongListConverter convert)
    {
        IList<ulong> list = new List<ulong>(SizeOf(hkarray));

        for (int i = 0; i < SizeOf(hkarray); ++i)
            list.Add(*UlongAt(hkarray, i));

        return list;
    }

    internal static unsafe void DestroySlotSetAmEntry(SlotSetAm.SlotSetAmEntry* entry)
    {
        cnc((SlotSetAm.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAyEntry(SlotSetAy.SlotSetAyEntry* entry)
    {
        cmz((SlotSetAy.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAxEntry(SlotSetAx.SlotSetAxEntry* entry)
    {
        cna((SlotSetAx.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAzEntry(SlotSetAz.SlotSetAzEntry* entry)
    {
        cmy((SlotSetAz.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAwEntry(SlotSetAw.SlotSetAwEntry* entry)
    {
        cnb((SlotSetAw.Slot*)entry);
    }

    internal static unsafe void DestroyCommandSlotEntryJj(CommandSlots.CommandSlotEntryJj* entry)
    {
        bwj((CommandSlots.Slot*)entry);
    }

    internal static unsafe void ReleaseKdRef(NativeRecord17* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    internal static unsafe void DestroySlotSetAnEntry(SlotSetAn.SlotSetAnEntry* entry)
    {
        cor((SlotSetAn.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAmEntryKb(SlotSetAm.SlotSetAmEntryKb* entry)
    {
        cnc((SlotSetAm.Slot*)entry);
    }

    internal static unsafe void ReleaseKjRef(NativeRecord18* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    internal static unsafe void DestroySlotSetAoEntry(SlotSetAo.SlotSetAoEntry* entry)
    {
        cpp((SlotSetAo.Slot*)entry);
    }

    internal static unsafe void ReleaseKnRef(NativeRecord21* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    /// <summary>
    /// Passes info, viewed as hkVersionReporter.PlatformInfo, to cqe and returns the same pointer
    /// so the call can be chained.
    /// </summary>
    internal static unsafe hkVdbClientInfo* InitClientInfo(hkVdbClientInfo* info)
    {
        cqe((hkVersionReporter.PlatformInfo*)info);
        return info;
    }

    internal static unsafe void DestroySlotSetAlEntry(SlotSetAl.SlotSetAlEntry* entry)
    {
        cqm((SlotSetAl.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAkEntry(SlotSetAk.SlotSetAkEntry* entry)
    {
        cqn((SlotSetAk.Slot*)entry);
    }

    internal static System.Windows.Media.Color ToWpfColorFromHk(uint hkcolor)
    {
        var color = default(System.Windows.Media.Color);
        color.A = AlphaOf(hkcolor);
        color.R = RedOf(hkcolor);
        color.G = GreenOf(hkcolor);
        color.B = BlueOf(hkcolor);
        return color;
    }

    /// <summary>
    /// bys runs on the entry viewed as an hkStringPtr; bit 1 of flags then releases storage through
    /// cur, or through delete when bit 4 is also set, with 56 passed to either call.
    /// </summary>
    internal static unsafe void* DestroyMemoryEntry(hkMemorySystem.MemoryStatistics.Entry* entry, uint flags)
    {
        bys((hkStringPtr*)entry);
        if ((flags & 1u) != 0u)
        {
            if ((flags & 4u) == 0u)
                cur(entry, 56ul);
            else
                delete(entry, 56ul);
        }
        return entry;
    }

    /// <summary>
    /// A new children list is created only when the stats hold at least one entry. With zero
    /// entries, _Children is left as it was and the loop does not run. Each entry becomes a
    /// MemoryNode built from the handler and a pointer to that entry, so three entries give nodes
    /// for indices 0, 1 and 2, in that order.
    /// </summary>
    internal static unsafe void FillMemoryChildren(StatsHandler target, MemStatsUpdatedEventArgs dst, hkVdbMemStats* stats)
    {
        if (SizeOf((NativeRecord51*)stats) > 0)
            dst._Children = new List<IMemoryNode>();

        for (int i = 0; i < SizeOf((NativeRecord51*)stats); ++i)
            dst._Children.Add(new MemoryNode(target, MemoryEntryAt((NativeRecord51*)stats, i)));
    }

    internal static unsafe void ReleaseLhRef(NativeRecord22* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    /// <summary>
    /// Releases the timer node handle through FreeTimerNodeRef, which zeroes the slot.
    /// </summary>
    internal static unsafe void DestroyLiRef(NativeRecord04* record)
    {
        FreeTimerNodeRef((NativeRecord29*)record);
    }

    /// <summary>
    /// The target must be a TimerNodeStateStorage or null; ReadTimerNodeState below returns the
    /// same object.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe TimerNodeStateStorage GetTimerNodeState(NativeRecord29* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (TimerNodeStateStorage)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeTimerNodeRef(NativeRecord29* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        handle.Free();
        *(long*)record = 0L;
    }

    /// <summary>
    /// Forwards to DestroyGwRef, which reinterprets the record as GzBase for cti, so both record
    /// types end in the same call.
    /// </summary>
    internal static unsafe void DestroyGvRef(NativeRecord68* record)
    {
        DestroyGwRef((NativeRecord69*)record);
    }

    internal static unsafe void DestroyGwRef(NativeRecord69* record)
    {
        cti((GzBase*)record);
    }

    [SecuritySafeCritical]
    internal static unsafe TimerNodeStateStorage ReadTimerNodeState(NativeRecord29* record)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)record));
        return (TimerNodeStateStorage)handle.Target;
    }

    /// <summary>
    /// Passes the frame info, viewed as an hkStringPtr, to bys; no storage flags apply here.
    /// </summary>
    internal static unsafe void ReleaseMonitorFrameInfo(hkMonitorStreamFrameInfo* info)
    {
        bys((hkStringPtr*)info);
    }

    internal static unsafe void DestroyCommandSlotEntryLf(CommandSlots.CommandSlotEntryLf* entry)
    {
        bwj((CommandSlots.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAmEntryKx(SlotSetAm.SlotSetAmEntryKx* entry)
    {
        cnc((SlotSetAm.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetArEntry(SlotSetAr.SlotSetArEntry* entry)
    {
        ctc((SlotSetAr.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAqEntry(SlotSetAq.SlotSetAqEntry* entry)
    {
        ctd((SlotSetAq.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetApEntryLa(SlotSetAp.SlotSetApEntryLa* entry)
    {
        cte((SlotSetAp.Slot*)entry);
    }

    internal static unsafe void DestroyCommandSlotEntryLe(CommandSlots.CommandSlotEntryLe* entry)
    {
        bwj((CommandSlots.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetAmEntryKw(SlotSetAm.SlotSetAmEntryKw* entry)
    {
        cnc((SlotSetAm.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetApEntryKz(SlotSetAp.SlotSetApEntryKz* entry)
    {
        cte((SlotSetAp.Slot*)entry);
    }

    internal static unsafe void DestroyCommandSlotEntryLd(CommandSlots.CommandSlotEntryLd* entry)
    {
        bwj((CommandSlots.Slot*)entry);
    }

    internal static unsafe void DestroySlotSetApEntryKy(SlotSetAp.SlotSetApEntryKy* entry)
    {
        cte((SlotSetAp.Slot*)entry);
    }

    /// <summary>
    /// Chains through DestroyKvRef to ctz, which receives the record viewed as NativeRecord43.
    /// </summary>
    internal static unsafe void DestroyLpRef(LpRef* record)
    {
        DestroyKvRef((KvRef*)record);
    }

    internal static unsafe void DestroyKvRef(KvRef* record)
    {
        ctz((NativeRecord43*)record);
    }

    /// <summary>
    /// bpy always runs; bit 1 releases storage through cue, or through delete when bit 4 is also
    /// set, with 16 passed to either call.
    /// </summary>
    internal static unsafe void* DestroyLgBlock(SmallRecord* block, uint flags)
    {
        bpy(block);
        if ((flags & 1u) != 0u)
        {
            if ((flags & 4u) == 0u)
                cue(block, 16ul);
            else
                delete(block, 16ul);
        }
        return block;
    }

    /// <summary>
    /// ctx always runs; bit 1 releases storage through cug, or through delete when bit 4 is also
    /// set, with 8 passed to either call.
    /// </summary>
    internal static unsafe void* DestroyGxBlock(GxBlock* block, uint flags)
    {
        ctx(block);
        if ((flags & 1u) != 0u)
        {
            if ((flags & 4u) == 0u)
                cug(block, 8ul);
            else
                delete(block, 8ul);
        }
        return block;
    }

    /// <summary>
    /// ctt always runs; bit 1 releases storage through cuj, or through delete when bit 4 is also
    /// set, with 8 passed to either call.
    /// </summary>
    internal static unsafe void* DestroyGtBlock(GtBlock* block, uint flags)
    {
        ctt(block);
        if ((flags & 1u) != 0u)
        {
            if ((flags & 4u) == 0u)
                cuj(block, 8ul);
            else
                delete(block, 8ul);
        }
        return block;
    }

    /// <summary>
    /// Passes the reporter, viewed as hkDefaultError, to cvd; DestroyLogReporter below passes its
    /// reporter, viewed as hkLog.Output, to cvc.
    /// </summary>
    internal static unsafe void DestroyErrorReporter(hkVisualDebuggerReporter.ErrorReporter* reporter)
    {
        cvd((hkDefaultError*)reporter);
    }

    internal static unsafe void DestroyLogReporter(hkVisualDebuggerReporter.LogReporter* reporter)
    {
        cvc((hkLog.Output*)reporter);
    }

    /// <summary>
    /// Frees the record's handle through FreeGcHandle, leaving a zero slot.
    /// </summary>
    internal static unsafe void ReleaseMfRef(NativeRecord23* record)
    {
        FreeGcHandle((NativeRecord34*)record);
    }

    /// <summary>
    /// Reinterprets the entry as a SlotSetAv.Slot and passes it to cuz.
    /// </summary>
    internal static unsafe void DestroySlotSetAvEntry(SlotSetAv.SlotSetAvEntry* entry)
    {
        cuz((SlotSetAv.Slot*)entry);
    }
}
