/*
 * Exposes a tweakable object's properties as a read-only dictionary by forwarding every member to
 * m_properties, so lookups, counts and enumeration order all follow that dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Havok.Vdb.Convert.Object
{
    internal partial class NativeTweakablePropertySet : IReadOnlyDictionary<string, IProperty>
    {
        internal NativeTweakableObject m_owner;

        internal IDictionary<string, IProperty> m_properties;

        public virtual IEnumerator<KeyValuePair<string, IProperty>> GetEnumerator()
        {
            return this.m_properties.GetEnumerator();
        }

        public virtual IEnumerator GetEnumeratorNonGeneric()
        {
            // The cast to the non-generic IEnumerable gives an IEnumerator that yields the same
            // pairs as the generic one.
            return ((IEnumerable)this.m_properties).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumeratorNonGeneric();
        }

        public virtual IEnumerable<string> Keys
        {
            get
            {
                return this.m_properties.Keys;
            }
        }

        public virtual IEnumerable<IProperty> Values
        {
            get
            {
                return this.m_properties.Values;
            }
        }

        public virtual int Count
        {
            get
            {
                return this.m_properties.Count;
            }
        }

        public virtual IProperty this[string key]
        {
            get
            {
                // Forwards to the indexer of m_properties, which throws KeyNotFoundException for a
                // missing key, unlike the read-only set's name lookup; use TryGetValue when the
                // key may be absent.
                return this.m_properties[key];
            }
        }

        public virtual bool ContainsKey(string key)
        {
            return this.m_properties.ContainsKey(key);
        }

        public virtual bool TryGetValue(string key, out IProperty value)
        {
            return this.m_properties.TryGetValue(key, out value);
        }
    }
}
