/*
 * Builds CodeCraft node graphs in memory, bakes them into the server world of a ProgramWorlds, and
 * checks both the compiled graph program and what running it does to the spawned instance. The
 * Scenario helpers add nodes and edges, call Deserialize on the graph and place it in a
 * CodeCraftScenario through reflection. Each test then bakes, ticks until the server has spawned
 * the instance, and fires events with clicks or mouse moves. xUnit creates a fresh class instance
 * per test, so every test gets its own worlds, and Dispose tears them down afterwards.
 */
using System;
using System.Linq;
using DORVILIN.CodeCraft;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Entities;
using DORVILIN.Serialization.Wire.Generated;
using DORVILIN.Systems;
using DORVILIN.Systems.Transform;
using GraphProcessor;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using DORVILIN.Tests.Net;
using Unity.Transforms;
using UnityEngine;
using Xunit;

namespace DORVILIN.Tests.CodeCraft
{
    public class GraphBakeAndRunTests : IDisposable
    {
        /// <summary>
        /// One ProgramWorlds per test instance; server and S below are shortcuts into its server
        /// side.
        /// </summary>
        readonly ProgramWorlds worlds = new ProgramWorlds(inRoom: true);
        World server => worlds.Server;
        EntityManager S => worlds.S;
        public void Dispose() => worlds.Dispose();

        /// <summary>
        /// Edges name their ends by node GUID and field name only; the output port identifier stays
        /// unset here and is filled in by Scenario when a later port is needed.
        /// </summary>
        internal static void Link(BaseGraph graph, BaseNode from, string output, BaseNode to, string input)
            => graph.edges.Add(new SerializableEdge { outputNodeGUID = from.GUID, outputFieldName = output, inputNodeGUID = to.GUID, inputFieldName = input });

        // A CodeCraftScenario whose graph targets the CraftObject: each chain is event node -> command node, fed by a data node if given;
        // an event node's next chain leaves from its next output port (a Raycast event's next click).
        internal static GameObject Scenario(CraftObject craft, params (CommandEventNode evt, ComponentCommandNode command, BaseNode data)[] chains)
        {
            var graph = ScriptableObject.CreateInstance<BaseGraph>();
            var target = new CodeCraftNode { Reference = craft };
            for (int i = 0; i < chains.Length; i++)
            {
                var (evt, command, data) = chains[i];
                // The port is the number of earlier chains that share this very event node object:
                // passing the same RaycastEventNode twice gives port 0 to the first chain and port
                // 1 to the second.
                int port = chains.Take(i).Count(c => c.evt == evt);
                // The event node is added only for its first chain, so it appears once in
                // graph.nodes; a null data node is filtered out.
                graph.nodes.AddRange(new BaseNode[] { command, data, port == 0 ? evt : null }.Where(n => n != null));
                // Likewise the target's Entity feeds the event's Source only once, while every
                // command gets its own Target edge.
                if (port == 0) Link(graph, target, "Entity", evt, "Source");
                Link(graph, target, "Entity", command, "Target");
                Link(graph, evt, "Exec", command, "Exec");
                // graph.edges[^1] is the Exec edge just added; port 0 keeps the default null
                // identifier, and later ports are named by their number, e.g. "1".
                graph.edges[^1].outputPortIdentifier = port == 0 ? null : port.ToString();
                if (data != null) Link(graph, data, "Value", command, "Value");
            }
            // The target node is added after all chains, and Deserialize runs only once every node
            // and edge is in place.
            graph.nodes.Add(target);
            graph.Deserialize();
            var scenario = new GameObject("Scenario");
            var authoring = scenario.AddComponent<CodeCraftScenario>();
            // The graph is written into the private _graphInstance field; if that name did not
            // match, GetField would return null and SetValue would throw a NullReferenceException.
            typeof(CodeCraftScenario).GetField("_graphInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(authoring, graph);
            return scenario;
        }

        // Scenario: CraftObject node -> event node -> Add RotateAroundAxis (World Both) fed by a data node.
        internal static (GameObject scenario, CraftObject craft) Scenario<TEvent>(Action<TEvent> setup = null) where TEvent : CommandEventNode, new()
        {
            var craft = new GameObject("Spinner").AddComponent<CraftObject>();
            var evt = new TEvent();
            // setup can configure the event node before it is wired into the chain.
            setup?.Invoke(evt);
            return (Scenario(craft, (evt, new AddComponentNode { World = DORVILINComponentWorld.Both }, new RotateAroundAxisDataNode { Axis = Vector3.up, Speed = 90f })), craft);
        }

        /// <summary>
        /// Copies every server entity that has T into a managed array.
        /// </summary>
        Entity[] With<T>() => S.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).ToArray();
        /// <summary>
        /// The spawned instance is taken to be the only entity with Overrides; Assert.Single fails
        /// on none or several.
        /// </summary>
        Entity Instance() => Assert.Single(With<Overrides>());
        /// <summary>
        /// Each step runs one engine frame, then one tick of the worlds.
        /// </summary>
        void Tick(int n) { for (int i = 0; i < n; i++) { EngineLoop.Frame(); worlds.Tick(1); } }
        // Where the room's player looks from: its character's view.
        float3 Eye() => S.GetComponentData<LocalToWorld>(S.GetComponentData<FirstPersonCharacterComponent>(S.GetComponentData<FirstPersonPlayer>(Assert.Single(With<FirstPersonPlayer>())).ControlledCharacter).ViewEntity).Position;

