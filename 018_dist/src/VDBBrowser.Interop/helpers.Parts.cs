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
        public virtual IReadOnlyDictionary<string, IProperty> Attributes { get { return new Dictionary<string, IProperty>(); } }

        public override string ToString()
        {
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
            Resurrect(hkobject);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Resurrect(hkReflect.RecordVar* hkobject)
        {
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

    internal static class ObjectPool
    {
        private static Stack<NativeReadOnlyObject> s_resurrectionPool = new Stack<NativeReadOnlyObject>();

        internal unsafe static NativeReadOnlyObject Create(hkReflect.RecordVar* hkobject)
        {
            NativeReadOnlyObject dedicatedObject = null;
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
                    if (dedicatedObject.Resurrect(hkobject))
                    {
                        return dedicatedObject;
                    }
                }
                catch (Exception)
                {
                }
            }

            return new NativeReadOnlyObject(hkobject);
        }

        internal static void Return(NativeReadOnlyObject obj, [MarshalAs(UnmanagedType.U1)] Boolean reregisterForFinalization)
        {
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

    internal static class PropertySetPool
    {
        private static Stack<NativeReadOnlyObjectPropertySet> s_resurrectionPool = new Stack<NativeReadOnlyObjectPropertySet>();

        internal unsafe static NativeReadOnlyObjectPropertySet Create(hkReflect.RecordVar* hkobject, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            NativeReadOnlyObjectPropertySet dedicatedObject = null;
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
                    if (dedicatedObject.Resurrect(hkobject, raw))
                    {
                        return dedicatedObject;
                    }
                }
                catch (Exception)
                {
                }
            }

            return new NativeReadOnlyObjectPropertySet(hkobject, raw);
        }

        internal static void Return(NativeReadOnlyObjectPropertySet obj, [MarshalAs(UnmanagedType.U1)] Boolean reregisterForFinalization)
        {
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
}
