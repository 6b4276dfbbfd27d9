/*
 * Copies Count elements starting at Index into a new array; Index may equal Source.Length when
 * Count is zero. For length 5, Index 3 allows Count 0 to 2.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArraySliceNode<T> : ArrayTransformNode<T>
    {
        [Input, ShowAsDrawer] public int Index;
        [Input, ShowAsDrawer] public int Count;

        protected override bool Transform()
        {
            if (Index < 0 || Index > Source.Length ||
                Count < 0 || Count > Source.Length - Index)
            {
                return Fail("Slice must fit inside the array; Count may be zero.");
            }

            Result = new T[Count];
            Array.Copy(Source, Index, Result, 0, Count);
            return true;
        }
    }
}
