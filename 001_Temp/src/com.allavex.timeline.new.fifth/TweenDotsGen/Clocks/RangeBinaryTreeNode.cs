/*
 * A tree node stores a value and the array indexes of its left and right children, and both
 * indexes default to -1.
 */
using Unity.Collections;

namespace TweenGenDots.Clocks
{
    public unsafe struct RangeBinaryTreeNode<T>
	    where T : unmanaged, IRangeBinaryTreeNode
    {
	    public T Value;
	    public int LeftIndex;
	    public int RightIndex;
	    public RangeBinaryTreeNode(T value, int leftIndex = -1, int rightIndex = -1)
	    {
		    Value = value;
		    LeftIndex = leftIndex;
		    RightIndex = rightIndex;
	    }
    }
}
