// The flat native calls of the C++/CLI glue (Type__method names as the decompiler left them, and the
// NativeCalls/NativePerformanceTelemetry names the VDBClientCLI handlers use for the same helpers).
// They forward to the native stand-in in stubs/Havok. The hkg plugin objects declared opaque in this
// assembly keep their parts in their first pointer slots: plugin {widget manager, geometry control, window,
// local viewport camera info}, widget manager {selection widget}, selection widget {highlighted, selected,
// emphasized id sets}, window {timer running, viewport}; a viewport keeps one movement key per direction.
using System;

namespace Havok.Vdb
{
    /// <summary>
    /// Each wrapper either reads a part of an opaque native object or forwards to one native call.
    /// Callers chain them, such as plugin to widget manager to selection widget to id set.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// Treats obj as an array of pointers and returns the one stored at index. A null obj
        /// yields null, so a null anywhere in a getter chain becomes null at the end instead of
        /// faulting. For example,
        /// hkgVdbSelectionWidget__getSelectedIds(hkgVdbWidgetManager__getSelectionWidget(null))
        /// returns null.
        /// </summary>
        private static T* Slot<T>(void* obj, int index) where T : unmanaged { return obj != null ? ((T**)obj)[index] : null; }

        internal static hkgVdbWidgetManager* hkgVdbPlugin__getWidgetManager(hkgVdbPlugin* plugin) { return Slot<hkgVdbWidgetManager>(plugin, 0); }
        internal static hkgVdbGeometryControl* hkgVdbPlugin__getGeometryControl(hkgVdbPlugin* plugin) { return Slot<hkgVdbGeometryControl>(plugin, 1); }
        internal static hkgWindow* hkgVdbPlugin__getWindow(hkgVdbPlugin* plugin) { return Slot<hkgWindow>(plugin, 2); }
        internal static hkgVdbCameraInfo* hkgVdbPlugin__getLocalCameraInfo(hkgVdbPlugin* plugin) { return Slot<hkgVdbCameraInfo>(plugin, 3); }
        /// <summary>
        /// Returns its argument unchanged, because the value passed in already is the plugin.
        /// </summary>
        internal static hkgVdbPlugin* hkgVdbClient__getInternalPluginValue(hkgVdbPlugin* plugin) { return plugin; }
        internal static hkgVdbSelectionWidget* hkgVdbWidgetManager__getSelectionWidget(hkgVdbWidgetManager* manager) { return Slot<hkgVdbSelectionWidget>(manager, 0); }
        internal static hkgVdbIdSet* hkgVdbSelectionWidget__getHighlightedIds(hkgVdbSelectionWidget* widget) { return Slot<hkgVdbIdSet>(widget, 0); }
        internal static hkgVdbIdSet* hkgVdbSelectionWidget__getSelectedIds(hkgVdbSelectionWidget* widget) { return Slot<hkgVdbIdSet>(widget, 1); }
        internal static hkgVdbIdSet* hkgVdbSelectionWidget__getEmphasizedIds(hkgVdbSelectionWidget* widget) { return Slot<hkgVdbIdSet>(widget, 2); }
        internal static int hkgVdbIdSet__count(hkgVdbIdSet* set) { return hkgVdbIdSet.count(set); }
        /// <summary>
        /// Returns the address of the container embedded in the control, not a stored pointer, so
        /// it is only usable while the control itself lives.
        /// </summary>
        internal static hkgVdbRenderObjectContainer* hkgVdbGeometryControl__getRenderObjectContainer(hkgVdbGeometryControl* control) { return control != null ? &control->m_container : null; }
        /// <summary>
        /// A null container counts as empty, giving 0.
        /// </summary>
        internal static int hkgVdbRenderObjectContainer__count(hkgVdbRenderObjectContainer* container) { return container != null ? container->m_count : 0; }
        /// <summary>
        /// Writes 1 into the first eight bytes of the window, its timer-running slot, and timerStop
        /// writes 0 there. Null windows are ignored by both.
        /// </summary>
        internal static void hkgWindowWpf__timerStart(hkgWindowWpf* window) { if (window != null) *(long*)window = 1; }
        internal static void hkgWindowWpf__timerStop(hkgWindowWpf* window) { if (window != null) *(long*)window = 0; }
        /// <summary>
        /// Viewports follow the timer slot, so viewport index 0 is read from slot 1 and index 2
        /// from slot 3.
        /// </summary>
        internal static hkgViewport* RenderWindowWindowsWpf__getViewport(hkgWindow* window, int index) { return Slot<hkgViewport>(window, 1 + index); }
        /// <summary>
        /// A viewport keeps one signed byte per direction, at the byte offset equal to the
        /// direction's enum value. A direction whose value is 2 writes byte 2.
        /// </summary>
        internal static void hkgViewport__setKey(hkgViewport* viewport, HKG_KEY_NAVIGATION_DIRECTION direction, sbyte key) { if (viewport != null) ((sbyte*)viewport)[(int)direction] = key; }

