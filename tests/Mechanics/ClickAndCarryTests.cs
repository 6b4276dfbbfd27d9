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
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Authoring;
using Unity.Transforms;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class ClickAndCarryTests : IDisposable
    {
        readonly ProgramWorlds worlds = new ProgramWorlds();
        EntityManager S => worlds.S;
        public void Dispose() => worlds.Dispose();

        internal static Entity Box(EntityManager em, float3 at, float3 size)
        {
            var e = em.CreateEntity();
            em.AddComponentData(e, new PhysicsCollider { Value = BoxCollider.Create(new BoxGeometry { Size = size, Orientation = quaternion.identity }) });
            em.AddComponentData(e, LocalTransform.FromPosition(at));
            return e;
        }
        // A player's entities on the server as its ghost holds them: the player, its character and the character's view.
        internal static (Entity player, Entity character) Player(EntityManager em, float3 eye, quaternion look)
        {
            var view = em.CreateEntity();
            em.AddComponentData(view, new LocalToWorld { Value = float4x4.TRS(eye, look, 1) });
            var character = em.CreateEntity();
            em.AddComponentData(character, new FirstPersonCharacterComponent { ViewEntity = view });
            em.AddComponentData(character, new CommandDataInterpolationDelay());
            em.AddComponentData(character, LocalTransform.FromPosition(eye));
            var player = em.CreateEntity(typeof(FirstPersonPlayerCommands), typeof(RayData), typeof(HitData), typeof(LocalPlayerInputs), typeof(ServerHitMarker), typeof(ClientHitMarker));
            em.AddComponentData(player, new FirstPersonPlayer { ControlledCharacter = character });
            return (player, character);
        }

        void Click(Entity player)
        {
            S.SetComponentData(player, new FirstPersonPlayerCommands { LeftClickPressed = InputEvent.Instance });
            worlds.Tick(1); // an input event is set for one predicted tick
            S.SetComponentData(player, new FirstPersonPlayerCommands());
            worlds.Tick(3);
        }

        [Fact]
        public void ClickRayHitsTheBakedTargetInFrontAndMarksItOnTheServer()
        {
            // Raycast targets as the CodeCraft bakers leave them: RaycastData present and disabled.
            var (scenario, craft) = GraphBakeAndRunTests.Scenario<RaycastEventNode>();
            craft.transform.position = new UnityEngine.Vector3(0, 1, 5);
            craft.gameObject.AddComponent<PhysicsShapeAuthoring>();
            BakingUtility.BakeGameObjects(worlds.Server, scenario, craft.gameObject);
            worlds.Tick(3);
            var front = Assert.Single(ProgramWorlds.Query(S, typeof(Overrides)).ToEntityArray(Allocator.Temp).ToArray());
            Assert.False(S.IsComponentEnabled<RaycastData>(front));
            var behind = Box(S, new float3(0, 1, 9), 1);
            var (player, _) = Player(S, new float3(0, 1, 0), quaternion.identity);
            worlds.Tick(2);
            Assert.Equal(Entity.Null, S.GetComponentData<ServerHitMarker>(player).Victim);
            Click(player);

            var marker = S.GetComponentData<ServerHitMarker>(player);
            Assert.Equal(front, marker.Victim);
            Assert.Equal(4.5f, marker.HitPoint.z, 3);
            Assert.True(marker.ServerHitTick.IsValid);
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
            C.AddComponentData(character, new GrabberComponent { grabbedEntity = held, grabbedDuplicate = held, isGrabbing = true, attachLocalOffset = new float3(0, 0, 1) });
            worlds.Tick(1);
            Assert.Equal(new float3(0, 1, 1), C.GetComponentData<LocalTransform>(held).Position);
            C.SetComponentData(character, new LocalTransform { Position = new float3(2, 1, 0), Rotation = quaternion.RotateY(math.PI / 2), Scale = 1 });
            worlds.Tick(1);
            Assert.True(math.distance(new float3(3, 1, 0), C.GetComponentData<LocalTransform>(held).Position) < 1e-4f);
        }

        [Fact]
        public void ReleasedEntityDropsOntoTheSurfaceClickedOnTheServer()
        {
            var ground = Box(S, new float3(0, -0.5f, 5), new float3(10, 1, 10));
            S.AddComponentData(ground, new RaycastData());
            var (player, character) = Player(S, new float3(0, 1, 0), quaternion.LookRotation(math.normalize(new float3(0, -1, 5)), math.up()));
            var held = S.CreateEntity();
            S.AddComponentData(held, LocalTransform.FromPosition(0, 10, 0));
            S.AddComponentData(held, new GrabbableTag { Holder = character });
            S.AddComponentData(held, new PickUpSettings { BoundsExtents = new float3(0.25f) });
            S.AddComponentData(character, new GrabberComponent { grabbedEntity = held, grabbedDuplicate = held, attachLocalOffset = new float3(0, 0, 1) });
            worlds.Tick(2);
            Click(player);
            var dropped = S.GetComponentData<LocalTransform>(held).Position;
            Assert.Equal(0.25f, dropped.y, 3);
            Assert.Equal(5f, dropped.z, 1);
            Assert.Equal(Entity.Null, S.GetComponentData<GrabbableTag>(held).Holder);
            Assert.Equal(Entity.Null, S.GetComponentData<GrabberComponent>(character).grabbedEntity);
        }
    }
}
