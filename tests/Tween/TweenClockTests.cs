/*
 * Runs tween clocks in a server world built by ProgramWorlds and checks the JopaPivo values they
 * drive. The cases are a base clock with one easing, a yo-yo clock counted down until it stops, a
 * group clock that eases each component index using blob data, and clocks baked from an Auth
 * GameObject. Pivo creates a driven entity whose Zet goes from 0 to 10. BaseClock sets up a
 * one-second clock over index 0. Frame advances the world by a quarter second, so two calls reach
 * the halfway point. xunit builds each test its own worlds and disposes them with the instance.
 */
using System;
using TweenDotsGen;
using TweenDotsGen.Generator;
using TweenGenDots.Clocks;
using DORVILIN.Tests.Net;
using Unity.Entities;
using Unity.Mathematics;
using Xunit;

namespace DORVILIN.Tests.Tween
{
    [Collection("ECS worlds")]
    public class TweenClockTests : IDisposable
    {
        const byte Identity = 2; // no easing declared at 2: TweenSingleEasing.SingleEasing returns t
        readonly ProgramWorlds worlds = new ProgramWorlds();
        World world => worlds.Server;
        EntityManager Em => worlds.S;

        public void Dispose() => worlds.Dispose();

        void Frame() => worlds.Tick(15); // a quarter second of 60 Hz ticks

        Entity Pivo(int index)
        {
            var e = Em.CreateEntity();
            Em.AddComponentData(e, new JopaPivo());
            // Index selects which clocks drive this entity through their index range. The start is
            // the default value and the end is Zet 10.
            Em.AddComponentData(e, new TweenForJopaPivo { Index = index, StartValue = new JopaPivo(), EndValue = new JopaPivo { Zet = 10 } });
            return e;
        }

        float Zet(Entity e) => Em.GetComponentData<JopaPivo>(e).Zet;

        /// <summary>
        /// The defaults are Restart with count 0, so the clock makes one pass and then disables
        /// itself.
        /// </summary>
        Entity BaseClock(byte easing, TweenLoopType loop = TweenLoopType.Restart, int count = 0)
        {
            // SetComponentData requires each component to be present already, so these calls
            // overwrite what TweenGenBaseClock created.
            var clock = Em.TweenGenBaseClock();
            Em.SetComponentData(clock, TweenClockTimer.CreateTimer(1));
            // The range (0, 0) covers only Index 0.
            Em.SetComponentData(clock, new TweenClockIndexRange { Value = new int2(0, 0) });
            Em.SetComponentData(clock, new TweenClockBaseEasingFunc { EasingIndex = easing });
            Em.SetComponentData(clock, new TweenClockLoopMode { LoopType = loop });
            Em.SetComponentData(clock, new TweenClockLoopCount { Count = count });
            return clock;
        }

        [Theory]
        [InlineData(Identity, 5f)]
        [InlineData(TweenSingleEasing.TweenDotsGenTweenBaseEasingDeclarationsEaseIn, 1.25f)]
        [InlineData(TweenSingleEasing.TweenDotsGenTweenBaseEasingDeclarationsEaseOut, 8.75f)]
        public void OneSecondClockDrivesJopaPivoToItsEndAndDisables(byte easing, float atHalf)
        {
            var clock = BaseClock(easing);
            var pivo = Pivo(0);
            Frame(); Frame();
            // At t = 0.5: identity gives 10 × 0.5 = 5, 1.25 is 10 × 0.5³, and 8.75 is 10 × (1 −
            // 0.5³).
            Assert.Equal(atHalf, Zet(pivo), 4);
            Frame(); Frame();
            Assert.Equal(10f, Zet(pivo), 4);
            // Reaching the end value does not disable the clock yet; that happens on a later
            // frame.
            Assert.True(Em.IsComponentEnabled<TweenClockComponents>(clock));
            Frame(); Frame();
            Assert.False(Em.IsComponentEnabled<TweenClockComponents>(clock));
            Assert.Equal(10f, Zet(pivo), 4);
        }