        /// <summary>
        /// From here on the pointers are dereferenced without a null test, so callers must pass
        /// live objects.
        /// </summary>
        internal static hkVdbConnection* hkVdbClient__getConnection(hkVdbClient* client, hkVdbConnectionUse.Enum use) { return client->getConnection(use); }
        internal static hkVdbDisplayHandler* hkVdbClient__getDisplayHandler(hkVdbClient* client) { return client->m_displayHandler; }
        internal static hkVdbCmdSignals* hkVdbClient__getSignals(hkVdbClient* client) { return client->m_signals; }
        internal static hkVdbCustomHandler* hkVdbClient__getCustomHandler(hkVdbClient* client) { return client->m_customHandler; }
        internal static void* hkVdbConnection__getMessenger(hkVdbConnection* connection) { return connection->m_messenger; }
        internal static bool hkVdbDisplayHandler__isCategoryEnabled(hkVdbDisplayHandler* handler, int categoryId) { return handler->isCategoryEnabled(categoryId); }
        internal static void hkVdbCmdSignals__activate(hkVdbCmdSignals* signals, hkVdbCmdSignals* pluginSignals) { signals->activate(pluginSignals); }
        internal static void hkVdbCmdSignals__deactivate(hkVdbCmdSignals* signals, hkVdbCmdSignals* pluginSignals) { signals->deactivate(pluginSignals); }
        internal static void hkReferencedObject__addReference(hkReferencedObject* obj) { hkReferencedObject.referenceNoCheck(obj); }

        /// <summary>
        /// The three stopwatch calls act on whatever object singletonInstance returns, forwarding
        /// start, stop and reset directly.
        /// </summary>
        internal static hkStopwatch* StopWatch__singletonInstance() { return hkStopwatch.singletonInstance(); }
        internal static void StopWatch__start(hkStopwatch* watch) { watch->start(); }
        internal static void StopWatch__stop(hkStopwatch* watch) { watch->stop(); }
        internal static void StopWatch__reset(hkStopwatch* watch) { watch->reset(); }

        /// <summary>
        /// Free passes the size along with the pointer to hkMemHeap.free, so callers must keep the
        /// size they allocated with.
        /// </summary>
        internal static void* RenderSurface__Memory__Alloc(int size) { return hkMemHeap.alloc(size); }
        internal static void RenderSurface__Memory__Free(void* p, int size) { hkMemHeap.free(p, size); }

        /// <summary>
        /// Builds the signaler in place in memory the caller supplies, such as a block from
        /// hkMemSmallBlockAlloc, and hands back the same pointer.
        /// </summary>
        internal static CustomHandlerSignaler* CustomHandlerSignaler__CustomHandlerSignaler(CustomHandlerSignaler* signaler, CustomHandler handler, hkVdbClient* client)
        {
            *signaler = new CustomHandlerSignaler(handler, client);
            return signaler;
        }
    }

    /// <summary>
    /// Both allocators here and in NativeMethods go to hkMemHeap, so a block taken through one set
    /// of names can be freed through the other with the same size.
    /// </summary>
    internal static unsafe class NativeCalls
    {
        internal static void* hkMemSmallBlockAlloc(int size) { return hkMemHeap.alloc(size); }
        internal static void hkMemSmallBlockFree(void* p, int size) { hkMemHeap.free(p, size); }
    }

    internal static unsafe class NativePerformanceTelemetry
    {
        /// <summary>
        /// Nothing new is created: every mark type is the shared stopwatch singleton, and Mark
        /// restarts that one watch.
        /// </summary>
        internal static hkStopwatch* CreateMarkType() { return hkStopwatch.singletonInstance(); }
        internal static void Mark(hkStopwatch* watch) { watch->start(); }
    }
}
