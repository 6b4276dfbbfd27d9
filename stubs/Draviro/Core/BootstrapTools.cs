// Stand-in for Latios Core's BootstrapTools (as Draviro): injects systems into a world's groups by their UpdateInGroup attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Entities;

namespace Draviro
{
    public static class BootstrapTools
    {
        internal static bool IsUnity(Type t) => t.Assembly.GetName().Name.StartsWith("Unity");
        static bool IsDraviro(Type t) => t.Assembly == typeof(BootstrapTools).Assembly;

        public static SystemHandle InjectSystem(SystemTypeIndex type, World world)
        {
            var t = TypeManager.GetSystemType(type);
            foreach (var a in t.GetCustomAttributes<UpdateInGroupAttribute>(true))
                if (world.GetExistingSystem(a.GroupType) == SystemHandle.Null && !a.GroupType.IsAbstract) InjectSystem(TypeManager.GetSystemTypeIndex(a.GroupType), world);
            var existed = world.GetExistingSystem(t);
            if (existed != SystemHandle.Null) return existed;
            Inject(new[] { t }, world, null);
            return world.GetExistingSystem(t);
        }

        public static void InjectUnitySystems(IEnumerable<SystemTypeIndex> systems, World world, ComponentSystemGroup defaultGroup = null)
            => Inject(systems.Select(TypeManager.GetSystemType).Where(IsUnity), world, defaultGroup);

        public static void InjectUserSystems(IEnumerable<SystemTypeIndex> systems, World world, ComponentSystemGroup defaultGroup = null)
            => Inject(systems.Select(TypeManager.GetSystemType).Where(t => !IsUnity(t) && !IsDraviro(t)), world, defaultGroup);

        internal static void Inject(IEnumerable<Type> types, World world, ComponentSystemGroup defaultGroup)
        {
            var list = types.Distinct().Where(t => world.GetExistingSystem(t) == SystemHandle.Null).ToList();
            DefaultWorldInitialization.AddSystemsToRootLevelSystemGroups(world, list);
            var sim = world.GetExistingSystemManaged<SimulationSystemGroup>();
            if (defaultGroup == null || defaultGroup == sim) return;
            foreach (var t in list.Where(t => !t.IsDefined(typeof(UpdateInGroupAttribute), true)))
            {
                var h = world.GetExistingSystem(t);
                sim.RemoveSystemFromUpdateList(h);
                defaultGroup.AddSystemToUpdateList(h);
            }
        }
    }
}
