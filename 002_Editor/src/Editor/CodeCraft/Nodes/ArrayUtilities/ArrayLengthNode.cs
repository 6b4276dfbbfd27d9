/*
 * Outputs Source.Length as Length; Length is reset to zero first, so a missing Source also reads
 * as zero, together with an error message.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayLengthNode<T> : ArrayInputNode<T>
    {
        [NonSerialized, Output(allowMultiple = true)] public int Length;

        protected override bool Process()
        {
            ClearMessages();
            Length = 0;

            if (!ValidateSource()) return false;

            Length = Source.Length;
            return true;
        }
    }
}
