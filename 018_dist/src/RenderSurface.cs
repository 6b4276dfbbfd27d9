using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections;

namespace Havok.Vdb
{
    // Summary:
    //     Represents a render surface, which can display render objects.
    //
    //     Important: the order that you reference these renderables in the public functions
    //     determines the priority of these objects, in case of a tie-break situation. So a
    //     renderable in position 0 has a higher draw priority than one in position 1.
    public sealed partial class RenderSurface : IDisposable
    {
        /// <summary>
        /// The event sources are readonly and created in the constructor, so subscribers can attach
        /// before the surface is initialized.
        /// </summary>
        public readonly HasRenderObjectsChangedEventSource HasRenderObjectsChanged;
        public readonly SelectionChangedEventSource SelectionChanged;
        public readonly CameraInputDragThresholdCrossedEventSource CameraInputDragThresholdCrossed;

        /// <summary>
        /// Native pointers owned through this wrapper; m_plugin and m_pluginSignals stay null until
        /// initialization.
        /// </summary>
        private unsafe RenderSurfaceSignaler* m_signaler;
        private bool m_rendering;
        private bool m_hadRenderObjects;
        private bool m_displayOptionsSet;
        private long m_drawFrameTicks;
        private Point m_capturedMousePosition;
        private Color m_clearColor;
        private string m_renderCameraName;
        private CameraController m_renderCameraController;
        private IList<CameraController> m_cameraControllers;
        private CameraProperties m_renderCameraProperties;
        private IDictionary<string, CameraProperties> m_cameraNameToCameraProperties;
        private IList<RenderWidget> m_widgets;
        private unsafe hkgVdbPlugin* m_plugin;
        private unsafe hkVdbCmdSignals* m_pluginSignals;
        private unsafe hkVdbClient* m_client;

        /// <summary>
        /// The single-byte bool marshaling on hasRenderObjects matches a caller passing a native
        /// one-byte bool.
        /// </summary>
        internal void OnHasRenderObjectsChanged([MarshalAs(UnmanagedType.U1)] bool hasRenderObjects)
        {
            HasRenderObjectsChanged.raise_Event(this, hasRenderObjects);
        }

        internal void OnSelectionChanged(SelectionChangedEventArgs args)
        {
            SelectionChanged.raise_Event(this, args);
        }

        internal void OnCameraInputDragThresholdCrossedEventHandler()
        {
            CameraInputDragThresholdCrossed.raise_Event(this);
        }

        // Summary:
        //     The color the render surface is cleared to when nothing is being displayed.
        //      This value must be in the range [0-255].
        public Color ClearColor { get { return m_clearColor; } private set { m_clearColor = value; } }

        // Summary:
        //     The name of the camera that is being used to render the scene.
        public string RenderCameraName { get { return m_renderCameraName; } }

        // Summary:
        //     The name of the default camera.
        //
        //     <property type="string">A string containing the name of the default camera.</property>
        public string DefaultCameraName { get { return "Local Viewport Camera"; } }

