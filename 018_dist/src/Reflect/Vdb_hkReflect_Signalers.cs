// The native signalers' constructors: each holds its managed handler through a GCHandle of a
// WeakReference in its first long (the NativeRecord34 layout that Module1.GetWeakTarget reads).
using System;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    internal static class SignalerTarget
    {
        internal static long Alloc(object handler) { return GCHandle.ToIntPtr(GCHandle.Alloc(new WeakReference(handler))).ToInt64(); }

        internal static void Free(ref long handle)
        {
            if (handle != 0L) GCHandle.FromIntPtr(new IntPtr(handle)).Free();
            handle = 0L;
        }
    }

    internal unsafe partial struct CustomHandlerSignaler
    {
        internal CustomHandlerSignaler(CustomHandler handler, hkVdbClient* client) { field_0 = SignalerTarget.Alloc(handler); }
    }

    internal unsafe partial struct CustomPatchReportHandlerSignaler
    {
        internal CustomPatchReportHandlerSignaler(CustomPatchReportHandler handler, hkVdbClient* client) { field_0 = SignalerTarget.Alloc(handler); }
    }

    internal unsafe partial struct FileHandlerSignaler
    {
        internal FileHandlerSignaler(FileHandler handler, hkVdbClient* client) { field_0 = SignalerTarget.Alloc(handler); }
    }

    internal unsafe partial struct TextHandlerSignaler
    {
        internal TextHandlerSignaler(TextHandler handler, hkVdbClient* client) { field_0 = SignalerTarget.Alloc(handler); }
    }

    internal unsafe partial struct PlaybackHandlerSignaler
    {
        internal PlaybackHandlerSignaler(PlaybackHandler handler, hkVdbClient* client) { field_0 = SignalerTarget.Alloc(handler); }
    }

    internal unsafe partial struct ProcessHandlerSignaler
    {
        internal ProcessHandlerSignaler(ProcessHandler handler, hkVdbClient* client) { field_0 = SignalerTarget.Alloc(handler); }

        // Native: re-announces the tweakers of the registered processes; the stand-in client registers none.
        internal void callAvailableTweakerCallback() { }

        internal void Dispose() { SignalerTarget.Free(ref field_0); }
    }

    internal unsafe partial struct SetupHandlerSignaler
    {
        internal SetupHandlerSignaler(SetupHandler handler, hkVdbClient* client) { field_0 = SignalerTarget.Alloc(handler); }

        // Native: re-announces the server settings tweaker; the stand-in server has none.
        internal void callAvailableTweakerCallback() { }

        internal void Dispose() { SignalerTarget.Free(ref field_0); }
    }
}