        [Fact]
        public unsafe void OnStartGraphBakesIntoValidProgramAndServerSpawnsItWithTheComponent()
        {
            var (scenario, craft) = Scenario<StartEventNode>();
            // Element 1 of the baked entities is used as the craft's entity.
            var craftEntity = BakingUtility.BakeGameObjects(server, scenario, craft.gameObject)[1];

            var program = S.GetComponentData<GraphProgram>(craftEntity).Storage;
            var data = S.CreateEntityQuery(typeof(CodeCraftDataAsset)).GetSingleton<CodeCraftDataAsset>().Storage;
            // Validation checks the program against the shared data asset; bad is expected to stay
            // -1 when nothing is rejected.
            Assert.Equal(CodecResult.Success, GraphProgramReader.Validate(ref program.Value, ref data.Value.AllDatas, out var bad));
            Assert.Equal(-1, bad);
            // Entry 0 yields the range of its instructions in first and count; there must be
            // exactly one entry, for OnStart, keyed by the craft's instance ID.
            var entry = GraphProgramReader.Entry(ref program.Value, 0, out int first, out int count);
            Assert.Equal((ActionType.OnStart, craft.GetInstanceID(), 1), (entry.ActionType, entry.InstanceID, GraphProgramReader.EntryCount(ref program.Value)));
            // The Add node compiles to AddComponent followed by SetComponent, which carries the
            // data node's value.
            Assert.Equal(new[] { GraphOpcode.AddComponent, GraphOpcode.SetComponent },
                Enumerable.Range(first, count).Select(i => GraphProgramReader.Instruction(ref program.Value, i).Opcode));
            // Baking alone does not give the craft entity RotateAroundAxis; the program only runs
            // on the spawned instance.
            Assert.False(S.HasComponent<RotateAroundAxis>(craftEntity));

            Tick(3);
            var instance = Instance();
            Assert.NotEqual(craftEntity, instance);
            // Vector3.up becomes (0, 1, 0) and Speed stays 90.
            Assert.Equal(new RotateAroundAxis { Axis = new float3(0, 1, 0), Speed = 90f }, S.GetComponentData<RotateAroundAxis>(instance));

            // One more tick must change the rotation, showing the added component is acted on.
            var before = S.GetComponentData<LocalTransform>(instance).Rotation;
            Tick(1);
            Assert.NotEqual(before, S.GetComponentData<LocalTransform>(instance).Rotation);
        }

        [Fact]
        public void ClicksOnTheObjectRunItsRaycastEventsClickPortsInTurnAndAClickOnEmptySpaceRunsNothing()
        {
            // The room's player looks at the object: its first click adds RotateAroundAxis (port 0), the second removes it (port 1).
            var craft = new GameObject("Switch").AddComponent<CraftObject>();
            // The object is placed 5 units along +z from the player's eye.
            craft.transform.position = (Vector3)(Eye() + new float3(0, 0, 5));
            var click = new RaycastEventNode();
            click.OnClickPlusButton();
            RotateAroundAxisDataNode Spin() => new RotateAroundAxisDataNode { Axis = Vector3.up, Speed = 90f };
            // The same click node in both chains gives the Add chain port 0 and the Remove chain
            // port 1.
            var scenario = Scenario(craft, (click, new AddComponentNode { World = DORVILINComponentWorld.Both }, Spin()), (click, new RemoveComponentNode { World = DORVILINComponentWorld.Both }, Spin()));
            BakingUtility.BakeGameObjects(server, scenario, craft.gameObject);
            Tick(3);
            var instance = Instance();
            // A raycast event does not run when the instance spawns.
            Assert.False(S.HasComponent<RotateAroundAxis>(instance));

            // Three clicks expect added, removed, added: the ports are taken in turn and wrap back
            // to port 0 after the last.
            foreach (var spinning in new[] { true, false, true })
            {
                worlds.Click();
                Assert.Equal(spinning, S.HasComponent<RotateAroundAxis>(instance));
            }

            // Turned a quarter away (the mouse moved sideways), the player clicks on empty space: the object keeps spinning.
            Input.StandInMouse((Vector2)Input.mousePosition + new Vector2(600, 0));
            // The ticks let the new mouse position turn the view before the click.
            Tick(3);
            worlds.Click();
            Assert.True(S.HasComponent<RotateAroundAxis>(instance));
        }

