/*
 * Nests a system group in Netcode's predicted simulation group, so systems placed in it run during
 * prediction.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Scripting;

namespace TweenDotsGen
{
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    public class BaseTweensSystemGroup : ComponentSystemGroup
    {
        [Preserve]
        public BaseTweensSystemGroup() { }
    }
}
