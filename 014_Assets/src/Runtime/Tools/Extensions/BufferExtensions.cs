/*
 * Reads DynamicBuffer elements by index without going out of range. An empty buffer gives
 * default(T).
 */
using Unity.Entities;
using Unity.Mathematics;

public static class BufferExtensions
{
    public static T ElementAtClamp<T>(this DynamicBuffer<T> list, int index) where T : unmanaged
    {
        if (list.Length > 0)
        {
            // For example, with length 3, index 5 gives element 2 and index -1 gives element 0.
            int clampedIndex = math.clamp(index, 0, list.Length - 1);
            return list.ElementAt(clampedIndex);
        }
        return default;
    }
    
    public static T NextElementFrom<T>(this DynamicBuffer<T> list, int index) where T : unmanaged
    {
        if (list.Length > 0)
        {
            if (list.Length <= 1)
            {
                return list.ElementAtClamp(index);
            }
            
            // The index wraps around the end of the buffer: with length 3, index 2 gives element 0
            // and index 7 gives element 2.
            int nextIndex = (index + 1) % list.Length;
            return list.ElementAt(nextIndex);
        }
        return default;
    }
}
