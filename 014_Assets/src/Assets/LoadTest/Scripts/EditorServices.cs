using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-type singleton cache for editor services, resolved with FindFirstObjectByType.
/// Cached entries are checked against the Unity object identity, so a destroyed instance
/// is looked up again on the next call.
/// </summary>
public static class EditorServices
{
    private static readonly Dictionary<Type, UnityEngine.Object> _cache =
        new Dictionary<Type, UnityEngine.Object>();

    /// <summary>
    /// Resolve the cached instance of a service, falling back to a scene search for an
    /// active object. A miss is not cached so late-created instances are found on the next call.
    /// </summary>
    public static T Get<T>() where T : UnityEngine.Object
    {
        var type = typeof(T);
        // The null test uses Unity's object equality, so a destroyed instance counts as missing.
        // The cast holds because entries are stored only under their own type.
        if (_cache.TryGetValue(type, out var cached) && cached != null)
            return (T)cached;

        var found = UnityEngine.Object.FindFirstObjectByType<T>();
        if (found != null) _cache[type] = found;
        else _cache.Remove(type);
        return found;
    }

    /// <summary>Pin a known instance so later Gets resolve it directly.</summary>
    public static void Register<T>(T instance) where T : UnityEngine.Object
    {
        // A null instance is ignored. A non-null one replaces whatever was cached for the type.
        if (instance != null) _cache[typeof(T)] = instance;
    }

    /// <summary>Forget one service instance (e.g. its object was destroyed).</summary>
    public static void Unregister<T>() where T : UnityEngine.Object
    {
        _cache.Remove(typeof(T));
    }

    /// <summary>Drop every cached singleton.</summary>
    public static void Clear() => _cache.Clear();
}
