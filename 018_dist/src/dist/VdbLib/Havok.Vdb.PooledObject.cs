/*
 * Base for read-only objects that are recycled through ObjectPool instead of being freed. Create
 * hands out a pooled NativeReadOnlyObject, Resurrect rebinds an instance to a new native record,
 * and disposing or finalizing returns the instance to the pool.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    internal abstract class PooledObject : IDormantRecord, IDisposable
    {
        private bool m_isDormant;

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract unsafe bool Resurrect(hkReflect.RecordVar* hkobject);

        public static unsafe Havok.Vdb.Convert.Object.NativeReadOnlyObject Create(hkReflect.RecordVar* hkobject)
        {
            return ObjectPool.Create(hkobject);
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

        ~PooledObject()
        {
            Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Returns this to ObjectPool with false on explicit disposal and with true from the
            // finalizer; the cast requires this to be a NativeReadOnlyObject.
            if (disposing)
            {
                ObjectPool.Return((Havok.Vdb.Convert.Object.NativeReadOnlyObject)this, false);
            }
            else
            {
                ObjectPool.Return((Havok.Vdb.Convert.Object.NativeReadOnlyObject)this, true);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
