/*
 * Registers default ghost variants so that KinematicCharacterBody, CharacterInterpolation and
 * TrackedTransform replicate through their matching GhostVariant types. Rule.ForAll applies each
 * variant regardless of ghost mode.
 */
using System.Collections.Generic;
using Draviro.Compatibility.UnityNetCode;
using Unity.CharacterController;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine.Scripting;

namespace DORVILIN.GhostsVariant
{
    /// <summary>
    /// Preserve keeps Unity's code stripping from removing this class.
    /// </summary>
    [Preserve]
    public class DefaultVariantSystem : ISpecifyDefaultVariantsBootstrap
    {
        public void RegisterDefaultVariants(Dictionary<ComponentType, DefaultVariantSystemBase.Rule> defaultVariants)
        {
            // Dictionary.Add throws if a component type already has a rule, so each type can be
            // registered only once.
            defaultVariants.Add(typeof(KinematicCharacterBody),
                DefaultVariantSystemBase.Rule.ForAll(typeof(KinematicCharacterBodyGhostVariant)));
            defaultVariants.Add(typeof(CharacterInterpolation),
              DefaultVariantSystemBase.Rule.ForAll(typeof(CharacterInterpolationGhostVariant)));
            defaultVariants.Add(typeof(TrackedTransform),
                DefaultVariantSystemBase.Rule.ForAll(typeof(TrackedTransformGhostVariant)));

        }
    }
}
