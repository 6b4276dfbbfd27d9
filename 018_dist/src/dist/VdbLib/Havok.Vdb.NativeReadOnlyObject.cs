/*
 * Read-only view of a native reflected record. Its properties are held in two pooled property
 * sets, one non-raw and one raw, over the same native object. Resurrect rebinds both sets to a new
 * record and always reports success.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Havok.Vdb.Convert.Object
{
    internal partial class NativeReadOnlyObject : PooledObject, Havok.Vdb.Object
    {
        private NativeReadOnlyObjectPropertySet m_nativePropSet;

        private NativeReadOnlyObjectPropertySet m_nativeRawPropSet;

        public virtual unsafe long Ptr
        {
            get
            {
                // Reads the address from the non-raw set's native object, so it is meaningful only
                // after Resurrect has run.
                long num = hkReflect.Var.getPtr((hkReflect.Var*)this.m_nativePropSet.m_hkobject);
                return num;
            }
        }

        public virtual IReadOnlyDictionary<string, IProperty> Properties
        {
            get
            {
                // The same pooled set is returned on every read until the next Resurrect.
                return this.m_nativePropSet;
            }
        }

        public virtual IReadOnlyDictionary<string, IProperty> RawProperties
        {
            get
            {
                return this.m_nativeRawPropSet;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override bool Resurrect(hkReflect.RecordVar* hkobject)
        {
            this.m_nativePropSet = PropertySetPool.Create(hkobject, false);
            this.m_nativeRawPropSet = PropertySetPool.Create(hkobject, true);
            return true;
        }
    }
}
