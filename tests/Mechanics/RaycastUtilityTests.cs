/*
 * Tests RaycastUtility against the server world's physics. Step ticks once and then reads the
 * CollisionWorld from PhysicsWorldSingleton. Each raycast therefore sees the colliders as the
 * latest tick placed them. The tests cover a unit box 5 m along +Z, the same box moved aside, and
 * a box kept out by its collision filter.
 */
using System;
using DORVILIN.Tests.Net;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class RaycastUtilityTests : IDisposable
    {
        readonly ProgramWorlds worlds = new ProgramWorlds();
        EntityManager Em => worlds.S;
        public void Dispose() => worlds.Dispose();

        CollisionWorld Step()
        {
            worlds.Tick(1);
            // The collision world is read again after every tick, which is why moving the box
            // later in the test changes the result.
            return Em.CreateEntityQuery(typeof(PhysicsWorldSingleton)).GetSingleton<PhysicsWorldSingleton>().CollisionWorld;
        }

        [Fact]
        public void RayHitsTheColliderInItsPathAndMissesItOnceMovedAway()
        {
            var box = Em.CreateEntity();
            Em.AddComponentData(box, new PhysicsCollider { Value = BoxCollider.Create(new BoxGeometry { Size = 1, Orientation = quaternion.identity }) });
            Em.AddComponentData(box, LocalTransform.FromPosition(0, 0, 5));

            // A size-1 box centred at z 5 has its near face at z 4.5, and the normal there points
            // back toward the origin, at -1 on z.
            Assert.True(RaycastUtility.Raycast(Step(), float3.zero, new float3(0, 0, 10), out var hit));
            Assert.Equal(box, hit.Entity);
            Assert.Equal(4.5f, hit.Position.z, 3);
            Assert.Equal(-1f, hit.SurfaceNormal.z, 3);
            // The ray ends at z 4, short of the face at 4.5, so it misses: the ray is a segment
            // from start to end.
            Assert.False(RaycastUtility.Raycast(Step(), float3.zero, new float3(0, 0, 4)));

            // At x 3, the box spans x 2.5 to 3.5, clear of the ray along the z axis.
            Em.SetComponentData(box, LocalTransform.FromPosition(3, 0, 5));
            Assert.False(RaycastUtility.Raycast(Step(), float3.zero, new float3(0, 0, 10), out _));
        }

        [Fact]
        public void RayIgnoresCollidersOutsideItsFilter()
        {
            var box = Em.CreateEntity();
            // The box belongs only to layer bit 1 (value 2); the ray misses it although the box
            // lies in its path.
            var filter = new CollisionFilter { BelongsTo = 1u << 1, CollidesWith = ~0u };
            Em.AddComponentData(box, new PhysicsCollider { Value = BoxCollider.Create(new BoxGeometry { Size = 1, Orientation = quaternion.identity }, filter, Unity.Physics.Material.Default) });
            Em.AddComponentData(box, LocalTransform.FromPosition(0, 0, 5));
            Assert.False(RaycastUtility.Raycast(Step(), float3.zero, new float3(0, 0, 10)));
        }
    }
}
