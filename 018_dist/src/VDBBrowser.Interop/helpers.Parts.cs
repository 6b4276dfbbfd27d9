/*
 * Read-only property values and pooling of native object wrappers. ResurrectionPool keeps one
 * stack of dormant objects per pooled type. Create pops one under a lock and tries to resurrect it
 * over a new native record, otherwise building a fresh one. Return marks an object dormant and
 * pushes it, optionally re-registering it for finalization so its finalizer runs again later.
 * ObjectPool and PropertySetPool bind this scheme to the two read-only wrapper classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using Havok.Vdb.Convert.Object;

namespace Havok.Vdb
{
    public interface VdbLiveObject : TweakableObject
    {
    }

    public interface IReadOnlyProperty : IProperty
    {
    }

    internal class ReadOnlyProperty : IReadOnlyProperty
    {
        private string _Name;
        private object _Value;

        internal ReadOnlyProperty(string name, object value)
        {
            _Name = name;
            _Value = value;
        }

        public virtual string Name { get { return _Name; } }
        public virtual object Value { get { return _Value; } }
        /// <summary>
        /// A new empty dictionary is built on each call; a read-only property carries no
        /// attributes.
        /// </summary>
        public virtual IReadOnlyDictionary<string, IProperty> Attributes { get { return new Dictionary<string, IProperty>(); } }

        public override string ToString()
        {
            // A null value displays as an empty string.
            return _Value != null ? _Value.ToString() : "";
        }
    }

    // Marker types selecting the element conversion of Module1's array readers and writers.
    internal sealed class StringArrayConverter { }
    internal sealed class UlongListConverter { }
    internal sealed class UlongArrayConverter { }
    internal sealed class IntArrayConverter { }

    internal partial class NativeDisposableReadOnlyObject
    {
        internal unsafe NativeDisposableReadOnlyObject(hkReflect.RecordVar* hkobject)
        {
            // Construction and resurrection share one path, so a fresh wrapper and a woken one are
            // set up identically.
            Resurrect(hkobject);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Resurrect(hkReflect.RecordVar* hkobject)
        {
            // The wrapper takes a pooled native object and clears _Disposed so a woken wrapper is
            // usable again. It always reports success.
            m_nativeObject = PooledObject.Create(hkobject);
            _Disposed = false;
            return true;
        }
    }

    internal partial class NativeVdbReadOnlyObject
    {
        internal unsafe NativeVdbReadOnlyObject(UInt64 id, hkReflect.RecordVar* hkobject, ObjectFlags flags) : base(hkobject)
        {
            m_id = id;
            m_flags = flags;
        }
    }

    // Summary:
    //     What a resurrection pool needs of the objects it keeps.
    internal interface IPooled
    {
        bool IsDormant { get; set; }
    }

    // Summary:
    //     The resurrection pool of NativeDisposableObjectPool (helpers.cs) over any pooled class. Create wakes a
    //     dormant object, or makes a new one when there is none or it won't wake; Return puts an object to sleep.
    internal abstract class ResurrectionPool<T> where T : class, IPooled
    {
        /// <summary>
        /// Static fields of a generic class are per closed type, so ObjectPool and PropertySetPool
        /// keep separate stacks.
        /// </summary>
        private static Stack<T> s_resurrectionPool = new Stack<T>();

        protected static T Create(Func<T, bool> resurrect, Func<T> create)
        {
            T dedicatedObject = null;
            // Only the pop is locked; resurrect runs outside the lock.
            Monitor.Enter(s_resurrectionPool);
            if (s_resurrectionPool.Count > 0)
            {
                dedicatedObject = s_resurrectionPool.Pop();
            }
            Monitor.Exit(s_resurrectionPool);

            if (dedicatedObject != null)
            {
                // If resurrect returns false or throws, the popped object is dropped, not pushed
                // back, and a new one is built instead.
                dedicatedObject.IsDormant = false;
                try
                {
                    if (resurrect(dedicatedObject))
                    {
                        return dedicatedObject;
                    }
                }
                catch (Exception)
                {
                }
            }

            return create();
        }

        internal static void Return(T obj, [MarshalAs(UnmanagedType.U1)] Boolean reregisterForFinalization)
        {
            // The dormant check makes a second Return of the same object do nothing, so no object
            // sits on the stack twice.
            if (!obj.IsDormant)
            {
                obj.IsDormant = true;
                Monitor.Enter(s_resurrectionPool);
                s_resurrectionPool.Push(obj);
                Monitor.Exit(s_resurrectionPool);

                if (reregisterForFinalization)
                {
                    GC.ReRegisterForFinalize(obj);
                }
            }
        }
    }

    internal abstract class ObjectPool : ResurrectionPool<NativeReadOnlyObject>
    {
        internal unsafe static NativeReadOnlyObject Create(hkReflect.RecordVar* hkobject)
        {
            return Create(obj => obj.Resurrect(hkobject), () => new NativeReadOnlyObject(hkobject));
        }
    }

    internal abstract class PropertySetPool : ResurrectionPool<NativeReadOnlyObjectPropertySet>
    {
        internal unsafe static NativeReadOnlyObjectPropertySet Create(hkReflect.RecordVar* hkobject, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            return Create(set => set.Resurrect(hkobject, raw), () => new NativeReadOnlyObjectPropertySet(hkobject, raw));
        }
    }
}
