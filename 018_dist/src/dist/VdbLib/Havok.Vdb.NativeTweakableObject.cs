/*
 * Represents a node in a tree of tweakable native objects. A root holds the native tweaker and an
 * id, and each child shares its owner's root and keeps a native path string from that root.
 * Read-only views go through MakeLive. When MakeLive fails, Ptr and Type report 0, TypeName
 * reports "Unknown", ToString returns an empty string and the property views return an empty
 * dictionary. Disposal cleans up the path string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb.Convert.Object
{
    internal partial class NativeTweakableObject : TweakableObject, IDisposable
    {
        /// <summary>
        /// Children are given ulong.MaxValue here, so Id on a child returns that value and not its
        /// root's id.
        /// </summary>
        internal ulong m_rootId;

        /// <summary>
        /// A root points to itself and a child copies its owner's m_root, so every node under one
        /// root shares it.
        /// </summary>
        internal NativeTweakableObject m_root;

        internal unsafe hkVdbTweaker* m_nativeTweaker;

        /// <summary>
        /// Starts at uint.MaxValue on a root and at uint.MaxValue - 1 on a child.
        /// </summary>
        internal uint m_cacheFrame;

        internal Havok.Vdb.Object m_nativeObjectRO;

        internal unsafe hkVdbReflect.Tweaker* m_nativeObjectRW;

        internal unsafe hkStringPtr* m_pathFromRoot;

        ~NativeTweakableObject()
        {
            Dispose(false);
        }

        internal unsafe NativeTweakableObject(NativeTweakableObject owner, sbyte* pathFromRoot)
        {
            m_rootId = ulong.MaxValue;
            m_root = owner.m_root;
            m_nativeTweaker = null;
            m_cacheFrame = uint.MaxValue - 1;
            // Allocates 8 bytes on the container heap for the hkStringPtr; if this returns null,
            // m_pathFromRoot ends up null and Release skips cleanup.
            hkStringPtr* path = (hkStringPtr*)Module1.AllocateContainerHeap(8ul);
            bool constructed = false;
            hkStringPtr* createdPath;
            try
            {
                if (path != null)
                {
                    createdPath = hkStringPtr.__ctor(path, pathFromRoot, -1);
                }
                else
                {
                    createdPath = null;
                }

                constructed = true;
            }
            finally
            {
                // If the hkStringPtr constructor throws, constructed stays false, so this frees
                // the heap block before the exception leaves the constructor.
                if (!constructed)
                {
                    Module1.DeallocateContainerHeap(path, 8ul);
                }
            }

            m_pathFromRoot = createdPath;
            // Unlike the root constructor, a child tries to go live at once; the result is ignored
            // here.
            MakeLive();
        }

        public unsafe NativeTweakableObject(ulong rootId, hkVdbTweaker* nativeTweaker)
        {
            m_rootId = rootId;
            m_root = this;
            m_nativeTweaker = nativeTweaker;
            m_cacheFrame = uint.MaxValue;
            hkStringPtr* path = (hkStringPtr*)Module1.AllocateContainerHeap(8ul);
            bool constructed = false;
            hkStringPtr* createdPath;
            try
            {
                if (path != null)
                {
                    createdPath = hkStringPtr.__ctor(path, null);
                }
                else
                {
                    createdPath = null;
                }

                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.DeallocateContainerHeap(path, 8ul);
                }
            }

            m_pathFromRoot = createdPath;
        }

        public override string ToString()
        {
            Havok.Vdb.Object liveObject;
            // Falls back to an empty string when the object cannot be made live or has no
            // read-only object.
            if (MakeLive())
            {
                liveObject = this.m_nativeObjectRO;
            }
            else
            {
                liveObject = null;
            }

            if (liveObject != null)
            {
                return liveObject.ToString();
            }

            return "";
        }

        public virtual ulong Id
        {
            get
            {
                return m_rootId;
            }
        }

        public virtual bool IsAlive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Computed anew on each read by calling MakeLive.
                return MakeLive();
            }
        }

        public virtual long Ptr
        {
            get
            {
                // Calls MakeLive, then returns the read-only object's value, or 0 when there is
                // none; Type and TypeName follow the same pattern.
                return (MakeLive() ? m_nativeObjectRO : null) != null ? this.m_nativeObjectRO.Ptr : 0L;
            }
        }

        public virtual long Type
        {
            get
            {
                return (MakeLive() ? m_nativeObjectRO : null) != null ? this.m_nativeObjectRO.Type : 0L;
            }
        }

        public virtual string TypeName
        {
            get
            {
                return (MakeLive() ? m_nativeObjectRO : null) != null ? this.m_nativeObjectRO.TypeName : "Unknown";
            }
        }

        public virtual IReadOnlyDictionary<string, IProperty> Properties
        {
            get
            {
                // Builds a new property set on each access while alive, and returns a separate
                // empty Dictionary otherwise, so callers never get null.
                if (IsAlive)
                {
                    return new NativeTweakablePropertySet(this, false);
                }

                return new Dictionary<string, IProperty>();
            }
        }

        public virtual IReadOnlyDictionary<string, IProperty> RawProperties
        {
            get
            {
                if (IsAlive)
                {
                    return new NativeTweakablePropertySet(this, true);
                }

                return new Dictionary<string, IProperty>();
            }
        }

        internal Havok.Vdb.Object GetRO()
        {
            Havok.Vdb.Object liveObject;
            if (MakeLive())
            {
                liveObject = this.m_nativeObjectRO;
            }
            else
            {
                liveObject = null;
            }

            return liveObject;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both paths run Release, so the path string is cleaned up whether the object is
            // disposed or finalized.
            if (disposing)
            {
                Release();
            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe void Release()
        {
            hkUntracked.markThreadAsNotLeakingUntrackedMemory();
            // Cleans up the path string through hkStringPtr when one was created; a null path from
            // a failed allocation is skipped.
            hkStringPtr* pathFromRoot = this.m_pathFromRoot;
            if (pathFromRoot != null)
            {
                hkStringPtr.cleanupLoadedObject(pathFromRoot, 1u);
            }
        }
    }
}
