// Decompiler-named glue records of the C++/CLI assembly. The 8-byte ones are gcroot holders: their first
// long is a GCHandle (as an IntPtr) of the managed object named in the comment. The 16-byte ones with fields
// are hkArray views {data, size, capacity}. The slot types are hkSignal slot entries.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Each of these records is an opaque 8-byte value. NativeCppClass marks it as a native C++ type,
/// Sequential layout with Size = 8 fixes sizeof at 8, and the single private long fills that size
/// exactly. Managed code can hold, copy and take the address of such a record, but cannot name its
/// contents from outside the struct.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord01 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord02 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord03 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord04 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord05 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord06 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord07 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord08 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord09 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord10 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord11 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord12 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord13 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord14 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord15 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord16 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord17 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord18 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord20 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord21 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord22 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord23 { private long field_0; }
/// <summary>
/// The weak and strong holders have the same 8-byte shape. Whether the target can be collected
/// depends on how the stored handle was allocated, not on anything in this type, so the two kinds
/// differ only by their type names.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord24 { private long field_0; } // gcroot<Panel holder (weak)>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord25 { private long field_0; } // gcroot<HwndSource holder (weak)>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord26 { private long field_0; } // gcroot<DisposedObjectRegistry>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord27 { private long field_0; } // gcroot<ObjectsChangedEventArgs>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord28 { private long field_0; } // gcroot<RenderSurface>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord29 { private long field_0; } // gcroot<TimerNodeStateStorage>
/// <summary>
/// A delegate references its target object, so a handle to an Action also keeps that target
/// reachable for as long as the handle is held.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord30 { private long field_0; } // gcroot<Action>
/// <summary>
/// The garbage collector does not trace a long field, so copying one of these holders duplicates
/// the handle value without adding a root. Freeing the handle through one copy leaves every other
/// copy holding a value that no longer refers to a live handle.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord31 { private long field_0; } // gcroot<object>
/// <summary>
/// A ValueType reference is a boxed copy, so the handle refers to the box; changing the original
/// value after boxing does not change what this holder reaches.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord33 { private long field_0; } // gcroot<ValueType>
/// <summary>
/// The handle keeps the WeakReference object itself alive, but that object's own target can still
/// be collected, so its Target may be null when read.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord34 { private long field_0; } // gcroot<WeakReference>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord35 { private long field_0; } // gcroot<Panel>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord36 { private long field_0; } // gcroot<D3DImage>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord43 { private long field_0; }
/// <summary>
/// Size = 16 with one long field: only the first 8 bytes are a named field. The other 8 are
/// reserved space that is still counted by sizeof and copied whenever the struct is copied.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeRecord45 { private long field_0; }
/// <summary>
/// In a 64-bit process the fields sit at offsets 0, 8 and 12 and end exactly at 16. In a 32-bit
/// process the pointer takes 4 bytes and the fields end at 12, so Size = 16 pads the rest; the
/// offsets differ between the two while the total stays 16.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal unsafe struct NativeRecord46 { internal void* m_data; internal int m_size; internal int m_capacityAndFlags; } // hkArray<int>
/// <summary>
/// m_data points at m_size elements of the type named in the trailing note, so the element bytes
/// are m_size times the element size. For example, an hkArray&lt;ulong&gt; view with m_size 3 spans
/// 24 bytes, and an hkArray&lt;int&gt; view with m_size 3 spans 12.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal unsafe struct NativeRecord48 { internal void* m_data; internal int m_size; internal int m_capacityAndFlags; } // hkArray<ulong>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal unsafe struct NativeRecord51 { internal void* m_data; internal int m_size; internal int m_capacityAndFlags; } // hkArray<hkMemorySystem.MemoryStatistics.Entry>
/// <summary>
/// NativeRecord46 and NativeRecord60 have the same element type and layout but are distinct types,
/// so a pointer to one needs an explicit cast before it can be used as the other. The same holds
/// for NativeRecord48, NativeRecord62 and NativeRecord66.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal unsafe struct NativeRecord60 { internal void* m_data; internal int m_size; internal int m_capacityAndFlags; } // hkArray<int>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal unsafe struct NativeRecord62 { internal void* m_data; internal int m_size; internal int m_capacityAndFlags; } // hkArray<ulong>
/// <summary>
/// Elsewhere in this library hkStringPtr is constructed in an 8-byte allocation, which puts each
/// element here at 8 bytes; m_size 4 spans 32 bytes.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal unsafe struct NativeRecord63 { internal void* m_data; internal int m_size; internal int m_capacityAndFlags; } // hkArray<hkStringPtr>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal unsafe struct NativeRecord66 { internal void* m_data; internal int m_size; internal int m_capacityAndFlags; } // hkArray<ulong>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord68 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord69 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord71 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord72 { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeRecord73 { private long field_0; } // gcroot<hkUtf8::Utf8FromWide>

