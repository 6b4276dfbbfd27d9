/*
 * Managed views over native render objects and the widgets of a render surface. RenderObjectImpl
 * looks up the native display object, display options or selection id sets through m_control and
 * m_geometryOrPrimitiveId on every access, and falls back to defaults when a lookup yields null.
 * Widgets keep their options as WritableProperty items whose change events call back into the
 * widget. Changes to options, Installed or Enabled reach RenderSurface.UpdateWidget, which adds
 * installed widgets to the surface's list and removes uninstalled ones. A line graph widget
 * refreshes a watched live-object property whenever the watch's id or path changes.
 */
namespace Havok.Vdb
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Media;

    internal partial class RenderObjectImpl
    {
        public virtual unsafe uint NumTriangles
        {
            get
            {
                // Nothing is cached, so each read follows the object's current display state. A
                // missing display object reads as 0 triangles, and NumVertices below as 0
                // vertices.
                hkgDisplayObject* displayObject = Module1.GetDisplayObject(m_control, m_geometryOrPrimitiveId, false);
                return displayObject != null ? displayObject->m_numTriangles : 0u;
            }
        }

        public virtual unsafe uint NumVertices
        {
            get
            {
                hkgDisplayObject* displayObject = Module1.GetDisplayObject(m_control, m_geometryOrPrimitiveId, false);
                return displayObject != null ? displayObject->m_numVertices : 0u;
            }
        }

        public virtual unsafe Color UserColor
        {
            get
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);
                // Without display options the getter returns the default geometry color and the
                // setter drops the value; RandomizedColor below behaves the same way.
                return Module1.ToWpfColor(options != null ? options->m_userColor : Module1.DefaultGeometryColor);
            }
            set
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);
                if (options != null)
                {
                    options->m_userColor = Module1.FromWpfColor(value);
                }
            }
        }

        public virtual unsafe Color RandomizedColor
        {
            get
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);
                return Module1.ToWpfColor(options != null ? options->m_randomizedColor : Module1.DefaultGeometryColor);
            }
            set
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);
                if (options != null)
                {
                    options->m_randomizedColor = Module1.FromWpfColor(value);
                }
            }
        }

        /// <summary>
        /// Kept natively as an integer flag: any nonzero value reads as true, and the setter writes
        /// 1 or 0.
        /// </summary>
        public virtual unsafe bool EnableUserColor
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);
                return options != null && options->m_enableUserColor != 0;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);
                if (options != null)
                {
                    options->m_enableUserColor = value ? 1 : 0;
                }
            }
        }

        unsafe RenderObjectVisibility RenderObject.Visibility
        {
            get
            {
                return Visibility;
            }
            // Writes the enum's integer value into the first int of the display options; the
            // getter reads through the class's own Visibility member instead.
            set
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);
                if (options != null)
                {
                    *(int*)options = (int)value;
                }
            }
        }

        public virtual unsafe bool IsHighlighted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return IsInSet(NativeMethods.hkgVdbSelectionWidget__getHighlightedIds(m_selectionWidget)); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { SetInSet(NativeMethods.hkgVdbSelectionWidget__getHighlightedIds(m_selectionWidget), value); }
        }

        public virtual unsafe bool IsSelected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return IsInSet(NativeMethods.hkgVdbSelectionWidget__getSelectedIds(m_selectionWidget)); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { SetInSet(NativeMethods.hkgVdbSelectionWidget__getSelectedIds(m_selectionWidget), value); }
        }

        public virtual unsafe Aabb BoundingBox
        {
            get
            {
                hkgDisplayObject* displayObject = Module1.GetDisplayObject(m_control, m_geometryOrPrimitiveId, false);
                // With no display object this returns default(Aabb), whose min and max are all
                // zeros.
                return displayObject != null ? Module1.ReadAabb(displayObject->m_aabbMin.m_quad, displayObject->m_aabbMax.m_quad) : default(Aabb);
            }
        }

        private unsafe bool IsInSet(hkgVdbIdSet* set)
        {
            // Every set is keyed by m_geometryOrPrimitiveId alone, so highlight and selection of
            // one geometry are independent entries.
            return set != null && hkgVdbIdSet.contains(set, m_geometryOrPrimitiveId);
        }

        private unsafe void SetInSet(hkgVdbIdSet* set, bool value)
        {
            if (set != null)
            {
                if (value)
                    hkgVdbIdSet.add(set, m_geometryOrPrimitiveId);
                else
                    hkgVdbIdSet.remove(set, m_geometryOrPrimitiveId);
            }
        }
    }

    // Summary:
    //     A named option of a render widget; raises PropertyChanged (with its name) when its value changes.
    public class WritableProperty : IWritableProperty
    {
        internal string _Name;
        internal object _Value;

        public event PropertyChangedEventHandler PropertyChanged;

        internal WritableProperty(string name, object value)
        {
            _Name = name;
            _Value = value;
        }

        public virtual string Name { get { return _Name; } }

        public virtual IReadOnlyDictionary<string, IProperty> Attributes { get { return new Dictionary<string, IProperty>(); } }

        public virtual object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Equals(object, object) handles nulls and uses the value's own equality, so
                // assigning an equal boxed value, such as 3 over 3, raises no event.
                if (!Equals(_Value, value))
                {
                    _Value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_Name));
                }
            }
        }
    }

    internal class RenderWidgetOptions : List<WritableProperty>
    {
        /// <summary>
        /// The handler is subscribed before the property is listed, so every later change of its
        /// value reaches a handler such as a widget's OnPropertyChanged.
        /// </summary>
        internal void AddProperty(string name, object value, PropertyChangedEventHandler handler)
        {
            WritableProperty property = new WritableProperty(name, value);
            property.PropertyChanged += handler;
            Add(property);
        }

        internal object GetPropertyValue(string name)
        {
            // Find returns the first property with that name, so a later duplicate name is never
            // read. A missing name returns null, just as a property holding null does.
            WritableProperty property = Find(p => p.Name == name);
            return property != null ? property.Value : null;
        }
    }

    // Summary:
    //     A widget drawn by the native widget manager of a render surface. An installed widget is listed in
    //     RenderSurface.Widgets.
    internal abstract class RenderWidgetImpl : RenderWidget, IDisposable
    {
        internal RenderSurface m_surface;
        internal unsafe hkgVdbWidgetManager* m_manager;
        internal unsafe hkgVdbWidget* m_widget;
        internal string _Name;
        internal bool _Installed;
        internal bool _Enabled;

        /// <summary>
        /// Passes -1 as the handle, which the four-argument constructor does not store. m_widget
        /// starts null, _Installed false and _Enabled true.
        /// </summary>
        internal unsafe RenderWidgetImpl(RenderSurface surface, hkgVdbWidgetManager* manager, string name) : this(surface, manager, name, -1)
        {
        }

        internal unsafe RenderWidgetImpl(RenderSurface surface, hkgVdbWidgetManager* manager, string name, int handle)
        {
            m_surface = surface;
            m_manager = manager;
            m_widget = null;
            _Name = name;
            _Enabled = true;
        }

        ~RenderWidgetImpl()
        {
            // Disposing with false skips UpdateBackend, so the surface's managed list is left
            // alone while the native widget is still deleted.
            Dispose(false);
        }

        public virtual string Name { get { return _Name; } }

        /// <summary>
        /// A new empty list is returned on each call; OptionsWidgetBase replaces it with its own
        /// options.
        /// </summary>
        public virtual IReadOnlyCollection<WritableProperty> Options { get { return new List<WritableProperty>(); } }

        public virtual bool Installed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _Installed; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { _Installed = value; UpdateBackend(); }
        }

        public virtual bool Enabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _Enabled; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { _Enabled = value; UpdateBackend(); }
        }

        public virtual RenderWidgetInputTypes SupportedInputs { get { return RenderWidgetInputTypes.None; } }

        protected void UpdateBackend()
        {
            // A widget without a surface only changes its own fields.
            if (m_surface != null)
            {
                m_surface.UpdateWidget(this, _Installed);
            }
        }

        // Summary:
        //     An option changed (null arguments: all options); brings the native widget up to date.
        internal virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateBackend();
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // _Installed is cleared before UpdateBackend so that the update removes the widget
            // from the surface's list.
            _Installed = false;
            if (disposing)
            {
                UpdateBackend();
            }
            if (m_widget != null)
            {
                Module1.delete(m_widget, 0);
                // Nulling the pointer after delete keeps a second Dispose from deleting the native
                // widget twice.
                m_widget = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running Dispose(false) after an explicit dispose.
            GC.SuppressFinalize(this);
        }
    }

    internal abstract class OptionsWidgetBase : RenderWidgetImpl
    {
        internal RenderWidgetOptions _Options;

        internal unsafe OptionsWidgetBase(RenderSurface surface, hkgVdbWidgetManager* manager, string name) : base(surface, manager, name)
        {
            _Options = new RenderWidgetOptions();
        }

        public override IReadOnlyCollection<WritableProperty> Options { get { return _Options; } }
    }

    // Summary:
    //     A widget that holds widgets of one kind, named after it and numbered.
    internal abstract class RenderWidgetCollectionImpl : RenderWidgetImpl, RenderWidgetCollection
    {
        private List<RenderWidget> m_widgets;

        internal unsafe RenderWidgetCollectionImpl(RenderSurface surface, hkgVdbWidgetManager* manager, string name) : base(surface, manager, name)
        {
            m_widgets = new List<RenderWidget>();
        }

        /// <summary>
        /// AsReadOnly wraps the live list, so callers see later additions and removals but cannot
        /// make them.
        /// </summary>
        public virtual IReadOnlyList<RenderWidget> Widgets { get { return m_widgets.AsReadOnly(); } }

        public virtual RenderWidget AddWidget(params object[] @params)
        {
            RenderWidgetImpl widget = AddWidgetInternal(@params);
            m_widgets.Add(widget);
            return widget;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool RemoveWidget(RenderWidget widget)
        {
            // A widget not in this collection is left untouched and false is returned. A removed
            // widget is disposed, which takes it off the surface's list and deletes its native
            // widget.
            if (!m_widgets.Remove(widget))
            {
                return false;
            }
            ((RenderWidgetImpl)widget).Dispose();
            return true;
        }

        protected abstract RenderWidgetImpl AddWidgetInternal(params object[] args);
    }

    // Summary:
    //     A property of a live object, plotted by a PropLineGraphWidget.
    public class VdbObjectWatch : INotifyPropertyChanged
    {
        private ulong m_objectId;
        private string m_propertyPath;

        public event PropertyChangedEventHandler PropertyChanged;

        public ulong ObjectId
        {
            get { return m_objectId; }
            // Both setters raise PropertyChanged on every assignment, even when the value is
            // unchanged, so each assignment triggers a refresh.
            set { m_objectId = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ObjectId")); }
        }

        public string PropertyPath
        {
            get { return m_propertyPath; }
            set { m_propertyPath = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyPath")); }
        }
    }

    internal partial class PropLineGraphWidget
    {
        // Summary:
        //     Starts plotting a watch; a watch without a property path can't be plotted.
        protected bool AddWatch(VdbObjectWatch watch)
        {
            // A null or empty path returns false before any subscription.
            if (string.IsNullOrEmpty(watch.PropertyPath))
            {
                return false;
            }
            if (m_watches == null)
            {
                m_watches = new List<VdbObjectWatch>();
            }
            // A watch already in the list isn't added a second time, though the handler below is
            // still subscribed on this call.
            if (!m_watches.Contains(watch))
            {
                m_watches.Add(watch);
            }
            watch.PropertyChanged += new PropertyChangedEventHandler(OnWatchPropertyChanged);
            return true;
        }

        protected void RemoveWatch(VdbObjectWatch watch)
        {
            // Delegates compare by method and target, so the freshly built delegate unsubscribes
            // the one AddWatch attached. This works even if the list was never created.
            watch.PropertyChanged -= new PropertyChangedEventHandler(OnWatchPropertyChanged);
            if (m_watches != null)
            {
                m_watches.Remove(watch);
            }
        }

        internal void OnWatchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Sender is the watch whose ObjectId or PropertyPath changed, and only that watch is
            // refreshed.
            RefreshWatch((VdbObjectWatch)sender);
        }
    }

    internal partial class RefreshingStatLineGraphWidget
    {
        /// <summary>
        /// These three constructors only pass surface, manager, name and handle on to their base
        /// classes.
        /// </summary>
        internal unsafe RefreshingStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name, int handle) : base(surface, manager, name, handle)
        {
        }
    }

    internal partial class RefreshingLocalStatLineGraphWidget
    {
        internal unsafe RefreshingLocalStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name, int handle) : base(surface, manager, name, handle)
        {
        }
    }

    internal partial class RefreshingLocalLiveStatLineGraphWidget
    {
        internal unsafe RefreshingLocalLiveStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name, int handle) : base(surface, manager, name, handle)
        {
        }
    }

    public sealed partial class RenderSurface
    {
        internal void UpdateWidget(RenderWidget widget, bool installed)
        {
            // Installing an already listed widget again adds no duplicate, and uninstalling an
            // unlisted one does nothing because List.Remove simply returns false.
            if (installed && !m_widgets.Contains(widget))
            {
                m_widgets.Add(widget);
            }
            else if (!installed)
            {
                m_widgets.Remove(widget);
            }
        }
    }
}
