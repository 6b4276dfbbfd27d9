/*
 * Bakes a TableSwitcherAuthoring with two materials into the client world and gives the entity a
 * MaterialSwitcherCounter and a MaterialMeshInfo. After each tick, the MaterialID must equal the
 * graphics system's registration of the material the counter selects. The counter's currentCount
 * must also have caught up with its count.
 */
using System;
using DORVILIN.Mechanics.Authorings;
using DORVILIN.Mechanics.Components.Network;
using DORVILIN.Systems;
using Unity.Entities;
using DORVILIN.Tests.Net;
using Unity.Rendering;
using UnityEngine;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class MaterialSwitchTests : IDisposable
    {
        readonly ProgramWorlds worlds = new ProgramWorlds();
        EntityManager Em => worlds.C;
        public void Dispose() => worlds.Dispose();

        [Fact]
        public void SwitcherShowsTheMaterialItsCounterNames()
        {
            var (red, blue) = (new UnityEngine.Material(Shader.Find("Universal Render Pipeline/Lit")), new UnityEngine.Material(Shader.Find("Universal Render Pipeline/Lit")));
            var table = new GameObject("Table").AddComponent<TableSwitcherAuthoring>();
            table.materials = new[] { red, blue };
            var e = BakingUtility.BakeGameObjects(worlds.Client, table.gameObject)[0];
            Em.AddComponentData(e, new MaterialSwitcherCounter { maxCount = 2 });
            Em.AddComponentData(e, new MaterialMeshInfo());
            worlds.Tick(1);
            // With count still 0, the MaterialID is left at its default.
            Assert.Equal(default, Em.GetComponentData<MaterialMeshInfo>(e).MaterialID);

            var graphics = worlds.Client.GetExistingSystemManaged<EntitiesGraphicsSystem>();
            // A count of 2 selects blue, the second material, and a count of 1 selects red, the
            // first, so count works as a 1-based index into materials.
            foreach (var (count, material) in new[] { (2u, blue), (1u, red) })
            {
                // The currentCount already stored is carried over, so only count changes and the
                // tick has a difference to act on.
                Em.SetComponentData(e, new MaterialSwitcherCounter { count = count, currentCount = Em.GetComponentData<MaterialSwitcherCounter>(e).currentCount, maxCount = 2 });
                worlds.Tick(1);
                // The expected ID is whatever EntitiesGraphicsSystem returns when registering that
                // same material.
                Assert.Equal(graphics.RegisterMaterial(material), Em.GetComponentData<MaterialMeshInfo>(e).MaterialID);
                Assert.Equal(count, Em.GetComponentData<MaterialSwitcherCounter>(e).currentCount);
            }
        }
    }
}
