/*
 * Keeps managed wrappers for native reflected records reusable and in step with native lifetimes.
 * Disposing a wrapper does not free it: the wrapper is marked dormant and pushed onto a
 * lock-guarded static stack for its type. The matching pool's Create pops one and calls Resurrect
 * to rebind it to a new native record. It builds a new instance instead when the stack is empty or
 * when rebinding fails or throws. DisposedObjectRegistry maps a native address to weak references
 * of the wrappers registered for it, so MarkDisposed or MarkAllDisposed can flag those wrappers.
 * Flagged wrappers then return placeholder values instead of touching the native object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Havok.Vdb
{
    /// <summary>
    /// Settable property holder implementing DisplayOptionsSetEventArgs; every accessor reads or
    /// writes its backing field with no validation and no change notification.
    /// </summary>
    public class DisplayOptionsImpl : DisplayOptionsSetEventArgs
    {
        private Vector _Up;
        private Single _UnitSize;
        private Aabb _DisplayBounds;
        private Handedness _Handedness;
        private BackfaceCulling _BackfaceCulling;
        private Boolean _OnlyDefaultOptionsSet;

        virtual public Vector Up
        {
            set { _Up = value; }
            get { return _Up; }
        }

        virtual public Single UnitSize
        {
            set { _UnitSize = value; }
            get { return _UnitSize; }
        }

        virtual public Aabb DisplayBounds
        {
            set { _DisplayBounds = value; }
            get { return _DisplayBounds; }
        }

        virtual public Handedness Handedness
        {
            set { _Handedness = value; }
            get { return _Handedness; }
        }

        virtual public BackfaceCulling BackfaceCulling
        {
            set { _BackfaceCulling = value; }
            get { return _BackfaceCulling; }
        }

        virtual public Boolean OnlyDefaultOptionsSet
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _OnlyDefaultOptionsSet; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { _OnlyDefaultOptionsSet = value; }
        }
    }

    /// <summary>
    /// Forwards every member to m_tweakable, so each value reflects that object at the moment of
    /// the call.
    /// </summary>
    internal class NativeVdbLiveObject : VdbLiveObject
    {
        private TweakableObject m_tweakable;

        public override String ToString()
        {
            return m_tweakable.ToString();
        }

        virtual public Int64 Ptr { get { return m_tweakable.Ptr; } }
        virtual public Int64 Type { get { return m_tweakable.Type; } }
        virtual public String TypeName { get { return m_tweakable.TypeName; } }
        virtual public IReadOnlyDictionary<String, IProperty> Properties { get { return m_tweakable.Properties; } }
        virtual public IReadOnlyDictionary<String, IProperty> RawProperties { get { return m_tweakable.RawProperties; } }
        virtual public UInt64 Id { get { return m_tweakable.Id; } }
        virtual public Boolean IsAlive { [return: MarshalAs(UnmanagedType.U1)] get { return m_tweakable.IsAlive; } }
    }

    internal partial class NativeDisposableReadOnlyObject : Object, IDormantRecord, IDisposable
    {
        /// <summary>
        /// The wrapped object; it is read only while _Disposed is false, so after disposal the
        /// accessors below never dereference it.
        /// </summary>
        protected Object m_nativeObject;

        public override String ToString()
        {
            if (!_Disposed)
                return m_nativeObject.ToString();
            else
                return "";
        }

        /// <summary>
        /// Once Disposed is set, each accessor returns a placeholder: 0 for Ptr and Type,
        /// "[Unknown]" for TypeName, and a fresh empty dictionary on every call for the property
        /// maps.
        /// </summary>
        virtual public Int64 Ptr { get { return _Disposed ? 0 : m_nativeObject.Ptr; } }
        virtual public Int64 Type { get { return _Disposed ? 0 : m_nativeObject.Type; } }
        virtual public String TypeName { get { return _Disposed ? "[Unknown]" : m_nativeObject.TypeName; } }
        virtual public IReadOnlyDictionary<String, IProperty> Properties { get { return _Disposed ? new Dictionary<string, IProperty>() : m_nativeObject.Properties; } }
        virtual public IReadOnlyDictionary<String, IProperty> RawProperties { get { return _Disposed ? new Dictionary<String, IProperty>() : m_nativeObject.RawProperties; } }

        /// <summary>
        /// Set from DisposedObjectRegistry when the native record goes away; Dispose itself never
        /// sets it, it only hands the wrapper back to the pool.
        /// </summary>
        private Boolean _Disposed = false;
        public Boolean Disposed 
        { 
            [return: MarshalAs(UnmanagedType.U1)] 
            get { return _Disposed; } 
            [param: MarshalAs(UnmanagedType.U1)] 
            set { _Disposed = value; } 
        }

        /// <summary>
        /// Goes through the pool, so the result may be a recycled instance rather than a new one.
        /// </summary>
        public static unsafe NativeDisposableReadOnlyObject Create(hkReflect.RecordVar* hkobject)
        {
            return NativeDisposableObjectPool.Create(hkobject);
        }

        /// <summary>
        /// Dormant means the instance is sitting in the pool. Return checks this flag, so a second
        /// Return on the same object is ignored instead of pushing it twice.
        /// </summary>
        private Boolean _Dormant = false;
        virtual public Boolean IsDormant
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _Dormant; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { _Dormant = value; }
        }
        private void Dispose_NoSuppressFinalize() { NativeDisposableObjectPool.Return(this, false); }
        private void Dispose_ReRegisterForFinalize() { NativeDisposableObjectPool.Return(this, true); }
        /// <summary>
        /// Frees nothing itself: both paths push the instance into NativeDisposableObjectPool. The
        /// non-disposing path also re-registers it for finalization, so the runtime will call its
        /// finalizer again if it is dropped once more.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                NativeDisposableObjectPool.Return(this, false);
            }
            else
            {
                NativeDisposableObjectPool.Return(this, true); // not disposing, but re-instate for finalization eventually.
            }
        }
        /// <summary>
        /// Pools the object first, then tells the runtime to skip its finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Stack of dormant NativeDisposableReadOnlyObject instances shared across threads; every push
    /// and pop happens while holding a lock on the stack itself.
    /// </summary>
    internal static class NativeDisposableObjectPool
    {
        private static Stack<NativeDisposableReadOnlyObject> s_resurrectionPool = new Stack<NativeDisposableReadOnlyObject>();

        internal unsafe static NativeDisposableReadOnlyObject Create(hkReflect.RecordVar* hkobject)
        {
            NativeDisposableReadOnlyObject dedicatedObject = null;
            // The lock covers only the pop; Resurrect runs outside it, so a slow rebind does not
            // block other threads using the pool.
            Monitor.Enter(s_resurrectionPool);
            if (s_resurrectionPool.Count > 0)
            {
                dedicatedObject = s_resurrectionPool.Pop();
            }
            Monitor.Exit(s_resurrectionPool);

            if (dedicatedObject != null)
            {
                // Marked live before rebinding, so a later Return will pool it again.
                dedicatedObject.IsDormant = false;
                try
                {
                    // If Resurrect returns false or throws, the popped instance is abandoned
                    // rather than pushed back, and a new wrapper is built instead.
                    if (dedicatedObject.Resurrect(hkobject))
                    {
                        return dedicatedObject;
                    }
                }
                catch (Exception)
                {
                }
            }

            return new NativeDisposableReadOnlyObject(hkobject);
        }

        /// <summary>
        /// Example: Dispose(true) on a live object sets IsDormant, pushes it and skips
        /// re-registration. A second Dispose then finds IsDormant true and does nothing, including
        /// no re-registration.
        /// </summary>
        internal static void Return(NativeDisposableReadOnlyObject obj, [MarshalAs(UnmanagedType.U1)] Boolean reregisterForFinalization)
        {
            if (!obj.IsDormant)
            {
                obj.IsDormant = true;
                try
                {
                    Monitor.Enter(s_resurrectionPool);
                    s_resurrectionPool.Push(obj);
                    Monitor.Exit(s_resurrectionPool);

                    if (reregisterForFinalization)
                    {
                        // Asks the runtime to run the finalizer again, undoing an earlier
                        // SuppressFinalize or finalizer run, so the pooled object can still be
                        // finalized later.
                        GC.ReRegisterForFinalize(obj);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    internal partial class NativeVdbReadOnlyObject : NativeDisposableReadOnlyObject, VdbReadOnlyObject, IDormantRecordWithFlags
    {
        /// <summary>
        /// Id and flags belong to the current binding and are replaced on each successful
        /// Resurrect.
        /// </summary>
        private UInt64 m_id;
        private ObjectFlags m_flags;
        virtual public UInt64 Id { get { return m_id; } }
        virtual public ObjectFlags Flags { get { return m_flags; } }

        public static unsafe NativeVdbReadOnlyObject Create(UInt64 id, hkReflect.RecordVar* hkobject, ObjectFlags flags)
        {
            return NativeVdbObjectPool.Create(id, hkobject, flags);
        }

        /// <summary>
        /// Rebinds the base wrapper first; id and flags change only when that succeeds, so a failed
        /// resurrection leaves the old values in place.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        virtual public unsafe Boolean Resurrect(UInt64 id, hkReflect.RecordVar* hkobject, ObjectFlags flags)
        {
            if (base.Resurrect(hkobject))
            {
                m_id = id;
                m_flags = flags;
                return true;
            }
            return false;
        }
        private void Dispose_NoSuppressFinalize() { NativeVdbObjectPool.Return(this, false); }
        private void Dispose_ReRegisterForFinalize() { NativeVdbObjectPool.Return(this, true); }
        /// <summary>
        /// Pools the object in NativeVdbObjectPool, then always runs the base Dispose in finally.
        /// The first Return sets IsDormant, so the base call's NativeDisposableObjectPool.Return
        /// finds it already dormant and skips it. The object therefore lands only in the derived
        /// pool.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    NativeVdbObjectPool.Return(this, false);
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    NativeVdbObjectPool.Return(this, true); // not disposing, but re-instate for finalization eventually.
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

    /// <summary>
    /// Same scheme as NativeDisposableObjectPool (lock-guarded pop, resurrect, or fall back to a
    /// new instance), but for NativeVdbReadOnlyObject, with id and flags passed through.
    /// </summary>
    internal static class NativeVdbObjectPool
    {
        private static Stack<NativeVdbReadOnlyObject> s_resurrectionPool = new Stack<NativeVdbReadOnlyObject>();
        
        internal unsafe static NativeVdbReadOnlyObject Create(UInt64 id, hkReflect.RecordVar* hkobject, ObjectFlags flags)
        {
            NativeVdbReadOnlyObject dedicatedObject = null;
            Monitor.Enter(s_resurrectionPool);
            if (s_resurrectionPool.Count > 0)
            {
                dedicatedObject = s_resurrectionPool.Pop();
            }
            Monitor.Exit(s_resurrectionPool);

            if (dedicatedObject != null)
            {
                dedicatedObject.IsDormant = false;
                try
                {
                    if (dedicatedObject.Resurrect(id, hkobject, flags))
                    {
                        return dedicatedObject;
                    }
                }
                catch (Exception)
                {
                }
            }

            return new NativeVdbReadOnlyObject(id, hkobject, flags);
        }

        /// <summary>
        /// An object that is already dormant is left untouched, so it is neither pushed again nor
        /// re-registered for finalization.
        /// </summary>
        internal static void Return(NativeVdbReadOnlyObject obj, [MarshalAs(UnmanagedType.U1)] Boolean reregisterForFinalization)
        {
            if (!obj.IsDormant)
            {
                obj.IsDormant = true;
                try
                {
                    Monitor.Enter(s_resurrectionPool);
                    s_resurrectionPool.Push(obj);
                    Monitor.Exit(s_resurrectionPool);

                    if (reregisterForFinalization)
                    {
                        GC.ReRegisterForFinalize(obj);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    /// <summary>
    /// WeakReference subclass with a factory. It does not keep the wrapper alive, so entries can
    /// outlive collected wrappers and must be checked through IsAlive or Target.
    /// </summary>
    internal class ResurrectableWeakRef : WeakReference
    {
        public static ResurrectableWeakRef Create(object obj)
        {
            return new ResurrectableWeakRef(obj);
        }

        public ResurrectableWeakRef(object obj) : base(obj)
        {
        }
    }

    /// <summary>
    /// Maps a native object address, stored as Int64, to weak references of the wrappers registered
    /// for it, so native teardown can be passed to every wrapper still alive.
    /// </summary>
    [DefaultMemberAttribute("Item")]
    internal class DisposedObjectRegistry : Dictionary<Int64, ResurrectableWeakRefList>
    {
        /// <summary>
        /// Wrappers whose Ptr is 0 are not tracked; this includes wrappers already flagged
        /// Disposed, since their Ptr reads 0.
        /// </summary>
        public void RegisterObject(NativeDisposableReadOnlyObject obj)
        {
            ResurrectableWeakRefList list = null;

            Int64 ptr = obj.Ptr;
            if (ptr != 0)
            {
                list = null;
                // The first wrapper for an address takes a list from ResurrectableWeakRefListPool,
                // which hands lists back cleared.
                if (!this.TryGetValue(ptr, out list))
                {
                    list = ResurrectableWeakRefList.Create();
                    this.Add(ptr, list);
                }

                // prune uncollected weak references.
                int index = list.Count - 1;
                // Walks backwards so RemoveAt does not shift entries still to be visited. Example:
                // for [alive, dead, alive], index 2 stays, index 1 is removed and index 0 stays,
                // leaving two entries before the new one is added.
                if (index >= 0)
                {
                    do
                    {
                        if (!list[index].IsAlive)
                        {
                            list.RemoveAt(index);
                        }
                        index--;
                    }
                    while (index >= 0);
                }

                // Registering the same wrapper twice adds a second weak reference, because no
                // duplicate check is made.
                list.Add(ResurrectableWeakRef.Create(obj));
            }
        }

        /// <summary>
        /// Flags every still-live wrapper for this address as Disposed, then drops the address from
        /// the registry; an unknown address is ignored.
        /// </summary>
        public unsafe void MarkDisposed(void* nativePtr)
        {
            object robj;
            ResurrectableWeakRefList list = null;
            if (this.TryGetValue((Int64)nativePtr, out list))
            {
                foreach (ResurrectableWeakRef weakref in list)
                {
                    // Target is read once into a local, so a collection between the null check and
                    // the cast cannot turn it into null.
                    robj = weakref.Target;
                    if (robj != null)
                    {
                        ((NativeDisposableReadOnlyObject)robj).Disposed = true;
                    }
                }
                this.Remove((Int64)nativePtr);
            }
        }

        /// <summary>
        /// Does what MarkDisposed does for every address, then empties the registry; afterwards
        /// each wrapper that was registered and still alive returns placeholder values.
        /// </summary>
        public void MarkAllDisposed()
        {
            object robj;
            foreach (ResurrectableWeakRefList entries in this.Values)
            {
                foreach (ResurrectableWeakRef weakref in entries)
                {
                    robj = weakref.Target;
                    if (robj != null)
                    {
                        ((NativeDisposableReadOnlyObject)robj).Disposed = true;
                    }
                }
            }
            this.Clear();
        }

        public void PurgeUnused()
        {
        }
    }

    /// <summary>
    /// Poolable list of weak references; Dispose returns it to ResurrectableWeakRefListPool rather
    /// than releasing it.
    /// </summary>
    [DefaultMemberAttribute("Item")]
    internal class ResurrectableWeakRefList : List<ResurrectableWeakRef>, IDormantObject, IDisposable
    {
        public static ResurrectableWeakRefList Create()
        {
            return ResurrectableWeakRefListPool.Create();
        }

        /// <summary>
        /// Always succeeds after removing every entry, so a recycled list never carries references
        /// from the address it served before.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        virtual public Boolean Resurrect()
        {
            Clear();
            return true;
        }

        private Boolean _Dormant = false;
        virtual public Boolean IsDormant
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _Dormant; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { _Dormant = value; }
        }
        private void Dispose_NoSuppressFinalize() { ResurrectableWeakRefListPool.Return(this, false); }
        private void Dispose_ReRegisterForFinalize() { ResurrectableWeakRefListPool.Return(this, true); }
        /// <summary>
        /// With disposing true it is pooled without finalizer re-registration; with false it is
        /// pooled and re-registered for finalization.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                Dispose_NoSuppressFinalize();
            }
            else
            {
                Dispose_ReRegisterForFinalize();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal static class ResurrectableWeakRefListPool
    {
        // Pool of dormant domain objects that can be resurrected.
        private static Stack<ResurrectableWeakRefList> s_resurrectionPool = new Stack<ResurrectableWeakRefList>();

        /// <summary>
        /// Pops a pooled list under the lock and clears it through Resurrect; if the pool is empty
        /// or Resurrect throws, a new list is returned.
        /// </summary>
        internal static ResurrectableWeakRefList Create()
        {
            ResurrectableWeakRefList dedicatedObject = null;
            Monitor.Enter(s_resurrectionPool);
            if (s_resurrectionPool.Count > 0)
            {
                dedicatedObject = s_resurrectionPool.Pop();
            }
            Monitor.Exit(s_resurrectionPool);

            if (dedicatedObject != null)
            {
                dedicatedObject.IsDormant = false;
                try
                {
                    if (dedicatedObject.Resurrect())
                    {
                        return dedicatedObject;
                    }
                }
                catch (Exception)
                {
                }
            }

            return new ResurrectableWeakRefList();
        }

        /// <summary>
        /// Guards on IsDormant like the other pools, so a list that is already pooled is never
        /// pushed twice.
        /// </summary>
        internal static void Return(ResurrectableWeakRefList obj, [MarshalAs(UnmanagedType.U1)] Boolean reregisterForFinalization)
        {
            if (!obj.IsDormant)
            {
                obj.IsDormant = true;
                try
                {
                    Monitor.Enter(s_resurrectionPool);
                    s_resurrectionPool.Push(obj);
                    Monitor.Exit(s_resurrectionPool);

                    if (reregisterForFinalization)
                    {
                        GC.ReRegisterForFinalize(obj);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
