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
                IDictionary<string, IProperty> properties = this.m_properties;
                IProperty property = ((IDictionary<string, IProperty>)properties)[key];
                return property;
            }
        }

        public virtual bool ContainsKey(string key)
        {
            bool flag = this.m_properties.ContainsKey(key);
            return flag;
        }

        public virtual bool TryGetValue(string key, out IProperty value)
        {
            IDictionary<string, IProperty> properties = this.m_properties;
            bool flag = ((IDictionary<string, IProperty>)properties).TryGetValue(key, out value);
            return flag;
        }
    }
}