/// <summary>
/// A static class cannot be instantiated, so CommandSlots only groups its nested slot types, which
/// code names as CommandSlots.Slot and so on.
/// </summary>
internal static class CommandSlots
{
    /// <summary>
    /// Each slot group declares its own nested Slot. So CommandSlots.Slot, WindowSlots.Slot and the
    /// Slot of every SlotSet class are unrelated types of the same 8-byte size, and each must be
    /// named with its enclosing class.
    /// </summary>
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    /// <summary>
    /// Entry structs are 8 bytes each, like Slot, so an array of entries has a stride of 8 and the
    /// third entry starts 16 bytes after the first.
    /// </summary>
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CommandSlotEntry { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CommandSlotEntryIk { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CommandSlotEntryJj { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CommandSlotEntryLd { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CommandSlotEntryLe { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CommandSlotEntryLf { private long field_0; }
}
/// <summary>
/// WindowSlots follows the same pattern, with one Slot and one entry type.
/// </summary>
internal static class WindowSlots
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct WindowSlotEntry { private long field_0; }
}
internal static class SlotSetAk
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAkEntry { private long field_0; }
}
internal static class SlotSetAl
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAlEntry { private long field_0; }
}
/// <summary>
/// Like CommandSlots and SlotSetAp, SlotSetAm has several entry types; they all share the 8-byte
/// size, so they differ by type identity and not by layout.
/// </summary>
internal static class SlotSetAm
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAmEntry { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAmEntryKb { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAmEntryKw { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAmEntryKx { private long field_0; }
}
internal static class SlotSetAn
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAnEntry { private long field_0; }
}
internal static class SlotSetAo
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAoEntry { private long field_0; }
}
/// <summary>
/// SlotSetAp has no plain SlotSetApEntry, only the three suffixed entry types.
/// </summary>
internal static class SlotSetAp
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetApEntryKy { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetApEntryKz { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetApEntryLa { private long field_0; }
}
internal static class SlotSetAq
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAqEntry { private long field_0; }
}
internal static class SlotSetAr
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetArEntry { private long field_0; }
}
internal static class SlotSetAt
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAtEntry { private long field_0; }
}
internal static class SlotSetAu
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAuEntry { private long field_0; }
}
internal static class SlotSetAv
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAvEntry { private long field_0; }
}
internal static class SlotSetAw
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAwEntry { private long field_0; }
}
internal static class SlotSetAx
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAxEntry { private long field_0; }
}
internal static class SlotSetAy
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAyEntry { private long field_0; }
}
internal static class SlotSetAz
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetAzEntry { private long field_0; }
}
internal static class SlotSetBa
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetBaEntry { private long field_0; }
}
internal static class SlotSetBb
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetBbEntry { private long field_0; }
}
internal static class SlotSetBc
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetBcEntry { private long field_0; }
}
internal static class SlotSetFz
{
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Slot { private long field_0; }
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SlotSetFzEntry { private long field_0; }
}

/// <summary>
/// SmallRecord has the same 16-byte shape as NativeRecord45: one named long followed by 8 bytes of
/// reserved space.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 16)] internal struct SmallRecord { private long field_0; }
/// <summary>
/// GxBlock, GtBlock, GzBase, KvRef and LpRef are further opaque 8-byte values, with the same
/// single-long layout as the holders above.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GxBlock { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GtBlock { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GzBase { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct KvRef { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LpRef { private long field_0; }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)] internal struct gd { private long field_0; }
