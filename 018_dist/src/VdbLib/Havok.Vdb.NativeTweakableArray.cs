/*
 * Wraps a list of objects as an enumerable. Both the generic and non-generic enumerators come
 * straight from m_items, so iteration follows that list's order and rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Havok.Vdb.Convert.Object
{
    internal class NativeTweakableArray : IEnumerable<object>
    {
        public virtual IEnumerator<object> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        public virtual IEnumerator GetEnumeratorNonGeneric()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumeratorNonGeneric();
        }

        IList<object> m_items;

    }
}
