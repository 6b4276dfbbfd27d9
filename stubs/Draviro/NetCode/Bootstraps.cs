// Stand-in for Latios Compatibility.UnityNetCode (as Draviro): per-role world bootstrap interfaces and the client/server bootstrap that finds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Entities;
using Unity.NetCode;

namespace Draviro.Compatibility.UnityNetCode
{
    public interface ICustomServerWorldBootstrap { World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags); }
    public interface ICustomClientWorldBootstrap { World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags); }
    public interface ICustomThinClientWorldBootstrap { World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags); }
    public interface ICustomLocalWorldBootstrap { World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags); }

    public static class DraviroClientServerBootstrap
    {
        internal static Type Find<TI>() { TypeManager.Initialize(); return FindLoaded<TI>(); }
        static Type FindLoaded<TI>() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .FirstOrDefault(t => typeof(TI).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null);

        static World Create<TI>(Func<TI, World> init, Func<World> fallback, bool appendToPlayerLoop = true)
        {
            var t = Find<TI>();
            var world = t != null ? init((TI)Activator.CreateInstance(t)) : fallback();
            if (appendToPlayerLoop) ScriptBehaviourUpdateOrder.AppendWorldToCurrentPlayerLoop(world);
            World.DefaultGameObjectInjectionWorld ??= world;
            return world;
        }

        const WorldSystemFilterFlags ServerFilter = WorldSystemFilterFlags.ServerSimulation;
        const WorldSystemFilterFlags ClientFilter = WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.Presentation;
        const WorldSystemFilterFlags LocalFilter = WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.Presentation;

        public static World CreateServerWorld(string name)
            => Create<ICustomServerWorldBootstrap>(b => b.Initialize(name, WorldFlags.GameServer, ServerFilter), () => ClientServerBootstrap.CreateServerWorld(name));
        public static World CreateClientWorld(string name, bool appendToPlayerLoop = true)
            => Create<ICustomClientWorldBootstrap>(b => b.Initialize(name, WorldFlags.GameClient, ClientFilter), () => ClientServerBootstrap.CreateClientWorld(name), appendToPlayerLoop);
        public static World CreateLocalWorld(string name)
            => Create<ICustomLocalWorldBootstrap>(b => b.Initialize(name, WorldFlags.Game, LocalFilter), () => ClientServerBootstrap.CreateLocalWorld(name));
    }
}
