/*
 * Checks trigger-zone rules in the server world: a trigger box carrying TriggerGraphRule entries
 * teleports a player body that overlaps it. The Body helper places a box collider with a chosen
 * collision response. The player also gets a velocity and FirstPersonCharacterComponent, and the
 * test ticks both worlds and reads the player's position and the zone's event buffer.
 */
using System;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Tests.Net;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class TriggerZoneTests : IDisposable
    {
        readonly ProgramWorlds worlds = new ProgramWorlds();
        EntityManager S => worlds.S;
        public void Dispose() => worlds.Dispose();

        /// <summary>
        /// Builds an entity with only a LocalTransform and a box PhysicsCollider of the given edge
        /// size; RaiseTriggerEvents makes the box a trigger, while Collide makes it a solid body.
        /// </summary>
        Entity Body(float3 at, float size, CollisionResponsePolicy response)
        {
            var e = S.CreateEntity();
            S.AddComponentData(e, LocalTransform.FromPosition(at));
            S.AddComponentData(e, new PhysicsCollider { Value = BoxCollider.Create(new BoxGeometry { Size = size, Orientation = quaternion.identity }, CollisionFilter.Default, new Unity.Physics.Material { CollisionResponse = response }) });
            return e;
        }

        [Fact]
        public void PlayerEnteringAZoneIsTeleportedOnEnterThenOnceOnExit()
        {
            // A zone whose enter sends the player out of it and whose exit then sends the player on.
            var zone = Body(float3.zero, 2, CollisionResponsePolicy.RaiseTriggerEvents);
            var rules = S.AddBuffer<TriggerGraphRule>(zone);
            rules.Add(new TriggerGraphRule { Event = ActionType.OnTriggerEnter, RequiredPlayers = 1, SourceInstanceId = 7, Teleport = true, Destination = new float3(10, 0, 0) });
            rules.Add(new TriggerGraphRule { Event = ActionType.OnTriggerExit, RequiredPlayers = 1, SourceInstanceId = 8, Teleport = true, Destination = new float3(20, 0, 0) });
            // The 1-unit player box centred at x = 0.5 overlaps the zone's 2-unit box around the
            // origin from the start.
            var player = Body(new float3(0.5f, 0, 0), 1, CollisionResponsePolicy.Collide);
            S.AddComponentData(player, new PhysicsVelocity());
            S.AddComponentData(player, new FirstPersonCharacterComponent());
            // Four ticks give room for the enter rule, the exit that the first teleport causes,
            // and the second teleport.
            worlds.Tick(4);
            Assert.Equal(new float3(20, 0, 0), S.GetComponentData<LocalTransform>(player).Position);
            // Once the rules have run, the zone's TriggerEventsBuffer is expected to be empty.
            Assert.Empty(S.GetBuffer<TriggerEventsBuffer>(zone).AsNativeArray().ToArray());
            // Moving the player to another point outside the zone and ticking again must not
            // repeat the exit teleport: the position stays (30,0,0).
            S.SetComponentData(player, LocalTransform.FromPosition(30, 0, 0));
            worlds.Tick(3);
            Assert.Equal(new float3(30, 0, 0), S.GetComponentData<LocalTransform>(player).Position);
        }
    }
}
