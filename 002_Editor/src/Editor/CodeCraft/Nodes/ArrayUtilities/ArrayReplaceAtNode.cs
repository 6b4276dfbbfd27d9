/*
 * Clones Source and overwrites the slot at a validated Index with Item, so the output keeps the
 * same length and Source stays untouched.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayReplaceAtNode<T> : ArrayTransformNode<T>
    {
        [Input, ShowAsDrawer] public T Item;
        [Input, ShowAsDrawer] public int Index;

        protected override bool Transform()
        {
            if (!ValidateIndex(Index)) return false;

            Result = (T[])Source.Clone();
            Result[Index] = Item;
            return true;
        }
    }
}
