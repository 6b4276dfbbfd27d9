/*
 * Base for read-only property sets that are recycled through PropertySetPool. Create asks the pool
 * for a set bound to a native record with the given raw flag, Resurrect rebinds a pooled instance,
 * and Dispose or the finalizer returns it to the pool.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    internal abstract class PooledPropertySet : IDormantRecordWithToggle, IDisposable
    {
        /// <summary>
        /// A plain stored flag for IDormantRecordWithToggle that this class never reads itself.
        /// </summary>
        private bool m_isDormant;

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract unsafe bool Resurrect(hkReflect.RecordVar* hkobject, bool raw);

        public static unsafe Havok.Vdb.Convert.Object.NativeReadOnlyObjectPropertySet Create(hkReflect.RecordVar* hkobject, bool raw)
        {
            return PropertySetPool.Create(hkobject, raw);
        }

        public virtual bool IsDormant
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_isDormant;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isDormant = value;
            }
        }

        ~PooledPropertySet()
        {
            Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Passes false to PropertySetPool.Return on explicit disposal and true from the
            // finalizer; the cast requires this to be a NativeReadOnlyObjectPropertySet.
            if (disposing)
            {
                PropertySetPool.Return((Havok.Vdb.Convert.Object.NativeReadOnlyObjectPropertySet)this, false);
            }
            else
            {
                PropertySetPool.Return((Havok.Vdb.Convert.Object.NativeReadOnlyObjectPropertySet)this, true);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
