/*
 * Outputs Source[Index] as Element; Element is reset to default before validation, so a missing
 * Source or out-of-range Index leaves default plus an error message.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayGetAtNode<T> : ArrayInputNode<T>
    {
        [Input, ShowAsDrawer] public int Index;
        [NonSerialized, Output(allowMultiple = true)] public T Element;

        protected override bool Process()
        {
            ClearMessages();
            Element = default;

            if (!ValidateSource() || !ValidateIndex(Index)) return false;

            Element = Source[Index];
            return true;
        }
    }
}
