/*
 * Builds the client-role world. It creates the world, puts netcode singletons on its blackboard
 * entity and injects Unity and netcode-generated systems. It then installs the presentation,
 * simulation, Myri, Kinemation and Calligraphics modules and adds user systems. Sorting is left to
 * the end, so the systems added by every install call are ordered together in each root group.
 */
using Unity.Entities;
using Draviro.Compatibility.UnityNetCode;
using Unity.Collections;
using Draviro;
using UnityEngine;
using Unity.NetCode;
using Draviro.Myri;
using Draviro.Kinemation;
using Draviro.Calligraphics;

namespace DORVILIN.Bootstrap
{
    [UnityEngine.Scripting.PreserveAttribute]
    public class NetCodeClientDraviroBootrap : ICustomClientWorldBootstrap
    {
        public World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags)
        {
            var world = new DraviroWorld(defaultWorldName, worldFlags, DraviroWorld.WorldRole.Client);
            world.useExplicitSystemOrdering = true;
            // Keeps the player running when the window loses focus, so the client world goes on
            // updating while unfocused.
            Application.runInBackground = true;
            NetCodeBootstrapTools.InitializeNetCodeSingletonsOnTheWorldBlackboardEntity(world);
            var systemTypeIndices = DefaultWorldInitialization.GetAllSystemTypeIndices(worldSystemFilterFlags);
            NetCodeBootstrapTools.InjectUnityAndNetCodeGeneratedSystems(systemTypeIndices, world, world.simulationSystemGroup);
            
            MetaverseBootstrap.InstallPresentation(world);
            MetaverseBootstrap.InstallSimulations(world);
            MyriBootstrap.InstallMyri(world);
            KinemationBootstrap.InstallKinemation(world);
            CalligraphicsBootstrap.InstallCalligraphics(world);
            BootstrapTools.InjectUserSystems(systemTypeIndices, world, world.simulationSystemGroup);
            
            world.initializationSystemGroup.SortSystems();
            world.simulationSystemGroup.SortSystems();
            world.presentationSystemGroup.SortSystems();
            return world;
        }
    }
}
