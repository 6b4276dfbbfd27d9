/*
 * Outputs a shallow clone of Source: a new array holding the same elements.
 */
namespace DORVILIN.CodeCraft
{
    public abstract class ArrayCopyNode<T> : ArrayTransformNode<T>
    {
        protected override bool Transform()
        {
            Result = (T[])Source.Clone();
            return true;
        }
    }
}
