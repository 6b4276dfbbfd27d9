/*
 * Inserts Item before position Index in a new array, and Index may equal Source.Length to append.
 * For Source a,b,c and Index 1: copy a, place Item, then copy b,c after it.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayInsertNode<T> : ArrayTransformNode<T>
    {
        [Input, ShowAsDrawer] public T Item;
        [Input, ShowAsDrawer] public int Index;

        protected override bool Transform()
        {
            if (Index < 0 || Index > Source.Length)
                return Fail("Insert index must be between zero and array length.");

            Result = new T[Source.Length + 1];
            Array.Copy(Source, Result, Index);
            Result[Index] = Item;
            Array.Copy(Source, Index, Result, Index + 1, Source.Length - Index);
            return true;
        }
    }
}
