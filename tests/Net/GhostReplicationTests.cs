/*
 * Checks that the project's ghost components and command buffers cross between a server world and
 * a connected client world. A hand-built predicted ghost prefab carrying every replicated
 * component is created in both worlds, and the server spawns two instances. Each test then writes
 * values on one side, ticks, and reads them on the other. Ghosts are matched across worlds by
 * ghostId, entity references must arrive remapped to the receiving world's entities, and quantized
 * floats are compared with their rounded wire value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Mechanics.Components.Network;
using Samples.HelloNetcode.Hybrid;
using Unity.CharacterController;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Xunit;

namespace DORVILIN.Tests.Net
{
    public class GhostReplicationTests : IDisposable
    {
        readonly ProgramWorlds worlds = new ProgramWorlds();
        World server => worlds.Server;
        World client => worlds.Client;
        EntityManager S => worlds.S;
        EntityManager C => worlds.C;
        public void Dispose() => worlds.Dispose();

        static EntityQuery Query(EntityManager em, params ComponentType[] t) => em.CreateEntityQuery(t);
        void Tick(int n) => worlds.Tick(n);
        /// <summary>
        /// GetSingletonEntity throws unless the client world holds exactly one NetworkId entity.
        /// </summary>
        int ClientNetworkId => C.GetComponentData<NetworkId>(Query(C, typeof(NetworkId)).GetSingletonEntity()).Value;
        /// <summary>
        /// Finds the client copy of a server ghost by ghostId; Single throws if that ghost has not
        /// arrived yet or appears twice, so callers tick before using it.
        /// </summary>
        Entity OnClient(Entity serverGhost)
        {
            var id = S.GetComponentData<GhostInstance>(serverGhost).ghostId;
            return Query(C, typeof(GhostInstance)).ToEntityArray(Allocator.Temp).ToArray().Single(e => C.GetComponentData<GhostInstance>(e).ghostId == id);
        }
        /// <summary>
        /// Builds the same prefab, with the same component list and the name TestPlayer, in
        /// whichever world is passed; the InputBufferData buffer is added before conversion so it
        /// becomes part of the ghost.
        /// </summary>
        static Entity Prefab(EntityManager em)
        {
            var e = em.CreateEntity(typeof(FirstPersonPlayer), typeof(OwningPlayer), typeof(ServerHitMarker), typeof(FirstPersonCharacterComponent), typeof(FirstPersonCharacterControl),
                typeof(FirstPersonPlayerNetworkInput), typeof(SpawnHold), typeof(FirstPersonPlayerCommands), typeof(OrbitCamera), typeof(ThirdPersonCharacterControl), typeof(GrabberComponent),
                typeof(MovingPlatformSingletone), typeof(PhysicsWaypointFollower), typeof(MaterialSwitcherCounter), typeof(PhysicsVelocity), typeof(TrackedTransform),
                typeof(LocomotionAnimationData), typeof(InAirAnimationData), typeof(JumpAnimationData), typeof(StandAnimationData), typeof(StateAnimationData), typeof(GhostOwner));
            em.AddBuffer<InputBufferData<FirstPersonPlayerCommands>>(e);
            GhostPrefabCreation.ConvertToGhostPrefab(em, e, new GhostPrefabCreation.Config { Name = "TestPlayer", DefaultGhostMode = GhostMode.Predicted });
            return e;
        }
        (Entity player, Entity character) Spawn()
        {
            // The prefab is created on the client first, giving it a local copy of the ghost type
            // that the server then sends.
            Prefab(C);
            var p = Prefab(S);
            // a is owned by the client's connection, while b keeps the default owner and serves as
            // another player's ghost and as the target of entity references.
            var (a, b) = (S.Instantiate(p), S.Instantiate(p));
            S.SetComponentData(a, new GhostOwner { NetworkId = ClientNetworkId });
            return (a, b);
        }
        // What a field quantized at 1000 arrives as: the rounded integer the serializer wrote, times 0.001.
        static void Near(float sent, float actual) => Assert.Equal((int)math.round(sent * 1000f) * 0.001f, actual);

        [Fact]
        public void EveryProjectSerializerCarriesItsComponentToTheClient()
        {
            // Every listed component and both command buffers must have a serializer registered
            // from the loaded assemblies before any value is sent.
            var registered = GhostComponentSerializerRegistry.Serializers.Select(s => s.ComponentType.GetManagedType()).ToList();
            Assert.All(new[] { typeof(FirstPersonPlayer), typeof(OwningPlayer), typeof(ServerHitMarker), typeof(FirstPersonCharacterComponent), typeof(FirstPersonCharacterControl),
                typeof(FirstPersonPlayerNetworkInput), typeof(SpawnHold), typeof(OrbitCamera), typeof(ThirdPersonCharacterControl), typeof(GrabberComponent), typeof(MovingPlatformSingletone),
                typeof(PhysicsWaypointFollower), typeof(MaterialSwitcherCounter), typeof(PhysicsVelocity), typeof(TrackedTransform), typeof(LocomotionAnimationData),
                typeof(InAirAnimationData), typeof(JumpAnimationData), typeof(StandAnimationData), typeof(StateAnimationData),
                typeof(InputBufferData<FirstPersonPlayerCommands>), typeof(InputBufferData<ThirdPersonPlayerInputs>) }, t => Assert.Contains(t, registered));

            var (a, b) = Spawn();
            // the game's simulation rewrites some of these each tick (look input from the commands, a stopped follower's velocity): check what the snapshot carries
            foreach (var w in new[] { server, client }) foreach (var t in new[] { typeof(DORVILIN.Systems.FirstPersonCharacterVariableUpdateSystem), typeof(DORVILIN.Systems.PhysicsWaypointSystem) })
                w.Unmanaged.ResolveSystemStateRef(w.GetExistingSystem(t)).Enabled = false;
            Tick(1);
            var checks = new List<Action<Entity, Entity>>();
            // Exact sets a component on a from a value built with server entity b, and queues a
            // check that the client copy on ca equals the same value built with cb; for types with
            // Entity fields this proves the reference was remapped to the client's ghost, and for
            // the rest that the value arrives unchanged.
            void Exact<T>(Func<Entity, T> value) where T : unmanaged, IComponentData
            {
                S.SetComponentData(a, value(b));
                checks.Add((ca, cb) => Assert.Equal(value(cb), C.GetComponentData<T>(ca)));
            }
            Exact(e => new FirstPersonPlayer { UserName = "ann", CustomizationColor = "#ff8800", ControlledCharacter = e });
            Exact(e => new OwningPlayer { Entity = e });
            Exact(e => new GrabberComponent { grabbedEntity = e });
            Exact(_ => new FirstPersonCharacterControl { OnGround = 1, JumpStart = new NetworkTick(77) });
            Exact(_ => new ThirdPersonCharacterControl { OnGround = 1, JumpStart = new NetworkTick(5) });
            Exact(_ => new FirstPersonPlayerNetworkInput { LastProcessedLookYawPitchDegrees = new float2(12.125f, -3.7f) });
            Exact(_ => new OrbitCamera { Yaw = 33.3f, PitchAngle = -7.25f, PlanarForward = new float3(0.6f, 0f, 0.8f) });
            Exact(_ => new MovingPlatformSingletone { Vector = new float3(1.5f, -2f, 3.25f) });
            Exact(_ => new PhysicsWaypointFollower { Speed = 2.5f, ReachedDistance = 0.1f, Loop = true, Index = 3 });
            Exact(_ => new MaterialSwitcherCounter { count = 9 });
            Exact(_ => new TrackedTransform { CurrentFixedRateTransform = new RigidTransform(quaternion.RotateY(0.5f), new float3(1, 2, 3)), PreviousFixedRateTransform = new RigidTransform(quaternion.identity, new float3(-1, 0, 4)) });
            Exact(_ => new StandAnimationData { aimPitch = true });
            Exact(_ => new StateAnimationData { Value = -42 });
            // The fields set below are quantized: HitPoint.x 1.23456 is sent as round(1234.56) =
            // 1235 and read as 1.235, and y -7.0004 becomes -7000, or -7.0; Near compares exactly
            // against those values.
            S.SetComponentData(a, new ServerHitMarker { Victim = b, HitPoint = new float3(1.23456f, -7.0004f, 100.0009f), ServerHitTick = new NetworkTick(31) });
            S.SetComponentData(a, new FirstPersonCharacterComponent { CharacterYDegrees = 137.12345f, ViewPitchDegrees = -41.98765f });
            S.SetComponentData(a, new PhysicsVelocity { Linear = new float3(3.14159f, 0, -2.71828f), Angular = new float3(0.0004f, 1, 0) });
            S.SetComponentData(a, new LocomotionAnimationData { aimPitch = 0.33333f, Direction = new float2(-0.70711f, 0.70711f), Phase = 0.9999f });
            S.SetComponentData(a, new InAirAnimationData { Phase = 0.4321f });
            S.SetComponentData(a, new JumpAnimationData { Phase = 0.1234f });
            // Enable bits replicate per entity: disabling SpawnHold and PhysicsWaypointFollower on
            // a only must leave b's SpawnHold enabled on the client.
            S.SetComponentEnabled<SpawnHold>(a, false);
            S.SetComponentEnabled<PhysicsWaypointFollower>(a, false);
            // This tick carries the new values, and both ghosts must exist on the client before
            // OnClient looks them up.
            Tick(1);

            var (ca, cb) = (OnClient(a), OnClient(b));
            foreach (var check in checks) check(ca, cb);
            Assert.False(C.IsComponentEnabled<SpawnHold>(ca));
            Assert.False(C.IsComponentEnabled<PhysicsWaypointFollower>(ca));
            Assert.True(C.IsComponentEnabled<SpawnHold>(cb));
            var hit = C.GetComponentData<ServerHitMarker>(ca);
            // The victim was set to server entity b and must read as cb; the tick is not
            // quantized.
            Assert.Equal((cb, new NetworkTick(31)), (hit.Victim, hit.ServerHitTick));
            Near(1.23456f, hit.HitPoint.x); Near(-7.0004f, hit.HitPoint.y); Near(100.0009f, hit.HitPoint.z);
            var fpc = C.GetComponentData<FirstPersonCharacterComponent>(ca);
            Near(137.12345f, fpc.CharacterYDegrees); Near(-41.98765f, fpc.ViewPitchDegrees);
            var v = C.GetComponentData<PhysicsVelocity>(ca);
            Near(3.14159f, v.Linear.x); Near(-2.71828f, v.Linear.z); Near(0.0004f, v.Angular.x); Near(1f, v.Angular.y);
            var loco = C.GetComponentData<LocomotionAnimationData>(ca);
            Near(0.33333f, loco.aimPitch); Near(-0.70711f, loco.Direction.x); Near(0.70711f, loco.Direction.y); Near(0.9999f, loco.Phase);
            Near(0.4321f, C.GetComponentData<InAirAnimationData>(ca).Phase);
            Near(0.1234f, C.GetComponentData<JumpAnimationData>(ca).Phase);
        }

        [Fact]
        public void InputWrittenOnClientIsReadByServerAtItsTick()
        {
            var (a, b) = Spawn();
            // Two ticks let both ghosts reach the client before they are looked up.
            Tick(2);
            var (ca, cb) = (OnClient(a), OnClient(b));
            // HoverTarget names the client's ghost cb; the Set calls raise JumpPressed and
            // LeftClickPressed.
            var input = new FirstPersonPlayerCommands { MoveInput = new float2(0.5f, -1f), LookYawPitchDegrees = new float2(90.5f, -12f), HoverTarget = cb, HoverDistance = 3.25f, ShiftHold = true };
            input.JumpPressed.Set(); input.LeftClickPressed.Set();
            C.SetComponentData(ca, input);
            // One client update writes the command into a's input buffer; the entry with the
            // highest tick index is the one just sent.
            client.Update();
            var sent = C.GetBuffer<InputBufferData<FirstPersonPlayerCommands>>(ca).ToNativeArray(Allocator.Temp).ToArray().OrderBy(x => x.Tick.TickIndexForValidTick).Last();
            Assert.Equal(input.MoveInput, sent.InternalInput.MoveInput);
            server.Update();
            // One server update receives it; GetDataAtTick must find an entry for that exact tick,
            // and HoverTarget must arrive as server entity b, the client's cb mapped back.
            Assert.True(S.GetBuffer<InputBufferData<FirstPersonPlayerCommands>>(a).GetDataAtTick(sent.Tick, out var got));
            Assert.Equal(sent.Tick, got.Tick);
            var expected = sent.InternalInput; expected.HoverTarget = b;
            Assert.Equal(expected, got.InternalInput);
        }

        [Fact]
        public void ServerInputBufferReachesNonOwnerClient()
        {
            var (a, b) = Spawn();
            Tick(2);
            // The entry goes straight into b's buffer on the server at tick 40; the client does
            // not own b, so this covers the buffer reaching a client that does not own the ghost.
            var input = new InputBufferData<FirstPersonPlayerCommands> { Tick = new NetworkTick(40), InternalInput = new FirstPersonPlayerCommands { MoveInput = new float2(1f, -0.5f), HoverTarget = a, HoverDistance = 2.5f, ShiftHold = true } };
            input.InternalInput.JumpPressed.Set();
            S.GetBuffer<InputBufferData<FirstPersonPlayerCommands>>(b).Add(input);
            Tick(1);
            // Assert.Single requires the client buffer to hold that entry and nothing else; its
            // HoverTarget must arrive as the client's entity for a.
            var got = Assert.Single(C.GetBuffer<InputBufferData<FirstPersonPlayerCommands>>(OnClient(b)).ToNativeArray(Allocator.Temp).ToArray());
            input.InternalInput.HoverTarget = OnClient(a);
            Assert.Equal(input, got);
        }
    }
}
