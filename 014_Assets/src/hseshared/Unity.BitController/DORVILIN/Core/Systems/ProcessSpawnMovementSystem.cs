/*
 * Registers a Burst-compiled system that runs only in server simulation worlds, inside the
 * simulation system group. Its create and update steps perform no work.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using Unity.Collections;

namespace DORVILIN.Core.Systems
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    internal partial struct ProcessConnectionServerSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
        }

        public void OnUpdate(ref SystemState state)
        {
        }
    }
}