        // Summary:
        //     Gets or sets whether the render camera is locked to the local viewport
        //     camera.
        //
        //     If the render camera is locked to the local viewport camera, then changes
        //     to the local viewport camera are seen through the render camera.
        //
        //     <property type="bool">
        //     true to have the render camera mimic the local viewport camera.
        //     false to keep the render camera at its location.
        //     </property>
        public bool LockToRenderCamera { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        // Summary:
        //     Gets or sets whether the light is locked to the camera
        //
        //     If the light is locked to the camera, then changes
        //     to the camera are seen through the renderer.
        //
        //     <property type="bool">
        //     true to have the light mimic the camera.
        //     false to keep the light at its location.
        //     </property>
        public bool LockLightToCamera { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        // Summary:
        //     Gets or sets the camera the render camera is using. This getter returns null
        //     if no camera is used.
        //
        //     <property type="RenderCameraController">
        //     The camera that the render camera is using.
        //     </property>
        //
        // Exceptions:
        //   System.InvalidOperationException:
        //     The property is set before the render surface is initialized.
        public unsafe CameraController RenderCameraController
        {
            get
            {
                return m_renderCameraController;
            }
            set
            {
                // Setting the controller needs the native plugin, because IsCameraLocal queries
                // camera info. Getting it does not, and before initialization the getter returns
                // whatever was last stored, which is initially null.
                if (m_plugin == null)
                {
                    throw new InvalidOperationException("Cannot set render camera controller before initializing");
                }
                // Controllers are enabled and disabled only when the current render camera is
                // local, meaning its camera info has type CI_PERSP. For any other camera the new
                // controller is stored without touching either controller's enabled state. The old
                // controller is disabled before the new one is enabled. Assigning the controller
                // that is already set therefore leaves it enabled.
                if (IsCameraLocal(m_renderCameraName))
                {
                    CameraController oldCameraController = m_renderCameraController;
                    if (oldCameraController != null)
                    {
                        oldCameraController.SetEnabled(false);
                    }
                    if (value != null)
                    {
                        value.SetEnabled(true);
                    }
                }
                m_renderCameraController = value;
            }
        }

        // Summary:
        //     Read render camera state.
        //
        //     <property type="CameraProperties">
        //     The render camera's intrinsic properties.
        //     </property>
        public CameraProperties RenderCameraProperties { get { return m_renderCameraProperties; } }

        // Summary:
        //     Returns a read-only list of camera controllers.
        //
        //     <property type="IReadOnlyList&lt;CameraController&gt;">
        //     A read-only list of camera controllers.
        //     </property>
        public IReadOnlyList<CameraController> CameraControllers {
            // The cast relies on m_cameraControllers holding a List<CameraController>, which the
            // constructor sets. AsReadOnly wraps the live list, so later changes to the
            // controllers show through the returned view.
            get { return (m_cameraControllers as List<CameraController>).AsReadOnly(); }
        }

        // Summary:
        //     Clears all render objects that are being highlighted.
        //
        // Returns:
        //     True if at least one render object's highlighted status was changed.
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ClearHighlightedObjects()
        {
            return ClearHighlightedObjects((IList<VdbReadOnlyObject>)null);
        }

        // Summary:
        //     Highlights the specified render objects. This will unhighlight any other render
        //     objects.
        //
        // Parameters:
        //   renderObjects:
        //     The render objects to highlight.
        //
        // Returns:
        //     The number of render objects whose highlighted status changed.
        public int SetHighlightedObjects(IList<RenderObject> renderObjects)
        {
            // The clear's result is discarded, so the returned count covers only objects newly
            // highlighted by HighlightObjects. Objects that were merely unhighlighted by the clear
            // are not counted.
            ClearHighlightedObjects((IList<VdbReadOnlyObject>)null);
            return HighlightObjects(renderObjects);
        }

        // Summary:
        //     Highlights the specified displayables. This will unhighlight any other render
        //     objects.
        //
        // Parameters:
        //   displayables:
        //     The displayables whose render objects to highlight.
        //
        // Returns:
        //     The number of render objects whose highlighted status changed.
        public int SetHighlightedObjects(IList<VdbReadOnlyObject> displayables)
        {
            // As with the RenderObject overload, only objects changed by HighlightObjects are
            // counted, not those cleared first.
            ClearHighlightedObjects((IList<VdbReadOnlyObject>)null);
            return HighlightObjects(displayables);
        }

        // Summary:
        //     Gets the number of objects that are being highlighted.
        //
        //     <property type="int">
        //     The number of objects that are being highlighted.
        //     </property>
        public unsafe int HighlightedObjectCount
        {
            get {
                hkgVdbSelectionWidget* selectionWidget;
                hkgVdbPlugin* plugin = this.m_plugin;
                // Returns 0 when the surface is not initialized or the plugin has no selection
                // widget, instead of throwing.
                return ((plugin != null && (selectionWidget = NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(plugin))) != null) ? NativeMethods.hkgVdbIdSet__count(NativeMethods.hkgVdbSelectionWidget__getHighlightedIds(selectionWidget)) : 0);
            }
        }

        // Summary:
        //     Clears all render objects that are selected.
        //
        // Returns:
        //     True if at least one render object's selected status was changed.
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ClearSelectedObjects()
        {
            return ClearSelectedObjects((IList<VdbReadOnlyObject>)null);
        }

        // Summary:
        //     Selects the specified render objects. This will deselect any other render
        //     objects.
        //
        // Parameters:
        //   renderObjects:
        //     The render objects to select.
        //
        // Returns:
        //     The number of render objects whose selected status changed.
        public int SetSelectedObjects(IList<RenderObject> renderObjects)
        {
            // The clear runs first and its result is dropped. The returned number counts only
            // objects changed by SelectObjects.
            ClearSelectedObjects((IList<VdbReadOnlyObject>)null);
            return SelectObjects(renderObjects);
        }

        // Summary:
        //     Selects the specified displayables. This will deselect any other render
        //     objects.
        //
        // Parameters:
        //   displayables:
        //     The displayables whose render objects to select.
        //
        // Returns:
        //     The number of render objects whose selected status changed.
        public int SetSelectedObjects(IList<VdbReadOnlyObject> displayables)
        {
            ClearSelectedObjects((IList<VdbReadOnlyObject>)null);
            return SelectObjects(displayables);
        }

        // Summary:
        //     Gets the number of objects that are being selected.
        //
        //     <property type="int">
        //     The number of objects that are being selected.
        //     </property>
        public unsafe int SelectedObjectCount
        {
            get {
                hkgVdbSelectionWidget* selectionWidget;
                hkgVdbPlugin* plugin = this.m_plugin;
                // Returns 0 both before initialization and when there is no selection widget.
                return ((plugin != null && (selectionWidget = NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(plugin))) != null) ? NativeMethods.hkgVdbIdSet__count(NativeMethods.hkgVdbSelectionWidget__getSelectedIds(selectionWidget)) : 0);
            }
        }

        // Summary:
        //     Clears all render objects that are being emphasized.
        //
        // Returns:
        //     True if at least one render object's emphasized status was changed.
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ClearEmphasizedObjects()
        {
            return ClearEmphasizedObjects((IList<VdbReadOnlyObject>)null);
        }

