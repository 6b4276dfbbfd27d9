/*
 * Component holding a single float3 of Euler angles named CurrentEuler, zero by default.
 */
using System;
using DORVILIN.Core.Components;
using Unity.Entities;
using Unity.Mathematics;
using Random = Unity.Mathematics.Random;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct(StateOnly = true)]
    public struct CurrentEulerData : IComponentData
    {
        public float3 CurrentEuler;
    }
}
