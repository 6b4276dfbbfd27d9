/*
 * Builds a new array one longer than Source, copies Source into it and stores Item in the last
 * slot; Source stays unchanged.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayAppendNode<T> : ArrayTransformNode<T>
    {
        [Input, ShowAsDrawer] public T Item;

        protected override bool Transform()
        {
            Result = new T[Source.Length + 1];
            Array.Copy(Source, Result, Source.Length);
            Result[Source.Length] = Item;
            return true;
        }
    }
}