        // Summary:
        //     Emphasizes the specified render objects. This will deemphasize any other render
        //     objects.
        //
        // Parameters:
        //   renderObjects:
        //     The render objects to emphasize.
        //
        // Returns:
        //     The number of render objects whose emphasized status changed.
        public int SetEmphasizedObjects(IList<RenderObject> renderObjects)
        {
            // The clear runs first and its result is dropped. The returned number counts only
            // objects changed by EmphasizeObjects.
            ClearEmphasizedObjects((IList<VdbReadOnlyObject>)null);
            return EmphasizeObjects(renderObjects);
        }

        // Summary:
        //     Emphasizes the specified displayables. This will deemphasize any other render
        //     objects.
        //
        // Parameters:
        //   displayables:
        //     The displayables whose render objects to emphasize.
        //
        // Returns:
        //     The number of render objects whose emphasized status changed.
        public int SetEmphasizedObjects(IList<VdbReadOnlyObject> displayables)
        {
            ClearEmphasizedObjects((IList<VdbReadOnlyObject>)null);
            return EmphasizeObjects(displayables);
        }

        // Summary:
        //     Gets the number of objects that are being emphasized.
        //
        //     <property type="int">
        //     The number of objects that are being emphasized.
        //     </property>
        public unsafe int EmphasizedObjectCount
        {
            get {
                hkgVdbSelectionWidget* selectionWidget;
                hkgVdbPlugin* plugin = this.m_plugin;
                // Returns 0 both before initialization and when there is no selection widget.
                return ((plugin != null && (selectionWidget = NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(plugin))) != null) ? NativeMethods.hkgVdbIdSet__count(NativeMethods.hkgVdbSelectionWidget__getEmphasizedIds(selectionWidget)) : 0);
            }
        }

        // Summary:
        //     Clears all render objects that are being highlighted or selected.
        //
        // Returns:
        //     True if at least one render object's highlighted or selected status was changed.
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ClearHighlightedAndSelectedObjects()
        {
            return ClearHighlightedAndSelectedObjects((IList<VdbReadOnlyObject>)null);
        }

        // Summary:
        //     Returns true if the export cateogry id is enabled and false otherwise. The category
        //     ID corresponds to the row and column id of the checkbox control in the Category
        //     Control window if it is shown.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsCategoryEnabled(int categoryId)
        {
            // This goes through m_client's display handler and does not check m_plugin, so it does
            // not depend on the render surface having been initialized.
            return NativeMethods.hkVdbDisplayHandler__isCategoryEnabled(NativeMethods.hkVdbClient__getDisplayHandler(m_client), categoryId);
        }

        // Summary:
        //     This is a read-only list of the widgets that have been added to the render
        //     surface.
        //
        // Remarks:
        //     This property is read-only. To add a widget to the render surface, use RenderWidget.AddToRenderSurface.
        //      To remove a widget from the render surface, use RenderWidget.RemoveRenderWidget.
        //     <property type="IReadOnlyList&lt;RenderWidget&gt;">
        //     A read-only list of the widgets that have been associated with the render
        //     surface.
        //     </property>
        public IReadOnlyList<RenderWidget> Widgets {
            get {
                // The cast relies on the constructor's List<RenderWidget>. The read-only wrapper
                // reflects later additions and removals.
                return (this.m_widgets as List<RenderWidget>).AsReadOnly();
            }
        }

