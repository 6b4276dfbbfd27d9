/*
 * Adds the Metavers system groups to an existing World: InstallPresentation adds the presentation
 * group, and InstallSimulations adds the simulation groups, picking client and server groups from
 * the world's flags. Both methods throw InvalidOperationException for a conversion world before
 * they inject anything, so such a world is left unchanged.
 */
using System;
using DORVILIN.Core.Systems;
using Draviro;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

public static class MetaverseBootstrap
{
    public static void InstallPresentation(World world)
    {
        if (world.Flags.HasFlag(WorldFlags.Conversion))
            throw new InvalidOperationException("Cannot install Metavers systems runtime in a conversion world.");

        BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversPresentationClientSystems>(), world);
    }

    public static void InstallSimulations(World world)
    {
        if (world.Flags.HasFlag(WorldFlags.Conversion))
            throw new InvalidOperationException("Cannot install Metavers systems runtime in a conversion world.");
        
        Debug.LogError("Instal Simulations in " + world.Name);
        
        // These three shared groups go into every simulation world, whatever its role.
        BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversBothSimulationsSystems>(), world);
        BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversPredictionSystems>(), world);
        BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversAfterPredictionBothSimulationSystems>(), world);

        // A world flagged as both GameClient and GameServer gets both role-specific sets, and a
        // world with neither flag gets only the three shared groups.
        if (world.Flags.HasFlag(WorldFlags.GameClient))
        {
            BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversClientSimulationSystems>(), world);
            BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversAfterPredictionClientSimulationSystems>(), world);
        }

        if (world.Flags.HasFlag(WorldFlags.GameServer))
        {
            BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversAfterPredictionServerSimulationSystems>(), world);
            BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversBeforePredictionServerSimulationSystems>(), world);
        }
    }
}
