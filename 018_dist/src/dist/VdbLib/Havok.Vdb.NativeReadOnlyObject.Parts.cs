/*
 * Lets managed code read native reflected records as property sets, and keeps tweakable objects in
 * step with the native tweaker. A read-only object or property set holds only the record pointer
 * and a raw flag, both set through Resurrect, and converts members when they are asked for.
 * FindPropertyByName and the enumerator look members up natively, and ValueFromNative turns each
 * one into a bool, long, float, string or nested pooled object. On the tweakable side,
 * NativeTweakableObject.MakeLive fetches the root record again only when the tweaker's frame
 * changes, then follows the dot-separated path down to the child. The property set and each
 * property read their values through the owner's GetRO.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Havok.Vdb.Convert.Object
{
    internal partial class NativeReadOnlyObject : IPooled
    {
        internal unsafe NativeReadOnlyObject(hkReflect.RecordVar* hkobject)
        {
            // The constructor runs Resurrect, the same call used to reset the object, so a new
            // instance and a reused one start from the same state.
            Resurrect(hkobject);
        }

        /// <summary>
        /// The address of the type descriptor, as a long, so two objects have equal Type exactly
        /// when they share a descriptor pointer.
        /// </summary>
        public virtual unsafe long Type { get { return (long)m_nativePropSet.m_hkobject->m_type; } }

        public virtual unsafe string TypeName { get { return hkMemHeap.FromUtf8(m_nativePropSet.m_hkobject->m_type->m_name); } }
    }

    internal partial class NativeReadOnlyObjectPropertySet : IPooled
    {
        internal unsafe NativeReadOnlyObjectPropertySet(hkReflect.RecordVar* hkobject, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            Resurrect(hkobject, raw);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override unsafe bool Resurrect(hkReflect.RecordVar* hkobject, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            // The pointer is only reinterpreted, not copied, so this set is usable only while the
            // native record lives.
            m_hkobject = (hkVdbReflect.Var*)hkobject;
            m_raw = raw;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ContainsKey(string key)
        {
            IProperty property;
            return TryGetValue(key, out property);
        }

        private static unsafe IReadOnlyProperty FindPropertyByName(hkVdbReflect.Var* hkobject, string name, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            hkReflect.Var member;
            // findMember fills the stack local member and passes raw on; a name it does not find
            // yields null rather than an exception.
            if (!hkVdbReflect.Var.findMember(hkobject, name, raw, &member))
            {
                return null;
            }
            // Scalar values are read here, so later native writes do not show in this property; a
            // record value still refers to the native memory.
            return new ReadOnlyProperty(name, ValueFromNative(&member));
        }

        private static unsafe IReadOnlyProperty CreatePropertyFromNative(sbyte* name, hkReflect.Var* var, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            return new ReadOnlyProperty(hkMemHeap.FromUtf8(name), ValueFromNative(var));
        }

        // Summary:
        //     The managed value of a reflected variable; a record becomes a nested object.
        private static unsafe object ValueFromNative(hkReflect.Var* var)
        {
            switch ((hkReflect.Kind)var->m_type->m_kind)
            {
                // Any nonzero byte reads as true; Int is always read as a full 64-bit value, and
                // kinds not listed give null.
                case hkReflect.Kind.Bool: return *(byte*)var->m_addr != 0;
                case hkReflect.Kind.Int: return *(long*)var->m_addr;
                case hkReflect.Kind.Float: return *(float*)var->m_addr;
                case hkReflect.Kind.String: return hkMemHeap.FromUtf8(*(sbyte**)var->m_addr);
                // A new Var wraps the same address and type, so the nested object views the member
                // in place and does not copy it.
                case hkReflect.Kind.Record: return PooledObject.Create((hkReflect.RecordVar*)hkReflect.Var.create(var->m_addr, var->m_type));
                default: return null;
            }
        }

        private partial class NativePropertyEnumerator
        {
            [return: MarshalAs(UnmanagedType.U1)]
            public virtual unsafe bool MoveNext()
            {
                if (m_iterator == null)
                {
                    // The 56-byte iterator is created on the first MoveNext from m_hkobject and
                    // m_raw as they are at that moment.
                    m_iterator = hkVdbReflect.Var._Iterator.__ctor((hkVdbReflect.Var._Iterator*)hkMemHeap.alloc(56), m_hkobject, m_raw);
                }
                return hkVdbReflect.Var._Iterator.advance(m_iterator);
            }

            private unsafe KeyValuePair<string, IProperty> GetCurrentKeyValuePair()
            {
                // Needs a prior MoveNext, because m_iterator stays null until the first call.
                return CreateKeyValuePairFromNative(m_iterator->m_currentName, &m_iterator->m_current, m_raw);
            }
        }
    }

    internal partial class NativeTweakableObject
    {
        // Summary:
        //     Fetches the object again from the native tweaker when the tweaker's frame has moved on, following
        //     the path from the root object for a child. Returns whether the object is alive.
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool MakeLive()
        {
            hkVdbTweaker* tweaker = m_root.m_nativeTweaker;
            // With no tweaker the frame counts as 0, so an object whose cached frame is already 0
            // is not fetched again.
            uint frame = tweaker != null ? tweaker->m_frame : 0u;
            if (m_cacheFrame != frame)
            {
                m_cacheFrame = frame;
                // Example: the path "a.b" looks up member a of the root record and then member b
                // of that one, using raw names; a null or empty path keeps the root record.
                hkReflect.RecordVar* record = tweaker != null ? hkVdbTweaker.getObject(tweaker, m_root.m_rootId) : null;
                string path = m_pathFromRoot != null ? m_pathFromRoot->cString() : null;
                if (record != null && !string.IsNullOrEmpty(path))
                {
                    foreach (string name in path.Split('.'))
                    {
                        hkReflect.Var member;
                        if (!hkVdbReflect.Var.findMember((hkVdbReflect.Var*)record, name, true, &member))
                        {
                            // One missing segment drops the whole object, so MakeLive then returns
                            // false until a later frame finds it again.
                            record = null;
                            break;
                        }
                        record = (hkReflect.RecordVar*)hkReflect.Var.create(member.m_addr, member.m_type);
                    }
                }
                m_nativeObjectRW = (hkVdbReflect.Tweaker*)record;
                m_nativeObjectRO = record != null ? PooledObject.Create(record) : null;
            }
            return m_nativeObjectRO != null;
        }
    }

    internal partial class NativeTweakablePropertySet
    {
        internal NativeTweakablePropertySet(NativeTweakableObject owner, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            m_owner = owner;
            m_properties = new Dictionary<string, IProperty>();
            Havok.Vdb.Object liveObject = owner.GetRO();
            if (liveObject != null)
            {
                foreach (KeyValuePair<string, IProperty> property in raw ? liveObject.RawProperties : liveObject.Properties)
                {
                    // Values are copied when the set is built; each property refreshes itself
                    // later through its own MakeLive.
                    m_properties[property.Key] = new NativeTweakableProperty(owner, property.Key, property.Value.Value, raw);
                }
            }
        }
    }

    internal partial class NativeTweakableProperty
    {
        internal unsafe NativeTweakableProperty(NativeTweakableObject owner, string name, object value, [MarshalAs(UnmanagedType.U1)] bool raw) : base(name, value)
        {
            m_owner = owner;
            m_raw = raw;
            // The name is stored as an hkStringPtr in an 8-byte container-heap block.
            m_pathFromRoot = hkStringPtr.__ctor((hkStringPtr*)Module1.AllocateContainerHeap(8ul), hkMemHeap.Utf8(name));
        }

        // Summary:
        //     Brings the value up to date from the live object; false once the object is gone.
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool MakeLive()
        {
            Havok.Vdb.Object liveObject = m_owner.GetRO();
            IProperty property;
            // Returns false when the owner has no live object or the name is absent; in that case
            // _Value keeps its previous value.
            if (liveObject != null && (m_raw ? liveObject.RawProperties : liveObject.Properties).TryGetValue(_Name, out property))
            {
                _Value = property.Value;
                return true;
            }
            return false;
        }
    }
}