        [Fact]
        public void YoYoClockWithLoopCountTwoGoesThereBackThereAndStops()
        {
            var clock = BaseClock(Identity, TweenLoopType.YoYo, 2);
            var pivo = Pivo(0);
            var seen = new float[14];
            for (int i = 0; i < seen.Length; i++) { Frame(); seen[i] = Zet(pivo); }
            // Rounding to 3 places absorbs float drift. The values show three legs: 0→10, 10→0,
            // then 0→10 again, after which the entity holds at 10.
            Assert.Equal(new[] { 2.5f, 5, 7.5f, 10, 7.5f, 5, 2.5f, 0, 2.5f, 5, 7.5f, 10, 10, 10 }, Array.ConvertAll(seen, v => MathF.Round(v, 3)));
            Assert.False(Em.IsComponentEnabled<TweenClockComponents>(clock));
            // Each loop counts down until it reaches 0, and then the clock stops.
            Assert.Equal(0, Em.GetComponentData<TweenClockLoopCount>(clock).Count);
        }

        [Fact]
        public void GroupClockAppliesItsEasingBlobPerComponentIndex()
        {
            var clock = Em.TweenGenGroupClock();
            var blob = TweenClocksExtentions.CreateBlobAssetWithFloatArray(new[] { 0.1f, 0.2f });
            Em.SetComponentData(clock, TweenClockTimer.CreateTimer(1));
            // The range is inclusive, so Index 3 is driven and Index 4 is not.
            Em.SetComponentData(clock, new TweenClockIndexRange { Value = new int2(0, 3) });
            Em.SetComponentData(clock, new TweenClockGroupEasingFunc { GroupEasingIndex = TweenGroupEasing.TweenDotsGenTweenBaseGroupEasingClassLinear, AdditionalData = blob });
            var first = Pivo(0);
            var last = Pivo(3);
            var outside = Pivo(4);
            Frame(); Frame();
            Assert.Equal(3f, Zet(first), 4);   // 0.5 + 0 * 0.1 - 0.2
            Assert.Equal(6f, Zet(last), 4);    // 0.5 + 3 * 0.1 - 0.2
            Assert.Equal(0f, Zet(outside), 4);
            // The worlds are disposed before the blob, so no frame can run against it once it is
            // freed.
            worlds.Dispose();
            blob.Dispose();
        }

        [Fact]
        public void AuthBakerMakesTestClocksThatDriveItsPivos()
        {
            var go = new UnityEngine.GameObject("Auth");
            go.AddComponent<Auth>();
            Unity.Entities.BakingUtility.BakeGameObjects(world, go);
            UnityEngine.Object.DestroyImmediate(go);
            // Indices 3 and 5 pick out the entities baked from Auth.
            var pivos = Em.CreateEntityQuery(typeof(JopaPivo), typeof(TweenForJopaPivo)).ToEntityArray(Unity.Collections.Allocator.Temp).ToArray();
            var main = Array.Find(pivos, e => Em.GetComponentData<TweenForJopaPivo>(e).Index == 3);
            var other = Array.Find(pivos, e => Em.GetComponentData<TweenForJopaPivo>(e).Index == 5);
            Frame(); Frame();
            Assert.Equal(12 * 0.421875f, Zet(main), 4); // timer 1: 2 s started at half, EaseIn(0.75)
            Frame(); Frame();
            Assert.Equal(12f, Zet(main), 4);
            Assert.Equal(1f, Zet(other), 4);            // timer 2: 1 s of 10 s, identity easing (4)
            Frame();
            var clocks = Em.CreateEntityQuery(typeof(TweenClockTimer)).ToEntityArray(Unity.Collections.Allocator.Temp).ToArray();
            // The first clock, with the two-second timer, has finished and disabled itself. The
            // ten-second clock is still running.
            Assert.Equal(new[] { false, true }, Array.ConvertAll(clocks, c => Em.IsComponentEnabled<TweenClockComponents>(c)));
        }
    }
}
