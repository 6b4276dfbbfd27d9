/*
 * Keeps the first occurrence of each value in Source order, using the element type's default
 * equality through a HashSet; for example 1,2,1,3 yields 1,2,3.
 */
using System.Collections.Generic;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayDistinctNode<T> : ArrayTransformNode<T>
    {
        protected override bool Transform()
        {
            var seen = new HashSet<T>();
            var result = new List<T>(Source.Length);

            foreach (var item in Source)
            {
                if (!seen.Add(item)) continue;
                result.Add(item);
            }

            Result = result.ToArray();
            return true;
        }
    }
}