        [Fact]
        public void AClickReachesAnObjectOnTheGroundOnlyAfterTheMouseLooksDownAtIt()
        {
            // A unit box on the ground two metres ahead: the player's level look passes over it.
            var craft = new GameObject("Floor Switch").AddComponent<CraftObject>();
            var eye = Eye();
            // The box's centre sits at height 0.5 and two units ahead of the eye along z.
            craft.transform.position = new Vector3(eye.x, 0.5f, eye.z + 2);
            var scenario = Scenario(craft, (new RaycastEventNode(), new AddComponentNode { World = DORVILINComponentWorld.Both }, new RotateAroundAxisDataNode { Axis = Vector3.up, Speed = 90f }));
            BakingUtility.BakeGameObjects(server, scenario, craft.gameObject);
            Tick(3);
            var instance = Instance();
            worlds.Click();
            // The level look passes over the box, so this click adds nothing.
            Assert.False(S.HasComponent<RotateAroundAxis>(instance));

            // The mouse moves down 200 pixels: the player looks down onto the box.
            Input.StandInMouse((Vector2)Input.mousePosition + new Vector2(0, -200));
            // Only engine frames run here, with no worlds tick, before the click.
            for (int i = 0; i < 3; i++) EngineLoop.Frame();
            worlds.Click();
            Assert.True(S.HasComponent<RotateAroundAxis>(instance));
        }

        [Fact]
        public void ClearBufferNodeEmptiesTheInstancesBufferWhenItsEventArrives()
        {
            // OnStart adds a WaypointBuffer to the instance; a click clears it.
            var craft = new GameObject("Route").AddComponent<CraftObject>();
            craft.transform.position = (Vector3)(Eye() + new float3(0, 0, 5));
            // Both nodes address the buffer by the same codec type ID.
            uint waypoints = ComponentCodecs.GetTypeId<WaypointBuffer>();
            // Neither chain has a data node, so neither command gets a Value edge.
            var scenario = Scenario(craft, (new StartEventNode(), new AddBufferNode { World = DORVILINComponentWorld.Both, TypeId = waypoints }, null),
                (new RaycastEventNode(), new ClearBufferNode { World = DORVILINComponentWorld.Both, TypeId = waypoints }, null));
            BakingUtility.BakeGameObjects(server, scenario, craft.gameObject);
            Tick(3);
            var instance = Instance();
            // Two waypoints are added by hand so the clear has something to empty.
            S.GetBuffer<WaypointBuffer>(instance).Add(new WaypointBuffer { Position = new float3(0, 0, 5) });
            S.GetBuffer<WaypointBuffer>(instance).Add(new WaypointBuffer { Position = new float3(5, 0, 5) });

            worlds.Click();
            // The buffer stays on the instance; only its contents are removed.
            Assert.True(S.HasBuffer<WaypointBuffer>(instance));
            Assert.Equal(0, S.GetBuffer<WaypointBuffer>(instance).Length);
        }

        [Fact]
        public void ProgramWithNetworkWriteOutsideServerOrBrokenHeaderIsRefused()
        {
            var (scenario, craft) = Scenario<StartEventNode>();
            var craftEntity = BakingUtility.BakeGameObjects(server, scenario, craft.gameObject)[1];
            var data = S.CreateEntityQuery(typeof(CodeCraftDataAsset)).GetSingleton<CodeCraftDataAsset>().Storage;
            var legacy = new NativeArray<OverrideStateElement>(0, Allocator.Temp);
            var builder = GraphProgramBuilder.FromLegacy(legacy, new NativeArray<OverrideKeyElement>(0, Allocator.Temp));
            var counter = ComponentCodecs.GetTypeId<DORVILIN.Mechanics.Components.Network.MaterialSwitcherCounter>();
            // Removing the networked MaterialSwitcherCounter in the Client world makes Build
            // throw.
            builder.Add(new ActionOverrideEvent(ActionType.OnStart, 0, 1), GraphInstruction.ForType(GraphOpcode.RemoveComponent, counter, world: DORVILINComponentWorld.Client));
            Assert.Throws<InvalidOperationException>(() => builder.Build(ref data.Value.AllDatas));

            var program = S.GetComponentData<GraphProgram>(craftEntity).Storage;
            // XOR with 0xFF flips every bit of the stored program's first byte, and Validate must
            // then report InvalidRecord.
            program.Value.Bytes[0] ^= 0xFF;
            Assert.Equal(CodecResult.InvalidRecord, GraphProgramReader.Validate(ref program.Value, ref data.Value.AllDatas, out _));
            // An event of ActionType.None is refused as early as Add.
            Assert.Throws<ArgumentException>(() => new GraphProgramBuilder().Add(new ActionOverrideEvent(ActionType.None, 0, 1), default));
        }
    }
}
