/*
 * Carries progress figures for a running task as work-estimate event arguments, and holds a
 * reference on the native progress reporter that produced them. The constructor adds that
 * reference, and Release removes it on explicit Dispose and from the finalizer alike. The counts,
 * the time remaining, the message and the cancel flag are plain settable values with no checks
 * between them.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    ///<summary>
    /// Implements data associated with a work estimate, which itself can be associated with a running task.
    ///
    /// If a work estimate is marked as cancelable, a UI should be able to cancel accordingly.
    ///</summary>
    internal class TotalWorkEstimateImpl : WorkEstimateUpdatedEventArgs, IDisposable
    {
        /// <summary>
        /// Nothing keeps CompletedWorkItems at or below EstimatedWorkItems, and either may be zero,
        /// so code forming a ratio from them must handle a zero estimate.
        /// </summary>
        private uint m_completedWorkItems;
        private uint m_estimatedWorkItems;
        private double m_estimatedTimeRemaining;
        private string m_message;
        private bool m_canCancel;

        /// <summary>
        /// The native reporter that is sending the events out to us.
        /// </summary>
        public unsafe hkVdbProgressReporter* m_reporter;

        public unsafe TotalWorkEstimateImpl(hkVdbProgressReporter* reporter, bool canCancel)
        {
            m_reporter = reporter;
            // This reference keeps the reporter from being released while this object holds it,
            // and the removal in Release balances it.
            hkReferencedObject.referenceNoCheck((hkReferencedObject*)m_reporter);

            CanCancel = canCancel;
        }

        ~TotalWorkEstimateImpl()
        {
            Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches call Release, so the reporter reference is dropped whether the object
            // is disposed or finalized; Dispose then suppresses the finalizer so the reference is
            // not dropped a second time.
            if (disposing)
            {
                Release();
            }
            else
            {
                Release();
            }
        }

        private unsafe void Release()
        {
            hkUntracked.markThreadAsNotLeakingUntrackedMemory();
            hkReferencedObject.removeReferenceNoCheck((hkReferencedObject*)m_reporter);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual uint CompletedWorkItems
        {
            get
            {
                return m_completedWorkItems;
            }

            set
            {
                m_completedWorkItems = value;
            }
        }

        public virtual uint EstimatedWorkItems
        {
            get
            {
                return m_estimatedWorkItems;
            }

            set
            {
                m_estimatedWorkItems = value;
            }
        }

        public virtual double EstimatedTimeRemaining
        {
            get
            {
                return m_estimatedTimeRemaining;
            }

            set
            {
                m_estimatedTimeRemaining = value;
            }
        }

        public virtual string Message
        {
            get
            {
                return m_message;
            }

            set
            {
                m_message = value;
            }
        }

        public virtual bool CanCancel
        {
            // Marshalled as a single byte when the value crosses to native code.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_canCancel;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_canCancel = value;
            }
        }
    }
}
