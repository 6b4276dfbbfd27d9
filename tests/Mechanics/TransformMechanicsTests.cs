/*
 * Drives the transform mechanics in the server world of a fresh ProgramWorlds and checks positions
 * and rotations after whole frames of 15 ticks. Each test builds one or two bare entities with
 * LocalTransform plus a mechanic's components, ticks both worlds and reads the server
 * EntityManager. The cases are waypoint following with and without a stop at the end, spinning
 * about an axis, orbiting a point, aiming at the current waypoint, and an aim straight up.
 * Expected values are speed times elapsed time, at 0.25 s per frame.
 */
using System;
using DORVILIN.Mechanics.Components;
using DORVILIN.Systems.Transform;
using DORVILIN.Tests.Net;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other.
    /// </summary>
    [Collection("ECS worlds")]
    public class TransformMechanicsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own connected worlds
        /// here, and Dispose tears them down afterwards.
        /// </summary>
        readonly ProgramWorlds worlds = new ProgramWorlds();
        EntityManager Em => worlds.S;
        public void Dispose() => worlds.Dispose();

        void Frame() => worlds.Tick(15); // a quarter second of 60 Hz ticks
        float3 Position(Entity e) => Em.GetComponentData<LocalTransform>(e).Position;
        /// <summary>
        /// Compares within a distance of 0.001 rather than exactly, because positions build up from
        /// many small float steps; the message shows both vectors.
        /// </summary>
        static void Near(float3 expected, float3 actual) => Assert.True(math.distance(expected, actual) < 1e-3f, $"{expected} != {actual}");

        [Fact]
        public void WaypointFollowerReachesEachWaypointInTurnAndStopsAtTheEnd()
        {
            var e = Em.CreateEntity();
            Em.AddComponentData(e, LocalTransform.Identity);
            // At speed 2 and 0.25 s per frame the entity covers 0.5 units each frame, so each
            // unit-long leg takes two frames.
            Em.AddComponentData(e, new WaypointFollower { MovementSpeed = 2, WaypointReachedDistance = 0.01f, ShoodStopOnEnd = true });
            Em.AddComponentData(e, new WaypointIndex());
            var points = Em.AddBuffer<WaypointBuffer>(e);
            points.Add(new WaypointBuffer { Position = new float3(1, 0, 0) });
            points.Add(new WaypointBuffer { Position = new float3(1, 0, 1) });

            Frame();
            // One frame: 2 × 0.25 = 0.5 units along x toward the first waypoint.
            Near(new float3(0.5f, 0, 0), Position(e));
            Frame();
            Near(new float3(1, 0, 0), Position(e));
            // Reaching the first waypoint moves the index from 0 to 1.
            Assert.Equal(1, Em.GetComponentData<WaypointIndex>(e).CurrentWaypointIndex);
            Frame();
            Near(new float3(1, 0, 0.5f), Position(e));
            Frame();
            Near(new float3(1, 0, 1), Position(e));
            // With ShoodStopOnEnd set, arriving at the last waypoint leaves the follower component
            // present but disabled, and a further frame does not move the entity.
            Assert.False(Em.IsComponentEnabled<WaypointFollower>(e));
            Frame();
            Near(new float3(1, 0, 1), Position(e));
        }

        [Fact]
        public void WaypointFollowerLoopsBackWhenNotStoppingOnEnd()
        {
            var e = Em.CreateEntity();
            Em.AddComponentData(e, LocalTransform.Identity);
            // Speed 4 covers a whole unit per frame, so the first frame reaches (1,0,0) and the
            // second returns to the origin, the last waypoint; with ShoodStopOnEnd left false the
            // index wraps to 0 and the follower stays enabled.
            Em.AddComponentData(e, new WaypointFollower { MovementSpeed = 4, WaypointReachedDistance = 0.01f });
            Em.AddComponentData(e, new WaypointIndex());
            var points = Em.AddBuffer<WaypointBuffer>(e);
            points.Add(new WaypointBuffer { Position = new float3(1, 0, 0) });
            points.Add(new WaypointBuffer { Position = float3.zero });
            Frame(); Frame();
            Near(float3.zero, Position(e));
            Assert.Equal(0, Em.GetComponentData<WaypointIndex>(e).CurrentWaypointIndex);
            Assert.True(Em.IsComponentEnabled<WaypointFollower>(e));
        }

        [Fact]
        public void RotatingEntitiesTurnBySpeedTimesTime()
        {
            var spinner = Em.CreateEntity();
            Em.AddComponentData(spinner, LocalTransform.Identity);
            // π/2 rad/s about up: two frames (0.5 s) turn it π/4, so forward (0,0,1) points along
            // normalized (1,0,1); four frames (1 s) turn it π/2, to (1,0,0).
            Em.AddComponentData(spinner, new RotateAroundAxis { Axis = math.up(), Speed = math.PI / 2 });
            var orbiter = Em.CreateEntity();
            Em.AddComponentData(orbiter, LocalTransform.FromPosition(1, 0, 0));
            // π rad/s around the origin: 0.5 s gives π/2, taking (1,0,0) to (0,0,-1), and the
            // component's Angle holds that same π/2.
            Em.AddComponentData(orbiter, new RotateAroundPoint { CenterPoint = new float3(0, 0, 0), Axis = math.up(), Speed = math.PI });

            Frame(); Frame();
            Near(math.normalize(new float3(1, 0, 1)), math.mul(Em.GetComponentData<LocalTransform>(spinner).Rotation, math.forward()));
            Near(new float3(0, 0, -1), Position(orbiter));
            Assert.Equal(math.PI / 2, Em.GetComponentData<RotateAroundPoint>(orbiter).Angle, 4);
            Frame(); Frame();
            Near(new float3(1, 0, 0), math.mul(Em.GetComponentData<LocalTransform>(spinner).Rotation, math.forward()));
        }

        [Fact]
        public void WaypointSwitcherAimsRotateToPositionAtTheCurrentWaypoint()
        {
            var e = Em.CreateEntity();
            Em.AddComponentData(e, LocalTransform.Identity);
            // Index 1 selects the second waypoint, (5,0,0), rather than the first, which lies
            // straight ahead along forward and would need no turn.
            Em.AddComponentData(e, new WaypointIndex { CurrentWaypointIndex = 1 });
            Em.AddComponentData(e, new RotateWaypointTag());
            Em.AddComponentData(e, new RotateToPosition { ShoodStopOnRotationComplete = true });
            var points = Em.AddBuffer<WaypointBuffer>(e);
            points.Add(new WaypointBuffer { Position = new float3(0, 0, 5) });
            points.Add(new WaypointBuffer { Position = new float3(5, 0, 0) });
            Frame(); Frame();
            // After two frames the tag has copied the current waypoint into TargetPos and been
            // disabled, and the entity faces +x.
            Assert.Equal(new float3(5, 0, 0), Em.GetComponentData<RotateToPosition>(e).TargetPos);
            Assert.False(Em.IsComponentEnabled<RotateWaypointTag>(e));
            Near(new float3(1, 0, 0), math.mul(Em.GetComponentData<LocalTransform>(e).Rotation, math.forward()));
            // With ShoodStopOnRotationComplete set, the next frame disables RotateToPosition once
            // the turn is done.
            Frame();
            Assert.False(Em.IsComponentEnabled<RotateToPosition>(e));
        }

        [Fact]
        public void RotateToPositionStaysFiniteForATargetStraightAbove()
        {
            var e = Em.CreateEntity();
            Em.AddComponentData(e, LocalTransform.Identity);
            // The target lies on the world up axis, where a look rotation has no single answer;
            // the test checks only that smooth rotation leaves every quaternion component finite,
            // not any particular orientation.
            Em.AddComponentData(e, new RotateToPosition { TargetPos = new float3(0, 3, 0), SmoothRotation = true, RotationSpeed = 2 });
            Frame();
            var rotation = Em.GetComponentData<LocalTransform>(e).Rotation.value;
            Assert.True(math.all(math.isfinite(rotation)), rotation.ToString());
        }
    }
}
