/*
 * Reverses a clone of Source, so the connected input array keeps its order.
 */
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayReverseNode<T> : ArrayTransformNode<T>
    {
        protected override bool Transform()
        {
            Result = (T[])Source.Clone();
            Array.Reverse(Result);
            return true;
        }
    }
}
