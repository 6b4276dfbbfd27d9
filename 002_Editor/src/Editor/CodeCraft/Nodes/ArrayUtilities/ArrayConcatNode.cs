/*
 * Returns Source followed by Other in a new array, e.g. lengths 3 and 2 give length 5 with Other
 * at indices 3 and 4; fails unless Other has exactly one edge and a non-null value.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayConcatNode<T> : ArrayTransformNode<T>
    {
        [NonSerialized, Input] public T[] Other;

        protected override bool Transform()
        {
            if (GetPort(nameof(Other))?.GetEdges().Count != 1 || Other == null)
                return Fail("Connect the second array to Other.");

            Result = new T[Source.Length + Other.Length];
            Array.Copy(Source, Result, Source.Length);
            Array.Copy(Other, 0, Result, Source.Length, Other.Length);
            return true;
        }
    }
}
