/*
 * Presents the members of a native reflected object as a read-only dictionary from names to
 * properties. m_raw picks the raw or non-raw member view for every lookup and enumeration.
 * Enumeration, Keys and Values each build a fresh NativePropertyEnumerator over m_hkobject, and
 * Keys and Values turn it into a whole dictionary first, so each call walks every member again.
 * Name lookups go to FindPropertyByName instead of enumerating. The nested enumerator owns one
 * native iterator, which Reset and Release destroy and delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb.Convert.Object
{
    internal partial class NativeReadOnlyObjectPropertySet : PooledPropertySet, IReadOnlyDictionary<string, IProperty>
    {
        /// <summary>
        /// Dereferenced by native calls on every access, so it must stay valid while this set is in
        /// use.
        /// </summary>
        internal unsafe hkVdbReflect.Var* m_hkobject;

        /// <summary>
        /// Passed unchanged to every enumerator and lookup, so one instance always shows a single
        /// view.
        /// </summary>
        internal bool m_raw;

        /// <summary>
        /// Each call builds a new native enumerator and adapts it through Module1.ToEnumerator;
        /// nothing is cached between calls.
        /// </summary>
        public unsafe virtual IEnumerator<KeyValuePair<string, IProperty>> GetEnumerator()
        {
            NativeReadOnlyObjectPropertySet.NativePropertyEnumerator nativePropertyEnumerator = new NativeReadOnlyObjectPropertySet.NativePropertyEnumerator(this.m_hkobject, this.m_raw);
            return Module1.ToEnumerator(nativePropertyEnumerator);
        }

        public unsafe virtual IEnumerator GetEnumeratorNonGeneric()
        {
            NativeReadOnlyObjectPropertySet.NativePropertyEnumerator nativePropertyEnumerator = new NativeReadOnlyObjectPropertySet.NativePropertyEnumerator(this.m_hkobject, this.m_raw);
            return Module1.ToEnumerator(nativePropertyEnumerator);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumeratorNonGeneric();
        }

        public unsafe virtual IEnumerable<string> Keys
        {
            get
            {
                // Builds a full dictionary from a fresh enumerator only to take its keys, so the
                // cost grows with the member count on every access.
                NativeReadOnlyObjectPropertySet.NativePropertyEnumerator nativePropertyEnumerator = new NativeReadOnlyObjectPropertySet.NativePropertyEnumerator(this.m_hkobject, this.m_raw);
                return Module1.ToDictionary(nativePropertyEnumerator).Keys;
            }
        }

        public unsafe virtual IEnumerable<IProperty> Values
        {
            get
            {
                NativeReadOnlyObjectPropertySet.NativePropertyEnumerator nativePropertyEnumerator = new NativeReadOnlyObjectPropertySet.NativePropertyEnumerator(this.m_hkobject, this.m_raw);
                return Module1.ToDictionary(nativePropertyEnumerator).Values;
            }
        }

        public unsafe virtual int Count
        {
            get
            {
                // Asks the native var for its member count directly rather than enumerating.
                return hkVdbReflect.Var.countMemberVars(this.m_hkobject);
            }
        }

        public unsafe virtual IProperty this[string key]
        {
            get
            {
                return NativeReadOnlyObjectPropertySet.FindPropertyByName(this.m_hkobject, key, this.m_raw);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe virtual bool TryGetValue(string key, out IProperty value)
        {
            IProperty property = NativeReadOnlyObjectPropertySet.FindPropertyByName(this.m_hkobject, key, this.m_raw);
            value = property;
            // A null result from the name lookup counts as a missing key, so value is set to null
            // and false is returned.
            return property != null;
        }

        private unsafe static IReadOnlyProperty CreateProperty(char* name, object obj)
        {
            // Copies the null-terminated UTF-16 name into a managed string before pairing it with
            // the value.
            return new ReadOnlyProperty(new string(name), obj);
        }

        private unsafe static KeyValuePair<string, IProperty> CreateKeyValuePair(char* name, object obj)
        {
            // One string instance serves as both the dictionary key and the property name.
            string text = new string(name);
            ReadOnlyProperty readOnlyProperty = new ReadOnlyProperty(text, obj);
            return new KeyValuePair<string, IProperty>(text, readOnlyProperty);
        }

        private unsafe static KeyValuePair<string, IProperty> CreateKeyValuePairFromNative(sbyte* name, hkReflect.Var* var, [MarshalAs(UnmanagedType.U1)] bool raw)
        {
            // Here the name arrives as a native byte string, and the key is taken from the created
            // property's Name, so the key and the name always match.
            IReadOnlyProperty readOnlyProperty = CreatePropertyFromNative(name, var, raw);
            return new KeyValuePair<string, IProperty>(readOnlyProperty.Name, readOnlyProperty);
        }

        private partial class NativePropertyEnumerator : IEnumerator<KeyValuePair<string, IProperty>>
        {
            private unsafe hkVdbReflect.Var* m_hkobject;

            private bool m_raw;

            /// <summary>
            /// Null after construction and after Reset.
            /// </summary>
            private unsafe hkVdbReflect.Var._Iterator* m_iterator;

            public unsafe NativePropertyEnumerator(hkVdbReflect.Var* hkobject, [MarshalAs(UnmanagedType.U1)] bool raw)
            {
                this.m_hkobject = hkobject;
                this.m_raw = raw;
                this.m_iterator = null;
                // With m_iterator already null, Reset deletes nothing and only leaves the field
                // null.
                this.Reset();
            }

            ~NativePropertyEnumerator()
            {
                this.Dispose(false);
            }

            /// <summary>
            /// Both branches only call Release, so finalization and explicit disposal free the
            /// native iterator the same way.
            /// </summary>
            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    this.Release();
                    return;
                }

                this.Release();
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            public virtual KeyValuePair<string, IProperty> Current
            {
                get
                {
                    return this.GetCurrentKeyValuePair();
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.GetCurrentKeyValuePair();
                }
            }

            public unsafe virtual void Reset()
            {
                hkVdbReflect.Var._Iterator* iterator = this.m_iterator;
                if (iterator != null)
                {
                    // Runs the iterator's destructor before freeing its block, and the next pass
                    // then starts with no iterator.
                    hkVdbReflect.Var._Iterator.__dtor(iterator);
                    Module1.delete(iterator, 56uL);
                }

                this.m_iterator = null;
            }

            private unsafe void Release()
            {
                hkUntracked.markThreadAsNotLeakingUntrackedMemory();
                hkVdbReflect.Var._Iterator* iterator = this.m_iterator;
                if (iterator != null)
                {
                    hkVdbReflect.Var._Iterator.__dtor(iterator);
                    Module1.delete(iterator, 56uL);
                }
            }
        }
    }
}
