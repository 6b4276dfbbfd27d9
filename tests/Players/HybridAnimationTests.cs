/*
 * Checks the hybrid in-air animation path. A predicted ghost's InAirAnimationData set on the
 * server reaches the client, where InAirGhostPlayableBehaviour reads and advances it through a
 * GhostAnimationController on a presentation GameObject. Once FirstPersonCharacterControl reports
 * the ground, the phase returns to zero.
 */
using System;
using System.Linq;
using DORVILIN.Components;
using Samples.HelloNetcode.Hybrid;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.Hybrid;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace DORVILIN.Tests.Players
{
    [Collection("ECS worlds")]
    public class HybridAnimationTests
    {
        /// <summary>
        /// An AnimationClip whose length is set to the given seconds.
        /// </summary>
        sealed class Clip : AnimationClip { public Clip(float seconds) => length = seconds; }
        static EntityQuery Query(EntityManager em, params ComponentType[] t) => em.CreateEntityQuery(t);
        /// <summary>
        /// A minimal predicted ghost prefab built the same way in either world, so the test calls
        /// it on the client before instantiating it on the server.
        /// </summary>
        static Entity Prefab(EntityManager em)
        {
            var e = em.CreateEntity(typeof(InAirAnimationData), typeof(FirstPersonCharacterControl), typeof(GhostOwner));
            GhostPrefabCreation.ConvertToGhostPrefab(em, e, new GhostPrefabCreation.Config { Name = "InAirTestPlayer", DefaultGhostMode = GhostMode.Predicted });
            return e;
        }

        [Fact]
        public void InAirPhaseSetOnServerReachesTheClientsPlayable()
        {
            // Touching the assembly loads it before the worlds are made.
            _ = typeof(InAirGhostPlayableBehaviour).Assembly;
            using var worlds = new DORVILIN.Tests.Net.ProgramWorlds();
            var (S, C, client) = (worlds.S, worlds.C, worlds.Client);
            void Tick(int n) => worlds.Tick(n);
            Prefab(C);
            var ghost = S.Instantiate(Prefab(S));
            S.SetComponentData(ghost, new FirstPersonCharacterControl { OnGround = 0 });
            S.SetComponentData(ghost, new InAirAnimationData { Phase = 0.25f });
            Tick(2);
            var id = S.GetComponentData<GhostInstance>(ghost).ghostId;
            var onClient = Query(C, typeof(GhostInstance)).ToEntityArray(Allocator.Temp).ToArray().Single(e => C.GetComponentData<GhostInstance>(e).ghostId == id);

            var go = new GameObject("InAirPresentation");
            var controller = go.AddComponent<GhostAnimationController>();
            // The presentation GameObject is attached to the client ghost as a managed component,
            // and one client update runs before the playable is set up.
            C.AddComponentObject(onClient, go);
            client.Update();
            var playable = new InAirGhostPlayableBehaviour();
            var owner = new Playable();
            playable.Initialize(controller, new PlayableGraph(), owner, new Clip(2f), null);
            // After Initialize, the controller exposes the replicated phase 0.25.
            Assert.Equal(0.25f, controller.GetPlayableData<InAirAnimationData>().Phase, 3);
            playable.PrepareFrame(owner, default);
            // The expected values fit an advance of 0.5 s over the 2 s clip, or 0.25 of phase per
            // call: 0.25 becomes 0.5 here.
            playable.PreparePredictedData(new NetworkTick(10), 0.5f, false);
            Assert.Equal(0.5f, C.GetComponentData<InAirAnimationData>(onClient).Phase, 3);

            S.SetComponentData(ghost, new InAirAnimationData { Phase = 0.9f });
            Tick(2);
            playable.PreparePredictedData(new NetworkTick(12), 0.5f, false);
            // The server's new 0.9 plus 0.25 gives 1.15, which wraps to 0.15.
            Assert.Equal(0.15f, C.GetComponentData<InAirAnimationData>(onClient).Phase, 3);
            S.SetComponentData(ghost, new FirstPersonCharacterControl { OnGround = 1 });
            Tick(2);
            playable.PreparePredictedData(new NetworkTick(14), 0.5f, false);
            // Once the server reports the character on the ground, the phase is 0.
            Assert.Equal(0f, C.GetComponentData<InAirAnimationData>(onClient).Phase, 3);
        }
    }
}
