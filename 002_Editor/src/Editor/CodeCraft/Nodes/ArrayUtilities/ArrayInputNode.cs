/*
 * Base for nodes reading one Source array; each check returns true on success, or posts a
 * high-importance error through Fail and returns false.
 */
using GraphProcessor;
using System;

namespace DORVILIN.CodeCraft
{
    public abstract class ArrayInputNode<T> : BaseDORVILINNode
    {
        [NonSerialized,Input] public T[] Source;

        protected bool ValidateSource()
        {
            return GetPort(nameof(Source))?.GetEdges().Count == 1 && Source != null || Fail("Connect an array to Source.");
        }

        /// <summary>
        /// Reads Source.Length, so call it only after ValidateSource has returned true.
        /// </summary>
        protected bool ValidateIndex(int index)
        {
            return index >= 0 && index < Source.Length ||
                   Fail("Index is outside the array.");
        }

        protected bool Fail(string message)
        {
            AddMessage(message, NodeMessageType.Error, NodeMessageImportance.High);
            return false;
        }
    }
}
