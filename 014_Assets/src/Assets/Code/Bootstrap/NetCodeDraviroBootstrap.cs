/*
 * Builds the netcode worlds for a dedicated server and a thin client, and keeps static handles to
 * the server and client worlds. Each bootstrap creates a DraviroWorld with its role and puts
 * netcode singletons on the world's blackboard entity. It then injects the Unity and netcode
 * generated systems, then the user systems, into the simulation group, and sorts the groups last.
 * Only the server turns on explicit system ordering and installs the metaverse simulations.
 */
using Draviro;
using Draviro.Compatibility.UnityNetCode;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.Bootstrap
{
    [Preserve]
    public class NetCodeServerDraviroBootrap : ICustomServerWorldBootstrap
    {
        public World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags)
        {
            var world = new DraviroWorld(defaultWorldName, worldFlags, DraviroWorld.WorldRole.Server);
            world.useExplicitSystemOrdering = true;
            // Keeps the player updating while its window is unfocused.
            Application.runInBackground = true;
            NetCodeBootstrapTools.InitializeNetCodeSingletonsOnTheWorldBlackboardEntity(world);

            // The system list is filtered by the flags the caller passes, so each world gets only
            // the systems those flags select.
            var allSystems = DefaultWorldInitialization.GetAllSystemTypeIndices(
                worldSystemFilterFlags,
                false
            );
            NetCodeBootstrapTools.InjectUnityAndNetCodeGeneratedSystems(allSystems, world, world.simulationSystemGroup, true);
            // Metaverse simulations are installed after the generated systems and before the user
            // systems.
            MetaverseBootstrap.InstallSimulations(world);
            BootstrapTools.InjectUserSystems(allSystems, world, world.simulationSystemGroup);

            // Sorting comes after every injection, so each group orders the full set of systems it
            // received.
            world.initializationSystemGroup.SortSystems();
            world.simulationSystemGroup.SortSystems();
            return world;
        }
    }
    [Preserve]
    public class NetCodeThinClientDraviroBootrap : ICustomThinClientWorldBootstrap
    {
        public World Initialize(string defaultWorldName, WorldFlags worldFlags, WorldSystemFilterFlags worldSystemFilterFlags)
        {
            var world = new DraviroWorld(defaultWorldName, worldFlags, DraviroWorld.WorldRole.ThinClient);
            Application.runInBackground = true;
            NetCodeBootstrapTools.InitializeNetCodeSingletonsOnTheWorldBlackboardEntity(world);

            var allSystems = DefaultWorldInitialization.GetAllSystemTypeIndices(
                worldSystemFilterFlags,
                false
            );
            NetCodeBootstrapTools.InjectUnityAndNetCodeGeneratedSystems(allSystems, world, world.simulationSystemGroup, true);
            BootstrapTools.InjectUserSystems(allSystems, world, world.simulationSystemGroup);

            world.initializationSystemGroup.SortSystems();
            world.simulationSystemGroup.SortSystems();
            return world;
        }
    }

    public static class NetCodeWorlds
    {
        /// <summary>
        /// Static handles shared across the app; StartClientServer fills both.
        /// </summary>
        public static World ServerWorld;
        public static World ClientWorld;

        /// <summary>
        /// Reports only whether ServerWorld is non-null.
        /// </summary>
        public static bool IsServerExist => ServerWorld != null;

    }
}
