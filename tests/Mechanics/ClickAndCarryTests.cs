using System;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Mechanics.Components.Network;
using DORVILIN.Physics.Systems;
using DORVILIN.Systems;
using Unity.Collections;
using Unity.Core;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Networking.Transport;
using Unity.Physics;
using Unity.Transforms;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class ClickAndCarryTests : IDisposable
    {
        static ushort s_Port = 17410;
        readonly World server = ClientServerBootstrap.CreateServerWorld("ClickServer"), client = ClientServerBootstrap.CreateClientWorld("ClickClient");
        EntityManager S => server.EntityManager;

        public ClickAndCarryTests()
        {
            var ep = NetworkEndpoint.LoopbackIpv4.WithPort(s_Port++);
            Assert.True(S.CreateEntityQuery(typeof(NetworkStreamDriver)).GetSingletonRW<NetworkStreamDriver>().ValueRW.Listen(ep));
            client.EntityManager.CreateEntityQuery(typeof(NetworkStreamDriver)).GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(client.EntityManager, ep);
            Tick(2);
            foreach (var em in new[] { S, client.EntityManager })
                foreach (var c in em.CreateEntityQuery(typeof(NetworkId)).ToEntityArray(Allocator.Temp)) em.AddComponent<NetworkStreamInGame>(c);
        }
        public void Dispose() { client.Dispose(); server.Dispose(); }

        void Tick(int n)
        {
            for (int i = 0; i < n; i++)
            {
                foreach (var w in new[] { server, client }) w.SetTime(new TimeData(w.Time.ElapsedTime + 1 / 60.0, 1 / 60f));
                server.Update(); client.Update();
            }
        }
        void Add<T>(ComponentSystemGroup group) where T : struct, ISystem => group.AddSystemToUpdateList(server.CreateSystem<T>());
        Entity Box(float3 at, float3 size)
        {
            var e = S.CreateEntity();
            S.AddComponentData(e, new PhysicsCollider { Value = BoxCollider.Create(new BoxGeometry { Size = size, Orientation = quaternion.identity }) });
            S.AddComponentData(e, LocalTransform.FromPosition(at));
            return e;
        }
        (Entity player, Entity character) Player(float3 eye, quaternion look)
        {
            var view = S.CreateEntity();
            S.AddComponentData(view, new LocalToWorld { Value = float4x4.TRS(eye, look, 1) });
            var character = S.CreateEntity();
            S.AddComponentData(character, new FirstPersonCharacterComponent { ViewEntity = view });
            S.AddComponentData(character, new CommandDataInterpolationDelay());
            S.AddComponentData(character, LocalTransform.FromPosition(eye));
            var player = S.CreateEntity();
            S.AddComponentData(player, new FirstPersonPlayer { ControlledCharacter = character });
            S.AddComponentData(player, new FirstPersonPlayerCommands());
            S.AddComponentData(player, new RayData());
            S.AddComponentData(player, new HitData());
            S.AddComponentData(player, new LocalPlayerInputs());
            S.AddComponentData(player, new ServerHitMarker());
            S.AddComponentData(player, new ClientHitMarker());
            return (player, character);
        }
        void ClickChain()
        {
            var sim = server.GetExistingSystemManaged<SimulationSystemGroup>();
            Add<RaycastCalculateSystem>(sim);
            Draviro.BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversPredictionSystems>(), server);
            Draviro.BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversAfterPredictionBothSimulationSystems>(), server);
        }

        void Click(Entity player)
        {
            S.SetComponentData(player, new FirstPersonPlayerCommands { LeftClickPressed = InputEvent.Instance });
            Tick(1); // an input event is set for one predicted tick
            S.SetComponentData(player, new FirstPersonPlayerCommands());
            Tick(3);
        }

        [Fact]
        public void ClickRayHitsTheEntityInFrontAndMarksItOnTheServer()
        {
            ClickChain();
            var front = Box(new float3(0, 1, 5), 1);
            var behind = Box(new float3(0, 1, 9), 1);
            foreach (var e in new[] { front, behind })
            {
                S.AddComponentData(e, new RaycastData());
                S.SetComponentEnabled<RaycastData>(e, false);
                S.AddComponentData(e, new MaterialSwitcherCounter { maxCount = 2 });
            }
            var (player, _) = Player(new float3(0, 1, 0), quaternion.identity);
            Tick(2);
            Assert.Equal(Entity.Null, S.GetComponentData<ServerHitMarker>(player).Victim);
            Click(player);

            var marker = S.GetComponentData<ServerHitMarker>(player);
            Assert.Equal(front, marker.Victim);
            Assert.Equal(4.5f, marker.HitPoint.z, 3);
            Assert.True(marker.ServerHitTick.IsValid);
            Assert.Equal(player, S.GetComponentData<RaycastData>(front).EntityFrom);
            Assert.Equal(1u, S.GetComponentData<MaterialSwitcherCounter>(front).count);
            Assert.False(S.IsComponentEnabled<RaycastData>(front));
            Assert.Equal(0u, S.GetComponentData<MaterialSwitcherCounter>(behind).count);
        }

        [Fact]
        public void GrabbedEntityFollowsTheGrabberAndDropsOntoTheSurfaceClicked()
        {
            ClickChain();
            var ground = Box(new float3(0, -0.5f, 5), new float3(10, 1, 10));
            S.AddComponentData(ground, new RaycastData());
            var (player, character) = Player(new float3(0, 1, 0), quaternion.LookRotation(math.normalize(new float3(0, -1, 5)), math.up()));
            var held = S.CreateEntity();
            S.AddComponentData(held, LocalTransform.FromPosition(0, 10, 0));
            S.AddComponentData(held, new GrabbableTag { Holder = character });
            S.AddComponentData(held, new PickUpSettings { BoundsExtents = new float3(0.25f) });
            S.AddComponentData(character, new GrabberComponent { grabbedEntity = held, grabbedDuplicate = held, isGrabbing = true, attachLocalOffset = new float3(0, 0, 1) });
            Add<CarryObjectSystem>(server.GetExistingSystemManaged<SimulationSystemGroup>());
            Tick(2);
            Assert.Equal(new float3(0, 1, 1), S.GetComponentData<LocalTransform>(held).Position);

            S.SetComponentData(character, LocalTransform.FromPosition(2, 1, 0));
            Tick(1);
            Assert.Equal(new float3(2, 1, 1), S.GetComponentData<LocalTransform>(held).Position);

            var grabber = S.GetComponentData<GrabberComponent>(character);
            grabber.isGrabbing = false;
            S.SetComponentData(character, grabber);
            Click(player);
            var dropped = S.GetComponentData<LocalTransform>(held).Position;
            Assert.Equal(0.25f, dropped.y, 3);
            Assert.Equal(5f, dropped.z, 1);
            Assert.Equal(Entity.Null, S.GetComponentData<GrabbableTag>(held).Holder);
            Assert.Equal(Entity.Null, S.GetComponentData<GrabberComponent>(character).grabbedEntity);
        }
    }
}
