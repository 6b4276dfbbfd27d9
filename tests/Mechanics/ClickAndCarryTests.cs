/*
 * Runs ProgramWorlds with inRoom set to true, so the room's player exists on the server, and tests
 * click raycasts and the grab and drop systems. Box builds a collider entity at a position. Player
 * finds the single FirstPersonPlayer, its character and the world position of the character's view
 * entity, which the tests use as the eye. A test ticks the worlds, calls worlds.Click and then
 * reads ServerHitMarker, RaycastData or the grab components. Each test gets its own worlds, which
 * Dispose releases.
 */
using System;
using System.Linq;
using DORVILIN.CodeCraft;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Tests.CodeCraft;
using DORVILIN.Tests.Net;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using Unity.Transforms;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class ClickAndCarryTests : IDisposable
    {
        readonly ProgramWorlds worlds = new ProgramWorlds(inRoom: true);
        EntityManager S => worlds.S;
        public void Dispose() => worlds.Dispose();

        /// <summary>
        /// The box is centred on at, and size is its full extent, so a size-1 box at z 5 presents
        /// its near face at z 4.5.
        /// </summary>
        internal static Entity Box(EntityManager em, float3 at, float3 size)
        {
            var e = em.CreateEntity();
            em.AddComponentData(e, new PhysicsCollider { Value = BoxCollider.Create(new BoxGeometry { Size = size, Orientation = quaternion.identity }) });
            em.AddComponentData(e, LocalTransform.FromPosition(at));
            return e;
        }
        // The room's player on the server (spawned from the room's content), its character and where it looks from (the character's view).
        (Entity player, Entity character, float3 eye) Player()
        {
            // Assert.Single fails unless the server holds exactly one player.
            var player = Assert.Single(ProgramWorlds.Query(S, typeof(FirstPersonPlayer)).ToEntityArray(Allocator.Temp).ToArray());
            var character = S.GetComponentData<FirstPersonPlayer>(player).ControlledCharacter;
            // The eye is the view entity's LocalToWorld position, read from the server world.
            return (player, character, S.GetComponentData<LocalToWorld>(S.GetComponentData<FirstPersonCharacterComponent>(character).ViewEntity).Position);
        }

        [Fact]
        public void ClickRayHitsTheBakedTargetInFrontAndMarksItOnTheServer()
        {
            // Raycast targets as the CodeCraft bakers leave them: RaycastData present and disabled.
            var (player, _, eye) = Player();
            var (scenario, craft) = GraphBakeAndRunTests.Scenario<RaycastEventNode>();
            // The craft is placed 5 m ahead of the eye along +Z before baking.
            craft.transform.position = (UnityEngine.Vector3)(eye + new float3(0, 0, 5));
            craft.gameObject.AddComponent<PhysicsShapeAuthoring>();
            BakingUtility.BakeGameObjects(worlds.Server, scenario, craft.gameObject);
            worlds.Tick(3);
            // The baked target is the only entity carrying Overrides, and it starts with
            // RaycastData disabled.
            var front = Assert.Single(ProgramWorlds.Query(S, typeof(Overrides)).ToEntityArray(Allocator.Temp).ToArray());
            Assert.False(S.IsComponentEnabled<RaycastData>(front));
            // A second box stands 9 m ahead on the same line, behind the target, to check that the
            // ray stops at the first collider.
            var behind = Box(S, eye + new float3(0, 0, 9), 1);
            worlds.Tick(2);
            // Before the click, the player's marker has no victim.
            Assert.Equal(Entity.Null, S.GetComponentData<ServerHitMarker>(player).Victim);
            worlds.Click();

            var marker = S.GetComponentData<ServerHitMarker>(player);
            Assert.Equal(front, marker.Victim);
            // The hit lies 0.5 m short of the craft's position, on the side that faces the eye.
            Assert.Equal(eye.z + 4.5f, marker.HitPoint.z, 3);
            Assert.True(marker.ServerHitTick.IsValid);
            // The click enables RaycastData on the target and records the player as its
            // EntityFrom.
            Assert.True(S.IsComponentEnabled<RaycastData>(front));
            Assert.Equal(player, S.GetComponentData<RaycastData>(front).EntityFrom);
            Assert.NotEqual(behind, marker.Victim);
        }

        [Fact]
        public void GrabbedEntityFollowsTheGrabberOnTheClient()
        {
            var C = worlds.C;
            var character = C.CreateEntity();
            C.AddComponentData(character, LocalTransform.FromPosition(0, 1, 0));
            var held = C.CreateEntity();
            C.AddComponentData(held, LocalTransform.FromPosition(0, 10, 0));
            // The held entity is offset (0,0,1) in the character's local space.
            C.AddComponentData(character, new GrabberComponent { grabbedEntity = held, grabbedDuplicate = held, isGrabbing = true, attachLocalOffset = new float3(0, 0, 1) });
            worlds.Tick(1);
            // With the character at (0,1,0) and no rotation, the held entity lands at (0,1,1).
            Assert.Equal(new float3(0, 1, 1), C.GetComponentData<LocalTransform>(held).Position);
            // A turn of 90 degrees about Y maps local +Z onto +X, so the offset becomes (1,0,0)
            // and the held entity goes to (2,1,0)+(1,0,0) = (3,1,0). The float rotation is why a
            // distance tolerance is used.
            C.SetComponentData(character, new LocalTransform { Position = new float3(2, 1, 0), Rotation = quaternion.RotateY(math.PI / 2), Scale = 1 });
            worlds.Tick(1);
            Assert.True(math.distance(new float3(3, 1, 0), C.GetComponentData<LocalTransform>(held).Position) < 1e-4f);
        }

        [Fact]
        public void ReleasedEntityDropsOntoTheSurfaceClickedOnTheServer()
        {
            var (player, character, eye) = Player();
            // The wall is 1 m thick and centred 5.5 m ahead, so its near face is 5 m from the eye.
            var wall = Box(S, eye + new float3(0, 0, 5.5f), new float3(10, 10, 1));
            // RaycastData on the wall lets the server's click ray take it as a surface.
            S.AddComponentData(wall, new RaycastData());
            var held = S.CreateEntity();
            S.AddComponentData(held, LocalTransform.FromPosition(0, 10, 0));
            S.AddComponentData(held, new GrabbableTag { Holder = character });
            S.AddComponentData(held, new PickUpSettings { BoundsExtents = new float3(0.25f) });
            S.AddComponentData(character, new GrabberComponent { grabbedEntity = held, grabbedDuplicate = held, attachLocalOffset = new float3(0, 0, 1) });
            worlds.Tick(2);
            worlds.Click();
            var dropped = S.GetComponentData<LocalTransform>(held).Position;
            Assert.Equal(eye.y, dropped.y, 3);
            // The drop point is the wall face at eye.z + 5, pulled back by the 0.25 bounds extent
            // to eye.z + 4.75. The height stays at eye level because the ray is level.
            Assert.Equal(eye.z + 4.75f, dropped.z, 3);
            // Dropping clears both links: the entity's holder and the grabber's grabbed entity.
            Assert.Equal(Entity.Null, S.GetComponentData<GrabbableTag>(held).Holder);
            Assert.Equal(Entity.Null, S.GetComponentData<GrabberComponent>(character).grabbedEntity);
        }
    }
}
