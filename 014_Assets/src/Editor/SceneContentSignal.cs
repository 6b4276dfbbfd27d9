/// <summary>
/// A monotonic counter bumped when scene content changes, so screens can detect
/// model changes without diffing per-entity.
/// </summary>
public static class SceneContentSignal
{
    /// <summary>Incremented on every <see cref="Bump()"/>.</summary>
    public static int Version { get; private set; }

    /// <summary>Marks that scene content has changed.</summary>
    public static void Bump()
    {
        // Wraps past int.MaxValue, so compare for inequality rather than order.
        Version++;
    }
}
