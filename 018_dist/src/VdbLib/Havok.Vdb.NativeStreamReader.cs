/*
 * Lets a natively allocated buffer be read as a stream and frees that buffer on disposal. Both the
 * Dispose and finalizer paths run Release first. They then run the base Dispose inside a finally,
 * so the stream base is torn down even if freeing the chunk throws.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb.Convert.Stream.Reader
{
    internal class NativeStreamReader : UnmanagedMemoryStream
    {
        protected unsafe byte* m_data;

        protected Int32 m_size;

        ~NativeStreamReader()
        {
            Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Release();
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
                    Release();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        private unsafe void Release()
        {
            hkUntracked.markThreadAsNotLeakingUntrackedMemory();
            if (m_data != null)
            {
                Module1.DeallocateChunk(m_data, m_size);
                // Clearing the pointer makes a repeated Release skip DeallocateChunk, so the chunk
                // is never freed twice.
                m_data = null;
            }
        }
    }
}
