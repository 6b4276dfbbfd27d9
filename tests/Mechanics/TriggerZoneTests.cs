using System;
using System.Linq;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Systems;
using Draviro;
using Unity.Core;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class TriggerZoneTests : IDisposable
    {
        readonly World world = ClientServerBootstrap.CreateServerWorld("TriggerZoneServer");
        public TriggerZoneTests() => BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<TriggerPipelineSystem>(), world);
        EntityManager Em => world.EntityManager;
        public void Dispose() => world.Dispose();

        void Frame()
        {
            world.SetTime(new TimeData(world.Time.ElapsedTime + 1 / 60.0, 1 / 60f));
            world.GetExistingSystemManaged<SimulationSystemGroup>().Update();
        }
        static BlobAssetReference<Unity.Physics.Collider> Box(float size, CollisionResponsePolicy response) =>
            BoxCollider.Create(new BoxGeometry { Size = size, Orientation = quaternion.identity }, CollisionFilter.Default, new Unity.Physics.Material { CollisionResponse = response });

        [Fact]
        public void EnteringAndLeavingAZoneFiresEnterThenExitOnce()
        {
            var events = Em.CreateEntity();
            Em.AddBuffer<ActionOverrideEventForInput>(events);
            var zone = Em.CreateEntity();
            Em.AddComponentData(zone, LocalTransform.Identity);
            Em.AddComponentData(zone, new PhysicsCollider { Value = Box(2, CollisionResponsePolicy.RaiseTriggerEvents) });
            var rules = Em.AddBuffer<TriggerGraphRule>(zone);
            rules.Add(new TriggerGraphRule { Event = ActionType.OnTriggerEnter, RequiredPlayers = 1, SourceInstanceId = 7 });
            rules.Add(new TriggerGraphRule { Event = ActionType.OnTriggerExit, RequiredPlayers = 1, SourceInstanceId = 8 });
            var player = Em.CreateEntity();
            Em.AddComponentData(player, new FirstPersonCharacterComponent());
            Em.AddComponentData(player, LocalTransform.FromPosition(10, 0, 0));
            Em.AddComponentData(player, new PhysicsCollider { Value = Box(1, CollisionResponsePolicy.Collide) });
            Em.AddComponentData(player, new PhysicsVelocity());

            int[] Fired() => Em.GetBuffer<ActionOverrideEventForInput>(events).AsNativeArray().ToArray().Select(e => e.InstanceID).ToArray();
            Frame(); Frame();
            Assert.Empty(Fired());
            Em.SetComponentData(player, LocalTransform.FromPosition(0.5f, 0, 0));
            Frame(); Frame(); Frame();
            Assert.Equal(new[] { 7 }, Fired());
            Em.SetComponentData(player, LocalTransform.FromPosition(10, 0, 0));
            Frame(); Frame(); Frame();
            Assert.Equal(new[] { 7, 8 }, Fired());
            Assert.Empty(Em.GetBuffer<TriggerEventsBuffer>(zone).AsNativeArray().ToArray());
        }

        [Fact]
        public void ZoneCountsOnlyPlayersAndTeleportsThemOnEnter()
        {
            var events = Em.CreateEntity();
            Em.AddBuffer<ActionOverrideEventForInput>(events);
            var zone = Em.CreateEntity();
            Em.AddComponentData(zone, LocalTransform.Identity);
            Em.AddComponentData(zone, new PhysicsCollider { Value = Box(2, CollisionResponsePolicy.RaiseTriggerEvents) });
            Em.AddBuffer<TriggerGraphRule>(zone).Add(new TriggerGraphRule { Event = ActionType.OnTriggerEnter, RequiredPlayers = 1, SourceInstanceId = 3, Teleport = true, Destination = new float3(0, 50, 0) });
            var crate = Em.CreateEntity();
            Em.AddComponentData(crate, LocalTransform.Identity);
            Em.AddComponentData(crate, new PhysicsCollider { Value = Box(1, CollisionResponsePolicy.Collide) });
            Em.AddComponentData(crate, new PhysicsVelocity());
            Frame(); Frame();
            Assert.Equal(0, Em.GetBuffer<ActionOverrideEventForInput>(events).Length);
            Assert.Equal(1, Em.GetBuffer<TriggerEventsBuffer>(zone).Length);

            var player = Em.CreateEntity();
            Em.AddComponentData(player, new FirstPersonCharacterComponent());
            Em.AddComponentData(player, LocalTransform.FromPosition(0, 0.5f, 0));
            Em.AddComponentData(player, new PhysicsCollider { Value = Box(1, CollisionResponsePolicy.Collide) });
            Em.AddComponentData(player, new PhysicsVelocity());
            Frame(); Frame();
            Assert.Equal(1, Em.GetBuffer<ActionOverrideEventForInput>(events).Length);
            Assert.Equal(new float3(0, 50, 0), Em.GetComponentData<LocalTransform>(player).Position);
        }
    }
}
