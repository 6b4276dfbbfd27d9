/*
 * Static registry of service instances held in two maps, global and local, keyed by each
 * instance's runtime type rather than the type argument. Resolve and TryResolve check local first,
 * so a local registration hides a global one of the same type. A service registered as a derived
 * type is not found by asking for its base type or an interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ServiceLocator
{
    private static readonly Dictionary<Type, object> _global = new();
    private static readonly Dictionary<Type, object> _local = new();

    public static void RegisterGlobal<T>(T service) where T : class
    {
        // Registering a second instance of the same type replaces the first; a null service fails
        // on GetType.
        _global[service.GetType()] = service;
    }

    public static void RegisterLocal<T>(T service) where T : class
    {
        _local[service.GetType()] = service;
    }

    public static T Resolve<T>()
    {
        if (_local.TryGetValue(typeof(T), out var localService))
            return (T)localService;

        if (_global.TryGetValue(typeof(T), out var globalService))
            return (T)globalService;

        throw new Exception($"Service not registered: {typeof(T)}");
    }

    public static bool TryResolve<T>(out T service)
    {
        if (_local.TryGetValue(typeof(T), out var localService))
        {
            service = (T)localService;
            return true;
        }

        if (_global.TryGetValue(typeof(T), out var globalService))
        {
            service = (T)globalService;
            return true;
        }

        service = default;
        return false;
    }

    public static IReadOnlyCollection<Type> GetGlobalServiceTypes()
    {
        return _global.Keys.ToArray();
    }

    public static IReadOnlyCollection<Type> GetLocalServiceTypes()
    {
        return _local.Keys.ToArray();
    }

    public static void ClearLocal() => _local.Clear();

    public static void ClearGlobal() => _global.Clear();
}
