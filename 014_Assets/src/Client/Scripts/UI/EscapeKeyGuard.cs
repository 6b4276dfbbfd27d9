using UnityEngine;

// One Escape press closes one thing: the first handler of the frame consumes it, the others see it handled.
public static class EscapeKeyGuard
{
    private static int _handledFrame = -1;

    public static bool IsHandledThisFrame => _handledFrame == Time.frameCount;

    public static bool TryConsume()
    {
        if (IsHandledThisFrame)
            return false;
        _handledFrame = Time.frameCount;
        return true;
    }
}
