/*
 * Builds a copy of Source without the element at Index: copies the Index items before it, then the
 * Length minus Index minus one items after it, shifted down by one.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayRemoveAtNode<T> : ArrayTransformNode<T>
    {
        [Input, ShowAsDrawer] public int Index;

        protected override bool Transform()
        {
            if (!ValidateIndex(Index)) return false;

            Result = new T[Source.Length - 1];
            Array.Copy(Source, Result, Index);
            Array.Copy(Source, Index + 1, Result, Index, Source.Length - Index - 1);
            return true;
        }
    }
}