        // Summary:
        //     Returns a render object created from a displayable.
        //
        // Parameters:
        //   displayable:
        //     Displayable to get the render object from.
        public unsafe RenderObject GetObjectRenderObject(VdbReadOnlyObject displayable)
        {
            if (m_plugin != null)
            {
                IList<VdbReadOnlyObject> displayables;
                // ids starts as null, and the ref call is relied on to assign it before Count is
                // read. Only the first extracted id is used even if the displayable yields
                // several. When it yields none, the method falls through to return null.
                IList<ulong> ids = null;
                displayables = new List<VdbReadOnlyObject>();
                displayables.Add(displayable);
                ExtractDisplayableIds(displayables, ref ids);
                if (ids.Count > 0)
                {
                    hkgVdbGeometryControl* geometryControl = NativeMethods.hkgVdbPlugin__getGeometryControl(NativeMethods.hkgVdbClient__getInternalPluginValue(m_plugin));
                    hkgVdbSelectionWidget* selectionWidget = NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(m_plugin));
                    // The render object wraps the same geometry control and selection widget as
                    // GetRenderObject, keyed by the extracted id.
                    return new RenderObjectImpl(geometryControl, selectionWidget, ids[0], -1);
                }
            }
            return null;
        }

        // Summary:
        //     Returns a render object with the specifed ID from the plugin.
        //
        // Parameters:
        //   id:
        //     The unique ID of the render object in the plugin.
        public unsafe RenderObject GetRenderObject(ulong id)
        {
            hkgVdbPlugin* plugin = this.m_plugin;
            // When the plugin is missing or has no selection widget, the result is null rather
            // than an exception. The id itself is not checked against the render object container.
            if ((plugin != null && NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(plugin)) != null))
            {
                hkgVdbGeometryControl* geometryControl = NativeMethods.hkgVdbPlugin__getGeometryControl(NativeMethods.hkgVdbClient__getInternalPluginValue(plugin));
                hkgVdbSelectionWidget* selectionWidget = NativeMethods.hkgVdbWidgetManager__getSelectionWidget(NativeMethods.hkgVdbPlugin__getWidgetManager(plugin));
                return new RenderObjectImpl(geometryControl, selectionWidget, id, -1);
            }
            return null;
        }

        // Summary:
        //     Retrieves the camera properties for a named camera.
        //
        // Returns:
        //     The camera properties for a given camera, or null if no such camera was found.
        public CameraProperties GetCameraProperties(string cameraName)
        {
            CameraProperties properties = null;
            // Dictionary lookup with a null cameraName throws ArgumentNullException. An unknown
            // name returns null.
            if (m_cameraNameToCameraProperties.ContainsKey(cameraName))
            {
                properties = m_cameraNameToCameraProperties[cameraName];
            }
            return properties;
        }

        // Summary:
        //     Gets the number of displayables that are being rendered in this render basket,
        //     not including objects that may have unknown IDs.
        //
        //     <property type="int">
        //     The number of displayables that have a known displayable id, i.e. not including
        //     ones that have unknown ids.
        //     </property>
        public unsafe int RenderObjectCount
        {
            get {
                hkgVdbPlugin* plugin = this.m_plugin;
                // Before initialization the count is 0, so HasRenderObjects is false.
                return ((plugin != null) ? NativeMethods.hkgVdbRenderObjectContainer__count(NativeMethods.hkgVdbGeometryControl__getRenderObjectContainer(NativeMethods.hkgVdbPlugin__getGeometryControl(NativeMethods.hkgVdbClient__getInternalPluginValue(plugin)))) : 0);
            }
        }

        // Summary:
        //     Returns true if the render surface is rendering any objects.
        public bool HasRenderObjects { [return: MarshalAs(UnmanagedType.U1)] get { return RenderObjectCount > 0; } }

        // Summary:
        //     Starts the rendering process.
        //
        //      Creates the draw loop if it is not yet created.
        public unsafe void StartRenderLoop()
        {
            if (!m_rendering)
            {
                if (m_plugin == null)
                {
                    throw new InvalidOperationException("Cannot start render loop without initializing");
                }
                // Only the remote connection is checked. The loop may not start once a remote
                // connection exists and already has a messenger, so StartRenderLoop must be called
                // before the client connects.
                hkVdbConnection* connection = NativeMethods.hkVdbClient__getConnection(m_client, hkVdbConnectionUse.Enum.USE_REMOTE);
                if (connection != null && NativeMethods.hkVdbConnection__getMessenger(connection) != null)
                {
                    throw new InvalidOperationException("Cannot start render loop after connecting the client");
                }
                // The flag is set before the signals are activated and the timer is started. A
                // second StartRenderLoop call is a no-op even while the timer is suspended. After
                // SuspendRenderLoop, restart with ResumeRenderLoop, not StartRenderLoop.
                m_rendering = true;
                NativeMethods.hkVdbCmdSignals__activate(NativeMethods.hkVdbClient__getSignals(m_client), m_pluginSignals);
                ResumeRenderLoop();
            }
        }

        // Summary:
        //     Suspends the rendering loop. Does not deallocate rendering resources. Modification
        //     to Resources while the render loop is suspended might not be shown correctly
        //     when the render loop is resumed; to avoid this issue, call StopRenderLoop instead.
        public unsafe void SuspendRenderLoop()
        {
            hkgVdbPlugin* plugin = this.m_plugin;
            if (plugin == null)
            {
                throw new InvalidOperationException("Cannot suspend render loop without initializing");
            }
            // Suspending only stops the window timer. m_rendering and the plugin signal activation
            // are left unchanged, so StopRenderLoop still does a full stop afterwards.
            NativeMethods.hkgWindowWpf__timerStop((hkgWindowWpf*)NativeMethods.hkgVdbPlugin__getWindow(plugin));
        }

        // Summary:
        //     Resumes a suspended render loop. Causes the renderer to update its Resource
        //     to the latest incoming data and it will be rendered in next update.
        public unsafe void ResumeRenderLoop()
        {
            hkgVdbPlugin* plugin = this.m_plugin;
            if (plugin == null)
            {
                throw new InvalidOperationException("Cannot resume render loop without initializing");
            }
            NativeMethods.hkgWindowWpf__timerStart((hkgWindowWpf*)NativeMethods.hkgVdbPlugin__getWindow(plugin));
        }

        // Summary:
        //     Stops the rendering process.
        public unsafe void StopRenderLoop()
        {
            if (m_rendering)
            {
                m_rendering = false;
                // Signals are deactivated before the timer is stopped, and only when the loop was
                // started. Calling StopRenderLoop twice, or without a prior start, does nothing
                // and never throws.
                NativeMethods.hkVdbCmdSignals__deactivate(NativeMethods.hkVdbClient__getSignals(m_client), m_pluginSignals);
                SuspendRenderLoop();
            }
        }

        // Summary:
        //     Sets the keys to navigate the camera from keyboard.
        //
        // Parameters:
        //   direction:
        //     Which direction to move the camera.
        //
        //   key:
        //     The key that would navigates the camera.
        public unsafe void SetMovementKey(KeyNavigationDirection direction, Key key)
        {
            hkgVdbPlugin* plugin = this.m_plugin;
            if ((plugin != null && NativeMethods.hkgVdbPlugin__getWindow(plugin) != null))
            {
                // Only viewport 0 of the plugin window receives the key binding.
                hkgViewport* viewport = NativeMethods.RenderWindowWindowsWpf__getViewport(NativeMethods.hkgVdbPlugin__getWindow(plugin), 0);
                HKG_KEYBOARD_VKEY nativeKey;
                switch (key)
                {
                    case Key.Back:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_BACK;
                        break;
                    }
                    case Key.Tab:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_TAB;
                        break;
                    }
                    case Key.Enter:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_RETURN;
                        break;
                    }
                    case Key.CapsLock:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_CAPITAL;
                        break;
                    }
                    case Key.Escape:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_ESCAPE;
                        break;
                    }
                    case Key.Space:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_SPACE;
                        break;
                    }
                    case Key.End:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_END;
                        break;
                    }
                    case Key.Home:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_HOME;
                        break;
                    }
                    case Key.Left:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_LEFT;
                        break;
                    }
                    case Key.Up:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_UP;
                        break;
                    }
                    case Key.Right:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_RIGHT;
                        break;
                    }
                    case Key.Down:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_DOWN;
                        break;
                    }
                    case Key.Insert:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_INSERT;
                        break;
                    }
                    case Key.Delete:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_DELETE;
                        break;
                    }
                    case Key.D0:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_0;
                        break;
                    }
                    case Key.D1:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_1;
                        break;
                    }
                    case Key.D2:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_2;
                        break;
                    }
                    case Key.D3:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_3;
                        break;
                    }
                    case Key.D4:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_4;
                        break;
                    }
                    case Key.D5:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_5;
                        break;
                    }
                    case Key.D6:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_6;
                        break;
                    }
                    case Key.D7:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_7;
                        break;
                    }
                    case Key.D8:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_8;
                        break;
                    }
                    case Key.D9:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_9;
                        break;
                    }
                    case Key.A:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_A;
                        break;
                    }
                    case Key.B:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_B;
                        break;
                    }
                    case Key.C:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_C;
                        break;
                    }
                    case Key.D:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_D;
                        break;
                    }
                    case Key.E:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_E;
                        break;
                    }
                    case Key.F:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F;
                        break;
                    }
                    case Key.G:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_G;
                        break;
                    }
                    case Key.H:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_H;
                        break;
                    }
                    case Key.I:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_I;
                        break;
                    }
                    case Key.J:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_J;
                        break;
                    }
                    case Key.K:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_K;
                        break;
                    }
                    case Key.L:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_L;
                        break;
                    }
                    case Key.M:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_M;
                        break;
                    }
                    case Key.N:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_N;
                        break;
                    }
                    case Key.O:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_O;
                        break;
                    }
                    case Key.P:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_P;
                        break;
                    }
                    case Key.Q:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_Q;
                        break;
                    }
                    case Key.R:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_R;
                        break;
                    }
                    case Key.S:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_S;
                        break;
                    }
                    case Key.T:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_T;
                        break;
                    }
                    case Key.U:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_U;
                        break;
                    }
                    case Key.V:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_V;
                        break;
                    }
                    case Key.W:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_W;
                        break;
                    }
                    case Key.X:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_X;
                        break;
                    }
                    case Key.Y:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_Y;
                        break;
                    }
                    case Key.Z:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_Z;
                        break;
                    }
                    case Key.LWin:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_LWIN;
                        break;
                    }
                    case Key.RWin:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_RWIN;
                        break;
                    }
                    case Key.Apps:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_APPS;
                        break;
                    }
                    case Key.NumPad0:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD0;
                        break;
                    }
                    case Key.NumPad1:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD1;
                        break;
                    }
                    case Key.NumPad2:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD2;
                        break;
                    }
                    case Key.NumPad3:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD3;
                        break;
                    }
                    case Key.NumPad4:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD4;
                        break;
                    }
                    case Key.NumPad5:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD5;
                        break;
                    }
                    case Key.NumPad6:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD6;
                        break;
                    }
                    case Key.NumPad7:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD7;
                        break;
                    }
                    case Key.NumPad8:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD8;
                        break;
                    }
                    case Key.NumPad9:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMPAD9;
                        break;
                    }
                    case Key.Multiply:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_MULTIPLY;
                        break;
                    }
                    case Key.Add:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_ADD;
                        break;
                    }
                    case Key.Separator:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_SEPARATOR;
                        break;
                    }
                    case Key.Subtract:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_SUBTRACT;
                        break;
                    }
                    case Key.Decimal:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_DECIMAL;
                        break;
                    }
                    case Key.Divide:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_DIVIDE;
                        break;
                    }
                    case Key.F1:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F1;
                        break;
                    }
                    case Key.F2:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F2;
                        break;
                    }
                    case Key.F3:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F3;
                        break;
                    }
                    case Key.F4:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F4;
                        break;
                    }
                    case Key.F5:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F5;
                        break;
                    }
                    case Key.F6:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F6;
                        break;
                    }
                    case Key.F7:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F7;
                        break;
                    }
                    case Key.F8:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F8;
                        break;
                    }
                    case Key.F9:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F9;
                        break;
                    }
                    case Key.F10:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F10;
                        break;
                    }
                    case Key.F11:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F11;
                        break;
                    }
                    case Key.F12:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F12;
                        break;
                    }
                    case Key.F13:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F13;
                        break;
                    }
                    case Key.F14:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F14;
                        break;
                    }
                    case Key.F15:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F15;
                        break;
                    }
                    case Key.F16:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F16;
                        break;
                    }
                    case Key.F17:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F17;
                        break;
                    }
                    case Key.F18:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F18;
                        break;
                    }
                    case Key.F19:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F19;
                        break;
                    }
                    case Key.F20:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F20;
                        break;
                    }
                    case Key.F21:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F21;
                        break;
                    }
                    case Key.F22:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F22;
                        break;
                    }
                    case Key.F23:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F23;
                        break;
                    }
                    case Key.F24:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_F24;
                        break;
                    }
                    case Key.NumLock:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_NUMLOCK;
                        break;
                    }
                    case Key.Scroll:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_SCROLL;
                        break;
                    }
                    // Left and right Shift map to the same native key, as do Ctrl and Alt further
                    // down. Binding a direction to LeftShift is therefore indistinguishable from
                    // binding it to RightShift.
                    case Key.LeftShift:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_SHIFT;
                        break;
                    }
                    case Key.RightShift:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_SHIFT;
                        break;
                    }
                    case Key.LeftCtrl:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_CONTROL;
                        break;
                    }
                    case Key.RightCtrl:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_CONTROL;
                        break;
                    }
                    case Key.LeftAlt:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_MENU;
                        break;
                    }
                    case Key.RightAlt:
                    {
                        nativeKey = HKG_KEYBOARD_VKEY.HKG_VKEY_MENU;
                        break;
                    }
                    // Keys not listed above do not throw. They are passed on as the enum's default
                    // value.
                    default:
                    {
                        nativeKey = default(HKG_KEYBOARD_VKEY);
                        break;
                    }
                }
                // The direction enum is cast numerically to the native direction enum, so the two
                // must keep matching values. The native key is narrowed to sbyte, so only key
                // codes that fit in a signed byte reach the viewport unchanged.
                NativeMethods.hkgViewport__setKey(viewport, (HKG_KEY_NAVIGATION_DIRECTION)direction, (sbyte)nativeKey);
            }
            else
            {
                throw new InvalidOperationException("Cannot set movement keys, render surface isn't initialized");
            }
        }

        internal unsafe RenderSurface(hkVdbClient* client)
        {
            // Event sources are created before anything native is touched, so the public events
            // are never null on a constructed surface.
            HasRenderObjectsChanged = new HasRenderObjectsChangedEventSource();
            SelectionChanged = new SelectionChangedEventSource();
            CameraInputDragThresholdCrossed = new CameraInputDragThresholdCrossedEventSource();
            m_rendering = false;
            m_hadRenderObjects = false;
            m_drawFrameTicks = 0;
            // Default clear color, with RGB components 31, 41 and 53, each in the 0–255 range.
            m_clearColor = Color.FromRgb(31, 41, 53);
            m_cameraControllers = new List<CameraController>();
            m_cameraNameToCameraProperties = new Dictionary<string, CameraProperties>();
            m_widgets = new List<RenderWidget>();
            // m_plugin stays null until the surface is initialized. Every public member that needs
            // the native renderer checks it, and either throws InvalidOperationException or
            // returns an empty result.
            m_plugin = null;
            m_client = client;
            // The stopwatch is a process-wide singleton. CustomHandler's constructor starts the
            // same instance, and each disposal resets and stops it.
            NativeMethods.StopWatch__start(NativeMethods.StopWatch__singletonInstance());
        }

        ~RenderSurface()
        {
            // The finalizer passes false, so only DisposeCleanup runs. It still calls into native
            // code for the stopwatch and surface cleanup.
            Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        private unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Dispose(true) runs reset and CleanupHkgRenderSurface here, then DisposeCleanup
            // repeats both and also stops the stopwatch. CleanupHkgRenderSurface therefore runs
            // twice in a row on an explicit Dispose and must tolerate a second call on an already
            // cleaned-up surface. The finalizer path runs it only once.
            if (disposing)
            {
                NativeMethods.StopWatch__reset(NativeMethods.StopWatch__singletonInstance());
                CleanupHkgRenderSurface();
                DisposeCleanup();
            }
            else
            {
                DisposeCleanup();
            }
        }

        public unsafe void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so the finalizer is suppressed to keep
            // it from running DisposeCleanup again.
            GC.SuppressFinalize(this);
        }

        private unsafe void DisposeCleanup()
        {
            NativeMethods.StopWatch__reset(NativeMethods.StopWatch__singletonInstance());
            CleanupHkgRenderSurface();
            NativeMethods.StopWatch__stop(NativeMethods.StopWatch__singletonInstance());
        }

        internal unsafe hkgVdbPlugin* GetHkgPlugin()
        {
            // Returns the raw native plugin pointer. It is null until initialization and must not
            // be dereferenced without a check.
            return m_plugin;
        }

        internal unsafe void OnDisplayOptionsSet(DisplayHandler sender, DisplayOptionsSetEventArgs args)
        {
            if (m_plugin == null)
            {
                throw new InvalidOperationException("Cannot change display properties before initializing");
            }
            // Marks that display options have arrived. This is recorded before the lighting reset,
            // so it is set even if that reset throws.
            m_displayOptionsSet = true;
            // Lighting is reset only when the light is not locked to the camera. With the lock on,
            // new display options leave the current lighting in place.
            if (!LockLightToCamera)
            {
                ResetLighting();
            }
        }

        internal unsafe void OnInputDragThresholdCrossed()
        {
            if (m_plugin == null)
            {
                throw new InvalidOperationException("Cannot handle input drag threshold crossing before initializing.");
            }
            // This raises the same event as OnCameraInputDragThresholdCrossedEventHandler. The
            // difference is that this path first requires an initialized plugin.
            CameraInputDragThresholdCrossed.raise_Event(this);
        }

        private unsafe void InitializeHkgDisplayWorld(hkgWindow* window, hkgDisplayWorld* world)
        {
            ClearColor = m_clearColor;
            ResetLighting();
        }

        private void SetCameraControllerEnabled(CameraController controller, [MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            // A null controller is ignored, so callers can pass an unset render camera controller
            // directly.
            if (controller != null)
            {
                controller.SetEnabled(enabled);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsCameraLocal(string cameraName)
        {
            hkgVdbCameraInfo* cameraInfo = GetCameraInfo(cameraName);
            // An unknown camera name yields a null info pointer and counts as not local. Only
            // perspective cameras count as local.
            return (cameraInfo != null && cameraInfo->m_type == hkgVdbProtocol.Enum.CI_PERSP);
        }
    }

    // Summary:
    //     Class to define how to handle custom commands that the VDB client can
    //     receive.
    public sealed partial class CustomHandler : IDisposable
    {
        public readonly CustomCmdReceivedEventSource CustomCmdReceived;

        private unsafe CustomHandlerSignaler* m_signaler;
        private unsafe hkVdbCustomHandler* m_customHandler;

        internal void OnCustomCmdReceived(CustomCmdReceivedArgs args)
        {
            CustomCmdReceived.raise_Event(this, args);
        }

        internal unsafe CustomHandler(hkVdbClient* client)
        {
            // The event source exists before the signaler is built. The signaler receives this
            // wrapper and could raise the event as soon as it is constructed.
            CustomCmdReceived = new CustomCmdReceivedEventSource();
            // The handler comes from the client and is only borrowed here until the reference is
            // added at the end of the constructor.
            m_customHandler = NativeMethods.hkVdbClient__getCustomHandler(client);
            NativeMethods.StopWatch__start(NativeMethods.StopWatch__singletonInstance());
            // The signaler is allocated as raw native memory and then constructed in place. The
            // same size, 72, is passed to RenderSurface__Memory__Free below, so the two numbers
            // must always change together. If the allocation returns null, m_signaler ends up null
            // and no exception is thrown.
            CustomHandlerSignaler* signaler = (CustomHandlerSignaler*)NativeMethods.RenderSurface__Memory__Alloc(72);
            bool constructed = false;
            CustomHandlerSignaler* createdSignaler;
            try
            {
                if (signaler != null)
                {
                    createdSignaler = NativeMethods.CustomHandlerSignaler__CustomHandlerSignaler(signaler, this, client);
                }
                else
                {
                    createdSignaler = null;
                }
                constructed = true;
            }
            finally
            {
                // constructed stays false only when the in-place constructor throws. The block is
                // then left through the exception, the raw block is freed here, and the exception
                // keeps propagating. On success the memory is owned through m_signaler instead.
                if (!constructed)
                {
                    NativeMethods.RenderSurface__Memory__Free(signaler, 72);
                }
            }
            m_signaler = createdSignaler;
            // The wrapper takes its own reference on the native custom handler it obtained from
            // the client. This keeps the handler counted as in use for as long as the wrapper
            // holds m_customHandler.
            NativeMethods.hkReferencedObject__addReference((hkReferencedObject*)m_customHandler);
        }

        ~CustomHandler()
        {
            Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        private unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both paths do the same cleanup, so explicit disposal and finalization release the
            // handler identically.
            if (disposing)
            {
                DisposeCleanup();
            }
            else
            {
                DisposeCleanup();
            }
        }

        public unsafe void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed, so DisposeCleanup does not
            // run a second time.
            GC.SuppressFinalize(this);
        }
    }

    // Summary:
    //     A class providing access to the arguments in the CustomCmdReceived event.
    public sealed class CustomCmdReceivedArgs
    {
        // Summary:
        //     The protocol of the custom command.
        public int Protocol { get { return _Protocol; } }

        // Summary:
        //     The custom type of the custom command.
        public ushort CustomType { get { return _CustomType; } }

        internal int _Protocol;
        internal ushort _CustomType;
        /// <summary>
        /// The payload stream is handed to listeners as-is. Its position and lifetime are whatever
        /// the raiser sets up.
        /// </summary>
        internal Stream _MemoryStream;

        // Summary:
        //     The memory stream containing the payload of the custom command.
        public Stream MemoryStream { get { return _MemoryStream; } }
    }

    // Summary:
    //     This class is used to raise the CustomCmdReceived event.
    public class CustomCmdReceivedEventSource
    {
        private CustomCmdReceivedEventHandler m_delegate;

        public event CustomCmdReceivedEventHandler Event
        {
            add
            {
                // Combining with a null delegate yields the added handler. Removing the last
                // handler yields null again, which makes HasListeners false.
                m_delegate = (CustomCmdReceivedEventHandler)Delegate.Combine(m_delegate, value);
            }
            remove
            {
                m_delegate = (CustomCmdReceivedEventHandler)Delegate.Remove(m_delegate, value);
            }
        }

        [SpecialName]
        public void raise_Event(CustomHandler handler, CustomCmdReceivedArgs args)
        {
            // m_delegate is null whenever there are no subscribers, so raising with no listeners
            // does nothing.
            if (m_delegate != null)
            {
                m_delegate.Invoke(handler, args);
            }
        }

        // Summary:
        //     Returns whether the event has any listeners.
        public bool HasListeners { [return: MarshalAs(UnmanagedType.U1)] get { return m_delegate != null; } }
    }

    // Summary:
    //     This class is used to raise the WorkEstimateUpdated event.
    public class WorkEstimateUpdatedEventSource
    {
        private WorkEstimateUpdatedEventHandler m_delegate;

        public event WorkEstimateUpdatedEventHandler Event
        {
            add
            {
                // The first subscription replaces null. Removing every subscriber sets m_delegate
                // back to null.
                m_delegate = (WorkEstimateUpdatedEventHandler)Delegate.Combine(m_delegate, value);
            }
            remove
            {
                m_delegate = (WorkEstimateUpdatedEventHandler)Delegate.Remove(m_delegate, value);
            }
        }

        [SpecialName]
        public void raise_Event(ProgressReporter reporter, WorkEstimateUpdatedEventArgs args)
        {
            // No listeners means a null delegate, so raising the event is a no-op in that case.
            if (m_delegate != null)
            {
                m_delegate.Invoke(reporter, args);
            }
        }

        // Summary:
        //     Returns whether the event has any listeners.
        public bool HasListeners { [return: MarshalAs(UnmanagedType.U1)] get { return m_delegate != null; } }
    }

    // Summary:
    //     A class containing information about the progress of the RenderSurface.Resources.Snapshot
    //     message. This allows callers to know prior to invoking this message the total
    //     amount of work required to completely snapshot all items in the object or selection
    //     (total percent complete) along with the work required by the current object
    //     being serialized (subpercent complete).
    public sealed partial class ProgressReporter : IDisposable
    {
        public readonly WorkEstimateUpdatedEventSource WorkEstimateUpdated;

        internal void OnWorkEstimateUpdated(WorkEstimateUpdatedEventArgs args)
        {
            WorkEstimateUpdated.raise_Event(this, args);
        }

        // Summary:
        //     The WorkEstimate object that has been passed to the Resources.Snapshot method.
        //     This object will contain estimates of the work being done. It is necessary
        //     to allocated this and pass it to the Resources.Snapshot method to enable progress
        //     estimating.
        //
        //     <property type="WorkEstimate">
        //     The estimate of the total work to be done for a snapshot operation. If set
        //      the object contain valid by may not provide adequate information depending
        //     on the data being serialized.
        //     </property>
        public WorkEstimate WorkEstimate { get { return _WorkEstimate; } }

        // Summary:
        //     From the point at which the message sent to the recipient, the amount of time,
        //     in seconds, to the first progress feedback messages.
        //
        //     By default, the start notification delay is 2 (seconds). In other words, the
        //     message recipient waits 2 seconds after receiving the message before it starts
        //     sending feedback messages.
        //
        //     Set to 0 to avoid delay, or set to a fraction of a second. That is, setting
        //     to 0.5 tells the serializer to wait half a second before sending the first feedback
        //     message. A negative value tells it never to send a feedback messages. Setting
        //     to a negative value is not recommended because the serializer will not be
        //     able to give progress feedback as a long-running operation progresses.
        //
        //     <property type="float">
        //     The delay, in seconds, from the time the snapshot operation is requested until
        //     the time the first progress feedback message is sent.
        //     </property>
        public float StartNotifyDelay { get; set; }

        // Summary:
        //     Gets or sets the amount of time, in seconds, after the first progress feedback
        //     message that passes before a second one is sent.
        //
        //     By default, the start notification cooldown is 5 (seconds). In other words,
        //     the message recipient waits 5 seconds after sending the first feedback message
        //     before it sends the second one.
        //
        //     <property type="float">
        //     The cooldown, in seconds, from the time the first progress feedback message
        //     is sent until the time the second one is sent.
        //     </property>
        public float StartNotifyCooldown { get; set; }

        // Summary:
        //     Gets or sets the amount of time, in seconds, between notifications to the client
        //     about the operation's progress.
        //
        //     By default, the notification frequency is 10 (seconds). In other words, the
        //     message recipient updates the client with progress feedback every 10 seconds.
        //
        //     <property type="float">
        //     The frequency, in seconds, with which the client is updated with feedback about
        //     the snapshot operation's progress.
        //     </property>
        public float NotifyFrequency { get; set; }

        internal WorkEstimate _WorkEstimate;
        private unsafe ProgressReporterSignaler* m_signaler;
        private unsafe hkVdbProgressReporter* m_progressReporter;

        ~ProgressReporter()
        {
            Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        private unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both paths do the same cleanup, so explicit disposal and finalization behave
            // identically.
            if (disposing)
            {
                DisposeCleanup();
            }
            else
            {
                DisposeCleanup();
            }
        }

        public unsafe void Dispose()
        {
            // SuppressFinalize follows the cleanup so the finalizer does not run DisposeCleanup a
            // second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
