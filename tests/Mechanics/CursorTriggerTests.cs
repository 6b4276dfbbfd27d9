using System;
using System.Linq;
using DORVILIN.CodeCraft;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Tests.Net;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static DORVILIN.Tests.CodeCraft.GraphBakeAndRunTests;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class CursorTriggerTests : IDisposable
    {
        /// <summary>
        /// No room here: the players are built by hand.
        /// </summary>
        readonly ProgramWorlds worlds = new ProgramWorlds();
        EntityManager S => worlds.S;
        public void Dispose() => worlds.Dispose();

        // A player's entities on the server as its ghost holds them: the player, its character and the character's view.
        static (Entity player, Entity character) Player(EntityManager em, float3 eye, quaternion look)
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

        [Fact]
        public void ServerCursorTriggerFiresEnterAndExitOnlyWhileTheServersRayConfirmsTheHover()
        {
            // A CraftObject whose server-side cursor enter adds RotateAroundAxis and whose exit removes it.
            var craft = new GameObject("Sign").AddComponent<CraftObject>();
            // The sign stands 5 m ahead of the eye at (0,1,0).
            craft.transform.position = new Vector3(0, 1, 5);
            var enter = new CursorEnterEventNode { Mode = CursorTriggerMode.Server, Distance = 10 };
            var exit = new CursorExitEventNode { Mode = CursorTriggerMode.Server, Distance = 10 };
            RotateAroundAxisDataNode Spin() => new RotateAroundAxisDataNode { Axis = Vector3.up, Speed = 90f };
            var scenario = Scenario(craft, (enter, new AddComponentNode { World = DORVILINComponentWorld.Both }, Spin()), (exit, new RemoveComponentNode { World = DORVILINComponentWorld.Both }, Spin()));
            BakingUtility.BakeGameObjects(worlds.Server, scenario, craft.gameObject);
            var (player, character) = Player(S, new float3(0, 1, 0), quaternion.identity);
            worlds.Tick(3);
            var sign = Assert.Single(ProgramWorlds.Query(S, typeof(Overrides)).ToEntityArray(Allocator.Temp).ToArray());
            void Hover(float distance) => S.SetComponentData(player, new FirstPersonPlayerCommands { HoverTarget = sign, HoverDistance = distance });
            bool Spinning() => S.HasComponent<RotateAroundAxis>(sign);

            Hover(8.5f); // the server's own ray meets the sign at 4.5 m
            // A claimed distance that disagrees with the server's own ray is refused, so nothing
            // spins.
            worlds.Tick(2);
            Assert.False(Spinning());
            Hover(4.5f);
            worlds.Tick(12); // a refused claim is looked at again after the retry interval
            Assert.True(Spinning());
            // The enter added RotateAroundAxis with the node's speed of 90.
            Assert.Equal(90f, S.GetComponentData<RotateAroundAxis>(sign).Speed);

            // The player turns away while the client still claims the sign: the server drops the hover and the exit fires.
            var view = S.GetComponentData<FirstPersonCharacterComponent>(character).ViewEntity;
            // Turning 90 degrees about Y points the view along +x, away from the sign at +z.
            S.SetComponentData(view, new LocalToWorld { Value = float4x4.TRS(new float3(0, 1, 0), quaternion.RotateY(math.PI / 2), 1) });
            worlds.Tick(2);
            Assert.False(Spinning());
        }
    }
}
