using System;

/// <summary>
/// Holds the active handler for a picked texture path and notifies listeners when it changes.
/// </summary>
public static class TexturePickBridge
{
    static Action<string> _assign;

    public static Action<string> Assign
    {
        get { return _assign; }
        // Delegate Equals compares target and method, so assigning the same handler again does not
        // raise Changed.
        set { if (Equals(_assign, value)) return; _assign = value; var c = Changed; if (c != null) c(); }
    }

    public static bool CanAssign => _assign != null;
    public static event Action Changed;
}
