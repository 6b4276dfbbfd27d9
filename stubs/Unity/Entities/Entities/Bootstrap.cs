// Stand-in for Unity.Entities world bootstrap: ICustomBootstrap lookup, DefaultWorldInitialization, system discovery and the player-loop hook.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public interface ICustomBootstrap { bool Initialize(string defaultWorldName); }

    public static class DefaultWorldInitialization
    {
        static AppDomain LoadedDomain() { TypeManager.Initialize(); return AppDomain.CurrentDomain; }
        static IEnumerable<Type> AllTypes() => LoadedDomain().GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            Type boot = null;
            foreach (var t in AllTypes().Where(t => typeof(ICustomBootstrap).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null))
                if (boot == null || boot.IsAssignableFrom(t)) boot = t;
                else if (!t.IsAssignableFrom(boot)) UnityEngine.Debug.LogError("Multiple custom ICustomBootstrap specified, ignoring " + t);
            if (boot != null && ((ICustomBootstrap)Activator.CreateInstance(boot)).Initialize(defaultWorldName)) return World.DefaultGameObjectInjectionWorld;
            var world = new World(defaultWorldName, editorWorld ? WorldFlags.Editor : WorldFlags.Game);
            World.DefaultGameObjectInjectionWorld = world;
            AddSystemsToRootLevelSystemGroups(world, GetAllSystems(WorldSystemFilterFlags.Default, false));
            ScriptBehaviourUpdateOrder.AppendWorldToCurrentPlayerLoop(world);
            return world;
        }

        static WorldSystemFilterFlags Expand(WorldSystemFilterFlags f) => (f & WorldSystemFilterFlags.Default) != 0 ? (f & ~WorldSystemFilterFlags.Default) | WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.Presentation : f;
        internal static WorldSystemFilterFlags FlagsOf(Type t)
        {
            var a = t.GetCustomAttribute<WorldSystemFilterAttribute>(true);
            if (a != null) return a.FilterFlags;
            var g = t.GetCustomAttributes<UpdateInGroupAttribute>(true).FirstOrDefault()?.GroupType;
            for (int depth = 0; g != null && depth < 16; depth++)
            {
                var ga = g.GetCustomAttribute<WorldSystemFilterAttribute>(true);
                if (ga != null) return ga.ChildDefaultFilterFlags;
                g = g.GetCustomAttributes<UpdateInGroupAttribute>(true).FirstOrDefault()?.GroupType;
            }
            return WorldSystemFilterFlags.Default;
        }
        static bool IsSystem(Type t) => !t.IsAbstract && !t.ContainsGenericParameters && !t.IsDefined(typeof(DisableAutoCreationAttribute), false) && !t.Assembly.IsDefined(typeof(DisableAutoCreationAttribute))
            && (typeof(ComponentSystemBase).IsAssignableFrom(t) && !t.IsValueType || typeof(ISystem).IsAssignableFrom(t) && t.IsValueType);
        /// <summary>
        /// The requireExecuteAlways argument is ignored in this stub, unlike Unity, where passing
        /// true keeps only systems marked with ExecuteAlways.
        /// </summary>
        public static IReadOnlyList<Type> GetAllSystems(WorldSystemFilterFlags filter, bool requireExecuteAlways = false)
        {
            var want = (filter & WorldSystemFilterFlags.Default) != 0 ? (filter & ~WorldSystemFilterFlags.Default) | WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.Presentation : filter;
            return AllTypes().Where(IsSystem).Where(t =>
            {
                var f = FlagsOf(t);
                if ((filter & WorldSystemFilterFlags.BakingSystem) == 0 && (f & WorldSystemFilterFlags.BakingSystem) != 0 && (f & ~WorldSystemFilterFlags.BakingSystem) == 0) return false;
                return (Expand(f) & want) != 0;
            }).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
        }
        internal static List<Type> GetAllSystemsIncludingDisabled(WorldSystemFilterFlags need) => AllTypes().Where(t => !t.IsAbstract && !t.ContainsGenericParameters && (typeof(ComponentSystemBase).IsAssignableFrom(t) && !t.IsValueType || typeof(ISystem).IsAssignableFrom(t) && t.IsValueType) && (FlagsOf(t) & need) != 0).ToList();
        public static IReadOnlyList<SystemTypeIndex> GetAllSystemTypeIndices(WorldSystemFilterFlags filter, bool requireExecuteAlways = false) => GetAllSystems(filter, requireExecuteAlways).Select(TypeManager.GetSystemTypeIndex).ToList();

        static readonly Type[] Roots = { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) };
        public static void AddSystemsToRootLevelSystemGroups(World world, IEnumerable<Type> systems)
        {
            var list = systems.ToList();
            foreach (var r in Roots) if (!world.m_Systems.Any(x => r.IsAssignableFrom(x.Type))) world.GetOrCreateSystem(r);
            var handles = new List<SystemHandle>();
            foreach (var t in list.Where(typeof(ComponentSystemGroup).IsAssignableFrom).Distinct()) handles.Add(world.GetOrCreateSystem(t));
            foreach (var t in list.Where(t => !typeof(ComponentSystemGroup).IsAssignableFrom(t)).Distinct()) handles.Add(world.GetOrCreateSystem(t));
            foreach (var h in handles) AddToGroup(world, h.Impl);
            foreach (var g in world.m_Systems.Select(s => s.Managed).OfType<ComponentSystemGroup>().ToArray()) g.SortSystems();
        }
        internal static void AddToGroup(World world, SystemImpl s)
        {
            if (Roots.Any(r => r.IsAssignableFrom(s.Type))) return;
            var attrs = s.Type.GetCustomAttributes<UpdateInGroupAttribute>(true).ToArray();
            if (attrs.Length == 0) { (world.m_Systems.FirstOrDefault(x => typeof(SimulationSystemGroup).IsAssignableFrom(x.Type))?.Managed as ComponentSystemGroup)?.AddSystemToUpdateList(s.Handle); return; }
            foreach (var a in attrs)
            {
                var g = world.Find(a.GroupType) ?? world.m_Systems.FirstOrDefault(x => a.GroupType.IsAssignableFrom(x.Type));
                if (g?.Managed is ComponentSystemGroup grp) grp.AddSystemToUpdateList(s.Handle);
            }
        }
    }

    public static class ScriptBehaviourUpdateOrder
    {
        static readonly Dictionary<World, Action> s_Hooks = new Dictionary<World, Action>();
        public static void AppendWorldToCurrentPlayerLoop(World world)
        {
            if (s_Hooks.ContainsKey(world)) return;
            // Each hooked world is updated in full once per frame after LateUpdate, while Unity
            // runs its three root groups at different points of the player loop.
            Action a = () => { if (world.IsCreated) world.Update(); };
            s_Hooks[world] = a; UnityEngine.EngineLoop.AfterLateUpdate += a;
        }
        internal static void Remove(World world) { if (s_Hooks.Remove(world, out var a)) UnityEngine.EngineLoop.AfterLateUpdate -= a; }
    }
}
