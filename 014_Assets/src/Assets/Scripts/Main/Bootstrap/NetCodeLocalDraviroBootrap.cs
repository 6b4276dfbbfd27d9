/*
 * Builds a world in the Single role with Unity systems but no netcode singleton setup. It then
 * adds the Myri and Kinemation modules and finally the user systems, and sorts each root group
 * only once everything is in.
 */
using Unity.Entities;
using Draviro.Compatibility.UnityNetCode;
using Unity.Collections;
using Draviro;
using Draviro.Myri;
using Draviro.Kinemation;

namespace DORVILIN.Bootstrap
{
    [UnityEngine.Scripting.PreserveAttribute]
    public class NetCodeLocalDraviroBootrap : ICustomLocalWorldBootstrap
    {
        public World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags)
        {
            var world = new DraviroWorld(defaultWorldName, worldFlags, DraviroWorld.WorldRole.Single);
            var systemTypeIndices = DefaultWorldInitialization.GetAllSystemTypeIndices(worldSystemFilterFlags);
            BootstrapTools.InjectUnitySystems(systemTypeIndices, world, world.simulationSystemGroup);
            MyriBootstrap.InstallMyri(world);
            KinemationBootstrap.InstallKinemation(world);
            BootstrapTools.InjectUserSystems(systemTypeIndices, world, world.simulationSystemGroup);
            
            // Sorting runs last so that module systems and user systems are ordered together.
            world.initializationSystemGroup.SortSystems();
            world.simulationSystemGroup.SortSystems();
            world.presentationSystemGroup.SortSystems();
            return world;
        }
    }
}
