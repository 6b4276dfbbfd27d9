/*
 * Template for array-to-array nodes: Process clears messages, resets Result to empty, validates
 * Source, then runs Transform, so a failed check leaves Result empty.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayTransformNode<T> : ArrayInputNode<T>
    {
        [NonSerialized,Output(allowMultiple = true)] public T[] Result = Array.Empty<T>();

        protected abstract bool Transform();

        protected sealed override bool Process()
        {
            ClearMessages();
            Result = Array.Empty<T>();
            return ValidateSource() && Transform();
        }
    }
}
