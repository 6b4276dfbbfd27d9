/*
 * These RenderSurface members tie the surface to a native graphics plugin and its command signals,
 * then change what the plugin's selection widget marks. Displayables are narrowed to those
 * carrying the Displayable flag and mapped to ids or render objects. Highlight and select set
 * per-object flags, while emphasis and every clear go through native id sets reached from
 * m_plugin. Before InitializeHkgRenderSurface, or after CleanupHkgRenderSurface nulls m_plugin,
 * those sets come back null and the set-based calls report no change. The event sources each hold
 * one multicast delegate, and the DisposeCleanup methods release native objects and null their
 * pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    public sealed partial class RenderSurface
    {
        // Summary:
        //     Connects the render surface to the native graphics plugin made for it (its window, the
        //     local viewport camera, the widgets and the geometry) and to the plugin's command signals.
        internal unsafe void InitializeHkgRenderSurface(hkgVdbPlugin* plugin, hkVdbCmdSignals* pluginSignals)
        {
            // SelectionWidget and GetCameraInfo test these pointers for null, so nothing native is
            // reached until this assignment has run.
            m_plugin = plugin;
            m_pluginSignals = pluginSignals;
            m_renderCameraName = DefaultCameraName;
            m_renderCameraProperties = new CameraProperties();
            // The default name maps to the same CameraProperties instance as
            // m_renderCameraProperties, so edits made through either one show in both.
            m_cameraNameToCameraProperties[DefaultCameraName] = m_renderCameraProperties;
            InitializeHkgDisplayWorld(NativeMethods.hkgVdbPlugin__getWindow(plugin), null);
        }

        private unsafe void CleanupHkgRenderSurface()
        {
            // The render loop is stopped while m_plugin still points at the plugin; only then are
            // the pointers cleared.
            if (m_rendering)
            {
                StopRenderLoop();
            }
            m_plugin = null;
            m_pluginSignals = null;
        }

        // The stand-in display world has no lights to reset.
        private void ResetLighting()
        {
        }

        private unsafe hkgVdbCameraInfo* GetCameraInfo(string cameraName)
        {
            // Only the default camera name has native camera info; any other name, or a missing
            // plugin, gives null.
            return (m_plugin != null && cameraName == DefaultCameraName) ? NativeMethods.hkgVdbPlugin__getLocalCameraInfo(m_plugin) : null;
        }

        private void ExtractDisplayableIds(IList<VdbReadOnlyObject> displayables, ref IList<ulong> ids)
        {
            // The caller's list is replaced, not appended to. Ids keep the order of displayables,
            // duplicates included, and objects without the Displayable flag are dropped.
            ids = new List<ulong>();
            foreach (VdbReadOnlyObject displayable in displayables)
            {
                if ((displayable.Flags & ObjectFlags.Displayable) != 0)
                {
                    ids.Add(displayable.Id);
                }
            }
        }

        private IList<RenderObject> GetRenderObjects(IList<VdbReadOnlyObject> displayables)
        {
            IList<ulong> ids = null;
            ExtractDisplayableIds(displayables, ref ids);
            List<RenderObject> renderObjects = new List<RenderObject>();
            foreach (ulong id in ids)
            {
                // Ids with no render object are skipped, so the result can be shorter than the id
                // list.
                RenderObject renderObject = GetRenderObject(id);
                if (renderObject != null)
                {
                    renderObjects.Add(renderObject);
                }
            }
            return renderObjects;
        }

        public int HighlightObjects(IList<RenderObject> renderObjects)
        {
            // Only flags that actually flip are counted: for three objects with one already
            // highlighted, the result is 2.
            int changed = 0;
            foreach (RenderObject renderObject in renderObjects)
            {
                if (!renderObject.IsHighlighted)
                {
                    renderObject.IsHighlighted = true;
                    changed++;
                }
            }
            return changed;
        }

        public int HighlightObjects(IList<VdbReadOnlyObject> displayables)
        {
            return HighlightObjects(GetRenderObjects(displayables));
        }

        public int SelectObjects(IList<RenderObject> renderObjects)
        {
            int changed = 0;
            foreach (RenderObject renderObject in renderObjects)
            {
                if (!renderObject.IsSelected)
                {
                    renderObject.IsSelected = true;
                    changed++;
                }
            }
            return changed;
        }

        public int SelectObjects(IList<VdbReadOnlyObject> displayables)
        {
            return SelectObjects(GetRenderObjects(displayables));
        }

        public unsafe int EmphasizeObjects(IList<RenderObject> renderObjects)
        {
            // The set is fetched once. If it is null, the loop still runs but counts nothing and
            // returns 0. Otherwise an object counts only when add reports true.
            hkgVdbIdSet* ids = EmphasizedIds();
            int changed = 0;
            foreach (RenderObject renderObject in renderObjects)
            {
                if (ids != null && hkgVdbIdSet.add(ids, renderObject.Id))
                {
                    changed++;
                }
            }
            return changed;
        }

        public int EmphasizeObjects(IList<VdbReadOnlyObject> displayables)
        {
            return EmphasizeObjects(GetRenderObjects(displayables));
        }

        // Summary:
        //     Clears the highlighted status of the given displayables' render objects, or of all render
        //     objects when displayables is null. Returns true if any status changed.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ClearHighlightedObjects(IList<VdbReadOnlyObject> displayables)
        {
            // ClearIds does the work; HighlightedIds is null when there is no plugin, and then the
            // result is false.
            return ClearIds(HighlightedIds(), displayables);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ClearSelectedObjects(IList<VdbReadOnlyObject> displayables)
        {
            return ClearIds(SelectedIds(), displayables);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ClearEmphasizedObjects(IList<VdbReadOnlyObject> displayables)
        {
            return ClearIds(EmphasizedIds(), displayables);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ClearHighlightedAndSelectedObjects(IList<VdbReadOnlyObject> displayables)
        {
            // Both calls run before the results are combined; writing them inside one || would
            // skip clearing the selection whenever the highlight changed.
            bool highlightChanged = ClearHighlightedObjects(displayables);
            bool selectionChanged = ClearSelectedObjects(displayables);
            return highlightChanged || selectionChanged;
        }

        private unsafe bool ClearIds(hkgVdbIdSet* set, IList<VdbReadOnlyObject> displayables)
        {
            if (set == null)
            {
                // No plugin or widget means there is no set to clear, so nothing changed.
                return false;
            }
            if (displayables == null)
            {
                // A null list clears the whole set by zeroing its count; the result is true only
                // if the set held ids.
                bool any = set->m_count > 0;
                set->m_count = 0;
                return any;
            }
            IList<ulong> ids = null;
            ExtractDisplayableIds(displayables, ref ids);
            bool changed = false;
            foreach (ulong id in ids)
            {
                // The compound |= never short-circuits, so every id is removed even after an
                // earlier removal has already made changed true.
                changed |= hkgVdbIdSet.remove(set, id);
            }
            return changed;
        }

        private unsafe hkgVdbSelectionWidget* SelectionWidget()
        {
            // The chain runs plugin, then widget manager, then selection widget. The three id-set
            // getters below depend on it and return null whenever it does.
            return m_plugin != null ? NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(m_plugin)) : null;
        }

        private unsafe hkgVdbIdSet* HighlightedIds() { hkgVdbSelectionWidget* w = SelectionWidget(); return w != null ? NativeMethods.hkgVdbSelectionWidget__getHighlightedIds(w) : null; }
        private unsafe hkgVdbIdSet* SelectedIds() { hkgVdbSelectionWidget* w = SelectionWidget(); return w != null ? NativeMethods.hkgVdbSelectionWidget__getSelectedIds(w) : null; }
        private unsafe hkgVdbIdSet* EmphasizedIds() { hkgVdbSelectionWidget* w = SelectionWidget(); return w != null ? NativeMethods.hkgVdbSelectionWidget__getEmphasizedIds(w) : null; }
    }

    public class HasRenderObjectsChangedEventSource
    {
        /// <summary>
        /// The field is null while no handler is attached, and Delegate.Remove sets it back to null
        /// when the last handler leaves.
        /// </summary>
        private HasRenderObjectsChangedEventHandler m_delegate;

        public event HasRenderObjectsChangedEventHandler Event
        {
            add { m_delegate = (HasRenderObjectsChangedEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (HasRenderObjectsChangedEventHandler)Delegate.Remove(m_delegate, value); }
        }

        [SpecialName]
        public void raise_Event(RenderSurface renderSurface, [MarshalAs(UnmanagedType.U1)] bool hasRenderObjects)
        {
            // With no subscribers, raising does nothing instead of throwing.
            if (m_delegate != null)
            {
                m_delegate.Invoke(renderSurface, hasRenderObjects);
            }
        }
    }

    public class SelectionChangedEventSource
    {
        private SelectionChangedEventHandler m_delegate;

        public event SelectionChangedEventHandler Event
        {
            add { m_delegate = (SelectionChangedEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (SelectionChangedEventHandler)Delegate.Remove(m_delegate, value); }
        }

        [SpecialName]
        public void raise_Event(RenderSurface renderSurface, SelectionChangedEventArgs args)
        {
            // The same null check lets a selection change be raised with no subscribers.
            if (m_delegate != null)
            {
                m_delegate.Invoke(renderSurface, args);
            }
        }
    }

    public class CameraInputDragThresholdCrossedEventSource
    {
        private CameraInputDragThresholdCrossedEventHandler m_delegate;

        public event CameraInputDragThresholdCrossedEventHandler Event
        {
            add { m_delegate = (CameraInputDragThresholdCrossedEventHandler)Delegate.Combine(m_delegate, value); }
            remove { m_delegate = (CameraInputDragThresholdCrossedEventHandler)Delegate.Remove(m_delegate, value); }
        }

        [SpecialName]
        public void raise_Event(RenderSurface renderSurface)
        {
            // The same null check applies here; this event carries only the surface.
            if (m_delegate != null)
            {
                m_delegate.Invoke(renderSurface);
            }
        }
    }

    public sealed partial class CustomHandler
    {
        private unsafe void DisposeCleanup()
        {
            // The null check makes repeated calls do nothing. The 72-byte signaler block is freed
            // first, and only then is the reference on m_customHandler removed.
            if (m_signaler != null)
            {
                NativeMethods.RenderSurface__Memory__Free(m_signaler, 72);
                m_signaler = null;
                hkReferencedObject.removeReferenceNoCheck((hkReferencedObject*)m_customHandler);
            }
        }
    }

    public sealed partial class ProgressReporter
    {
        private unsafe void DisposeCleanup()
        {
            // Nulling the pointer after removing its reference lets a second call skip the
            // removal.
            if (m_progressReporter != null)
            {
                hkReferencedObject.removeReferenceNoCheck((hkReferencedObject*)m_progressReporter);
                m_progressReporter = null;
            }
        }
    }
}
