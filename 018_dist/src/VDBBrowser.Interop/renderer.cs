/*
 * Managed wrappers over native rendering widgets and geometry. PropLineGraphWidget keeps an
 * observable "Watches" collection as a widget option. It mirrors each add, remove, replace or
 * reset into the native widget, and removes from the collection any watch the native side rejects.
 * RenderObjectImpl answers color, visibility and transform queries by looking up native display
 * data for its geometry id on every read, with defaults when nothing is found. The three stat line
 * graph widget classes create their native widget the first time Installed is set to true and pass
 * every Installed change through UpdateBackend. Their Refreshing subclasses call OnPropertyChanged
 * once that widget exists.
 */
namespace Havok.Vdb
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Threading;

    internal partial class PropLineGraphWidget : OptionsWidgetBase
    {
        /// <summary>
        /// List that RemoveAllWatches walks to detach OnWatchPropertyChanged from each watch.
        /// </summary>
        internal IList<VdbObjectWatch> m_watches; 
        
        /// <summary>
        /// Builds the "Watches" option as an observable collection wired to OnCollectionChanged,
        /// with OnPropertyChanged as the option's change handler. If anything throws before success
        /// is set, the finally block calls Dispose(true), so a half-built widget is released before
        /// the exception leaves the constructor.
        /// </summary>
        internal unsafe PropLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, String name) : base(surface, manager, name)
        {
            bool success = false;

            try 
            {
                ObservableCollection<VdbObjectWatch> collection = new ObservableCollection<VdbObjectWatch>();
                NotifyCollectionChangedEventHandler collectionChanged = new NotifyCollectionChangedEventHandler(OnCollectionChanged);
                collection.CollectionChanged += collectionChanged;

                PropertyChangedEventHandler handler = new PropertyChangedEventHandler(OnPropertyChanged);
                _Options.AddProperty("Watches", collection, handler);

                success = true;
            }
            finally 
            {
                if (!success)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// A newly created delegate for OnWatchPropertyChanged still unsubscribes the earlier one,
        /// because delegates compare equal by target and method. The native call then clears all of
        /// the widget's watches in one step.
        /// </summary>
        protected unsafe void RemoveAllWatches()
        {
            PropertyChangedEventHandler handler = new PropertyChangedEventHandler(OnWatchPropertyChanged);

            foreach (VdbObjectWatch watch in m_watches)
            {
                watch.PropertyChanged -= handler;
            }

            Module1.RemoveAllPropLineGraphWatches((hkgVdbPropLineGraphWidget*)m_widget);
        }

        /// <summary>
        /// Removing first means a watch already present is re-added rather than doubled; AddWatch
        /// returning false here becomes an ArgumentException.
        /// </summary>
        protected void RefreshWatch(VdbObjectWatch watch)
        {
            RemoveWatch(watch);

            if ( !AddWatch(watch) )
            { // can't happen.
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Mirrors a change of the Watches collection into the native widget. While there is no
        /// native widget the change is ignored, so the collection and the native side can differ
        /// until a later Reset. Move actions match no case and change nothing natively.
        /// </summary>
        internal unsafe void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_widget != null)
            {
                List<VdbObjectWatch> failedAdds = new List<VdbObjectWatch>();

                switch (e.Action)
                {
                    // Each new item is added; a rejected one is remembered instead of stopping the
                    // rest.
                    case NotifyCollectionChangedAction.Add:
                    {
                        foreach (VdbObjectWatch watch in e.NewItems)
                        {
                            if (!AddWatch(watch))
                            { // catch errors in adding
                                failedAdds.Add(watch);
                            }
                        }
                    }
                    break;

                    case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (VdbObjectWatch watch in e.OldItems)
                        {
                            RemoveWatch(watch);
                        }
                    }
                    break;

                    // Old items are removed before new ones are added, so replacing a watch with
                    // itself leaves it present.
                    case NotifyCollectionChangedAction.Replace:
                    {
                        foreach (VdbObjectWatch watch in e.OldItems)
                        {
                            RemoveWatch(watch);
                        }

                        foreach (VdbObjectWatch watch in e.NewItems)
                        {
                            if (!AddWatch(watch))
                            { // catch errors in adding
                                failedAdds.Add(watch);
                            }
                        }
                    }
                    break;

                    // Rebuilds from scratch: all native watches are cleared, then every item in
                    // sender is re-added, and sender must be the ObservableCollection itself for
                    // this cast to succeed.
                    case NotifyCollectionChangedAction.Reset:
                    {
                        RemoveAllWatches();

                        foreach (VdbObjectWatch watch in (ObservableCollection<VdbObjectWatch>)sender)
                        {
                            if (!AddWatch(watch))
                            { // catch errors in adding
                                failedAdds.Add(watch);
                            }
                        }
                    }
                    break;
                }

                // Rejected watches are taken out of the collection so it matches the native
                // widget. The handler is detached first so these removals do not re-enter this
                // method and call RemoveWatch for watches that were never added. Example: adding A
                // and B where B fails leaves only A.
                if (failedAdds.Count > 0)
                {
                    NotifyCollectionChangedEventHandler collectionChanged = new NotifyCollectionChangedEventHandler(OnCollectionChanged);
                    ObservableCollection<VdbObjectWatch> collection = (ObservableCollection<VdbObjectWatch>)_Options.GetPropertyValue("Watches");
                    collection.CollectionChanged -= collectionChanged;

                    foreach (VdbObjectWatch failedAdd in failedAdds)
                    {
                        collection.Remove(failedAdd);
                    }

                    collection.CollectionChanged += collectionChanged;
                }                    
            }
        }

        /// <summary>
        /// Only a change to "Watches" has an effect: the new value is treated as the whole watch
        /// list and replayed as a Reset, rebuilding the native watches from it.
        /// </summary>
        internal void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            object value = _Options.GetPropertyValue(e.PropertyName);

            if (e.PropertyName == "Watches")
            {
                ObservableCollection<VdbObjectWatch> watches = (ObservableCollection<VdbObjectWatch>)value;
                OnCollectionChanged(watches, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

        }
    }

    internal class PropLineGraphWidgetCollection : RenderWidgetCollectionImpl
    {
        internal unsafe PropLineGraphWidgetCollection(RenderSurface surface, hkgVdbWidgetManager* manager, String name) : base(surface, manager, name)
        {
        }

        /// <summary>
        /// Ignores args. The name is the collection name followed by the widget count at call time;
        /// for example "Graph" with two widgets gives "Graph2".
        /// </summary>
        protected override unsafe RenderWidgetImpl AddWidgetInternal(params object[] args)
        {
            return new PropLineGraphWidget(m_surface, m_manager, _Name + Widgets.Count.ToString());
        }
    }

    internal partial class RenderObjectImpl : RenderObject
    {
        /// <summary>
        /// Native control and ids used for lookups; each property below re-reads native state on
        /// access instead of caching it.
        /// </summary>
        internal unsafe hkgVdbGeometryControl* m_control;
        internal unsafe hkgVdbSelectionWidget* m_selectionWidget;
        internal UInt64 m_geometryOrPrimitiveId;
        internal int m_subGeomIndex;

        public virtual UInt64 Id { get { return m_geometryOrPrimitiveId; } }
        /// <summary>
        /// Stored as int but exposed unsigned, so a stored -1 would read as 4294967295.
        /// </summary>
        public virtual UInt32 SubGeometryIndex { get { return (UInt32)m_subGeomIndex; } }

        /// <summary>
        /// Looks up this id's display options on every read; when none exist, the module's default
        /// geometry color is returned.
        /// </summary>
        public virtual unsafe Color ServerColor
        {
            get
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);

                if (options != null)
                {
                    return Module1.ToWpfColor(Module1.GetServerColor(options));
                }
                else
                {
                    return Module1.ToWpfColor(Module1.DefaultGeometryColor);
                }
            }
        }
        
        /// <summary>
        /// Same lookup as ServerColor but reads the current color, with the same default when no
        /// options exist.
        /// </summary>
        public virtual unsafe Color CurrentColor
        {
            get
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);

                if (options != null)
                {
                    return Module1.ToWpfColor(Module1.GetCurrentColor(options));
                }
                else
                {
                    return Module1.ToWpfColor(Module1.DefaultGeometryColor);
                }
            }
        }

        /// <summary>
        /// Reads the first int of the native display options as the visibility value; with no
        /// options for this id, the object counts as always visible.
        /// </summary>
        public virtual unsafe RenderObjectVisibility Visibility
        {
            get
            {
                hkgVdbGeometryDisplayOptions* options = Module1.GetGeometryDisplayOptions(m_control, m_geometryOrPrimitiveId);

                if (options != null)
                {
                    return (RenderObjectVisibility)(*(int*)options);
                }
                else
                {
                    return RenderObjectVisibility.AlwaysVisible;
                }
            }
        }

        /// <summary>
        /// Builds a native transform in a 64-byte block, fills it from the display object or with
        /// identity, reads it into a managed Transform and frees the block. The same size is passed
        /// to allocation and to every free.
        /// </summary>
        public virtual unsafe Transform Transform
        {
            get 
            {
                hkTransformf* transform;
                hkTransformf* storage = (hkTransformf*)Module1.AllocateTransform(64);
                // Records whether construction finished; if ConstructTransform throws, the finally
                // block frees the raw storage so it is not lost.
                bool constructed = false;

                try
                {
                    if (storage == null)
                    {
                        transform = null;
                        constructed = true;
                    }
                    else
                    {
                        transform = Module1.ConstructTransform(storage);
                        constructed = true;
                    }
                }
                finally
                {
                    if (!constructed)
                    {
                        Module1.FreeTransform(storage, 64);
                    }
                }
                // With no display object for this id, the result is the identity transform.
                hkgDisplayObject* displayObject = Module1.GetDisplayObject(this.m_control, this.m_geometryOrPrimitiveId, false);

                if (displayObject != null)
                {
                    Module1.AssignTransform(transform, Module1.GetDisplayObjectTransform(displayObject));
                }
                else
                {
                    Module1.SetTransformIdentity(transform);
                }
                Transform result = Module1.ReadTransform(transform);
                Module1.FreeTransform(transform, 64);

                return result; 
            }
        }

        /// <summary>
        /// Stores the given pointers and ids as they are; no native call is made until a property
        /// is read.
        /// </summary>
        internal unsafe RenderObjectImpl(hkgVdbGeometryControl* control, hkgVdbSelectionWidget* widget, UInt64 geometryOrPrimitiveId, int subGeomIndex)
        {
            m_control = control;
            m_selectionWidget = widget;
            m_geometryOrPrimitiveId = geometryOrPrimitiveId;
            m_subGeomIndex = subGeomIndex;
        }
    }

    /// <summary>
    /// The native widget is created on demand the first time Installed is set to true.
    /// </summary>
    internal class StatLineGraphWidget : RenderWidgetImpl
    {
        public override unsafe Boolean Installed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _Installed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Only the first install allocates. Later true values reuse m_widget, and setting
                // false keeps the native widget and changes only the flag.
                if (m_widget == null && value)
                {
                    hkgVdbStatLineGraphWidget* widget = (hkgVdbStatLineGraphWidget*)Module1.AllocateStatLineGraphWidget(560);
                    // If the native constructor throws, the finally block frees the 560-byte
                    // block; a null allocation leaves createdWidget null and frees nothing.
                    bool constructed = false;
                    hkgVdbStatLineGraphWidget* createdWidget;

                    try
                    {
                        if (widget != null)
                        {
                            createdWidget = Module1.ConstructStatLineGraphWidget(widget);
                            constructed = true;
                        }
                        else
                        {
                            createdWidget = null;
                            constructed = true;
                        }
                    }
                    finally
                    {
                        if (!constructed)
                        {
                            Module1.FreeStatLineGraphWidget(widget, 560);
                        }
                    }
                    this.m_widget = (hkgVdbWidget*)createdWidget;
                    // Runs right after m_widget is assigned, so overrides see the new native
                    // widget.
                    this.InitCustomWidget();
                }
                // Flag and backend update happen on every set, true or false, whether or not a
                // widget was just created.
                this._Installed = value;
                this.UpdateBackend();
            }
        }

        internal unsafe StatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, String name, Int32 handle) : base(surface, manager, name, handle)
        {
        }

        /// <summary>
        /// Hook for subclasses; empty here.
        /// </summary>
        protected virtual void InitCustomWidget()
        {
        }
    }

    internal partial class RefreshingStatLineGraphWidget : StatLineGraphWidget
    {
        /// <summary>
        /// Calls OnPropertyChanged with a null sender and null arguments right after the native
        /// widget is created, so that handler runs once against the new widget.
        /// </summary>
        protected override void InitCustomWidget()
        {
            OnPropertyChanged(null, null);
        }
    }

    /// <summary>
    /// Same on-demand install pattern as StatLineGraphWidget, using its own native allocate,
    /// construct and free calls.
    /// </summary>
    internal class LocalStatLineGraphWidget : RenderWidgetImpl
    {
        public override unsafe Boolean Installed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _Installed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // As in StatLineGraphWidget, only the first true value allocates, and a later
                // false keeps the native widget.
                if (m_widget == null && value)
                {
                    hkgVdbLocalStatLineGraphWidget* localStatLineGraphWidget = (hkgVdbLocalStatLineGraphWidget*)Module1.AllocateLocalStatLineGraphWidget(560);
                    bool constructed = false;
                    hkgVdbLocalStatLineGraphWidget* createdWidget;

                    try
                    {
                        if (localStatLineGraphWidget != null)
                        {
                            createdWidget = Module1.ConstructLocalStatLineGraphWidget(localStatLineGraphWidget);
                            constructed = true;
                        }
                        else
                        {
                            createdWidget = null;
                            constructed = true;
                        }
                    }
                    finally
                    {
                        // Frees the block only when construction threw.
                        if (!constructed)
                        {
                            Module1.FreeLocalStatLineGraphWidget(localStatLineGraphWidget, 560);
                        }
                    }
                    this.m_widget = (hkgVdbWidget*)createdWidget;
                    this.InitCustomWidget();
                }
                this._Installed = value;
                this.UpdateBackend();
            }
        }

        internal unsafe LocalStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, String name, Int32 handle) : base(surface, manager, name, handle)
        {
        }

        protected virtual void InitCustomWidget()
        {
        }
    }

    internal partial class RefreshingLocalStatLineGraphWidget : LocalStatLineGraphWidget
    {
        /// <summary>
        /// Calls OnPropertyChanged with null arguments once the native widget exists.
        /// </summary>
        protected override void InitCustomWidget()
        {
            OnPropertyChanged(null, null);
        }
    }

    /// <summary>
    /// Third use of the on-demand install pattern, for the local live variant; the size and the
    /// order of steps match the other two.
    /// </summary>
    internal class LocalLiveStatLineGraphWidget : RenderWidgetImpl
    {
        public override unsafe Boolean Installed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _Installed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (m_widget == null && value)
                {
                    hkgVdbLocalLiveStatLineGraphWidget* localLiveStatLineGraphWidget = (hkgVdbLocalLiveStatLineGraphWidget*)Module1.AllocateLocalLiveStatLineGraphWidget(560);
                    bool constructed = false;
                    hkgVdbLocalLiveStatLineGraphWidget* createdWidget;

                    try
                    {
                        if (localLiveStatLineGraphWidget != null)
                        {
                            createdWidget = Module1.ConstructLocalLiveStatLineGraphWidget(localLiveStatLineGraphWidget);
                            constructed = true;
                        }
                        else
                        {
                            createdWidget = null;
                            constructed = true;
                        }
                    }
                    finally
                    {
                        if (!constructed)
                        {
                            Module1.FreeLocalLiveStatLineGraphWidget(localLiveStatLineGraphWidget, 560);
                        }
                    }
                    // InitCustomWidget follows this assignment, so overrides see the new widget.
                    this.m_widget = (hkgVdbWidget*)createdWidget;
                    this.InitCustomWidget();
                }
                this._Installed = value;
                this.UpdateBackend();
            }
        }

        internal unsafe LocalLiveStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, String name, Int32 handle) : base(surface, manager, name, handle)
        {
        }

        protected virtual void InitCustomWidget()
        {
        }
    }

    internal partial class RefreshingLocalLiveStatLineGraphWidget : LocalLiveStatLineGraphWidget
    {
        /// <summary>
        /// Calls OnPropertyChanged with null arguments once the native widget exists.
        /// </summary>
        protected override void InitCustomWidget()
        {
            OnPropertyChanged(null, null);
        }
    }
}
