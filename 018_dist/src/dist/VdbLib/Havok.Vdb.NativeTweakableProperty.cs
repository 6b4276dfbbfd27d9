/*
 * Wraps one writable property of a tweakable object, holding its owner, a native tweaker, its path
 * from the root and the raw flag. Reading and writing Value each call MakeLive first, and disposal
 * cleans up the path string.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Havok.Vdb.Convert.Object
{
    internal partial class NativeTweakableProperty : WritableProperty, IDisposable
    {
        private NativeTweakableObject m_owner;

        private unsafe hkVdbReflect.Tweaker* m_propertyTweaker;

        private unsafe hkStringPtr* m_pathFromRoot;

        private bool m_raw;

        ~NativeTweakableProperty()
        {
            Dispose(false);
        }

        public override object Value
        {
            get
            {
                // MakeLive runs before the stored value is read, and before the base setter stores
                // a new value.
                MakeLive();
                return _Value;
            }
            set
            {
                MakeLive();
                base.Value = value;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches run Release, so the path string is cleaned up on explicit disposal and
            // on finalization alike.
            if (disposing)
            {
                Release();
                return;
            }

            Release();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe void Release()
        {
            hkUntracked.markThreadAsNotLeakingUntrackedMemory();
            hkStringPtr* pathFromRoot = this.m_pathFromRoot;
            if (pathFromRoot != null)
            {
                hkStringPtr.cleanupLoadedObject(pathFromRoot, 1u);
            }
        }
    }
}
