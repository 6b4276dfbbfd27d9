/*
 * Checks a command graph and lowers it into baked component writes. ValidateTopology first rejects
 * edges to foreign nodes and any cycle, using Kahn's algorithm. It then requires each connected
 * command to have one Exec input and at most one Next output linked into a chain. Compile walks
 * each chain from its event-fed head along Next. It collects each command's prepared component
 * values, checks world rules and makes sure separate sequences do not write the same target, event
 * and type. Only when every check passes and a baker is given does it run event Prepare and then
 * Emit each write in collected order. With a null baker, Compile only validates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphProcessor;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Entities;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    public static class CommandGraphCompiler
    {
        public static bool ValidateTopology(BaseGraph graph)
        {
            // A graph without command nodes passes with no further checks.
            if (!graph.nodes.Any(n => n is ComponentCommandNode)) return true;
            // Both maps include every node, so lookups below only fail for edges whose endpoints
            // are outside the graph.
            var indegree = graph.nodes.ToDictionary(n => n, _ => 0);
            var outputs = graph.nodes.ToDictionary(n => n, _ => new List<BaseNode>());
            foreach (var edge in graph.edges)
            {
                // Such an edge would break the dictionary lookups below, so it is rejected before
                // counting.
                if (edge.inputNode == null || edge.outputNode == null || !indegree.ContainsKey(edge.inputNode) || !outputs.ContainsKey(edge.outputNode))
                {
                    Debug.LogError($"Edge {edge.GUID} refers to a node outside the current graph.", graph);
                    return false;
                }
                indegree[edge.inputNode]++;
                outputs[edge.outputNode].Add(edge.inputNode);
            }
            // Starts from nodes with no inputs; for A->B->C, A is taken, B drops to 0, then C,
            // giving visited 3. In a cycle A->B->A neither ever reaches 0.
            var queue = new Queue<BaseNode>(indegree.Where(p => p.Value == 0).Select(p => p.Key));
            int visited = 0;
            while (queue.Count > 0)
            {
                var node = queue.Dequeue(); visited++;
                foreach (var next in outputs[node]) if (--indegree[next] == 0) queue.Enqueue(next);
            }
            if (visited != graph.nodes.Count)
            {
                // Every node still holding a positive indegree is on a cycle or downstream of one,
                // and each gets the error.
                foreach (var cyclic in indegree.Where(pair => pair.Value > 0)) Fail(cyclic.Key, "Command graphs cannot contain data or execution cycles.");
                return false;
            }

            bool ok = true;
            foreach (var command in graph.nodes.OfType<ComponentCommandNode>().Where(n => n.IsConnected))
            {
                // The continue is needed because the checks below read index [0] of these edges.
                if (command.GetPort("Exec", null).GetEdges().Count != 1) { ok &= Fail(command, "Connect exactly one execution input."); continue; }
                var nextEdges = command.GetPort("Next", null).GetEdges();
                // Zero Next edges ends the chain; one edge must enter a command's Exec field.
                if (nextEdges.Count > 1 || nextEdges.Any(e => !(e.inputNode is ComponentCommandNode) || e.inputFieldName != nameof(ComponentCommandNode.Exec)))
                    ok &= Fail(command, "Next must connect to one command Exec; branching is not supported.");
                var incomingEdge = command.GetPort("Exec", null).GetEdges()[0];
                if (incomingEdge.outputNode is ComponentCommandNode && incomingEdge.outputFieldName != nameof(ComponentCommandNode.Next))
                    ok &= Fail(command, "Execution input must come from Next.");
                // The upstream port, an event output or a Next, must feed only this command, so
                // one output starts at most one sequence.
                if (incomingEdge.outputPort.GetEdges().Count != 1)
                    ok &= Fail(command, "An event output must start one sequence. Chain commands through Next.");
            }
            return ok;
        }

        public static bool Compile(BaseGraph graph, GraphBaker baker)
        {
            if (!ValidateTopology(graph)) return false;
            var commandNodes = graph.nodes.OfType<ComponentCommandNode>().Where(n => n.IsConnected).ToArray();
            // Heads are commands whose Exec comes from a non-command node; ordinal GUID order
            // keeps emission order the same from run to run.
            var heads = commandNodes.Where(n => !(n.GetPort(nameof(ComponentCommandNode.Exec), null).GetEdges()[0].outputNode is ComponentCommandNode)).OrderBy(n => n.GUID, StringComparer.Ordinal).ToArray();
            var emitted = new List<(ComponentCommandNode node, ActionOverrideEvent action, CommandComponentType type, ComponentValue value)>();
            int reachable = 0;
            bool ok = true;
            // Key (target instance, event, type id) maps to the owning head; repeats within one
            // chain are allowed, but a second head on the same key fails.
            var owningWrites = new Dictionary<(int target, ActionOverrideEvent action, uint type), ComponentCommandNode>();
            var graphEvents = new HashSet<CommandEventNode>();
            foreach (var head in heads)
            {
                // Every command in the chain is checked and emitted under its head's event.
                var action = head.Exec.OverrideEvent;
                if (GraphProgramReader.ResolveEvent(action.ActionType) == ActionType.None) ok &= Fail(head, "Unsupported or missing event.");
                if (head.GetPort(nameof(ComponentCommandNode.Exec), null).GetEdges()[0].outputNode is CommandEventNode eventNode) graphEvents.Add(eventNode);
                // Follows the single Next edge; the topology check already allowed at most one and
                // ruled out cycles, so the walk ends.
                for (var command = head; command != null; command = command.GetPort(nameof(ComponentCommandNode.Next), null).GetEdges() is { Count: > 0 } next ? next[0].inputNode as ComponentCommandNode : null)
                {
                    try
                    {
                        // A failed prepare marks the graph as failed and its values are skipped.
                        bool prepared = command.TryPrepareCommands(out var values);
                        ok &= prepared;
                        foreach (var value in prepared ? values : Enumerable.Empty<(CommandComponentType type, ComponentValue value)>())
                        {
                            uint typeId = value.type.Id;
                            ok &= ValidateWorld(command, action, typeId);
                            var key = (command.Target.InstanceID, action, typeId);
                            if (owningWrites.TryGetValue(key, out var owner) && owner != head)
                                ok &= Fail(command, "Independent sequences modify the same target/event/type. Join them through Next.");
                            owningWrites[key] = head;
                            emitted.Add((command, action, value.type, value.value));
                        }
                    }
                    catch (Exception e) { ok &= Fail(command, e.GetBaseException().Message); }
                    reachable++;
                }
            }
            // A count below the connected command total means some command lies on no
            // event-started chain.
            if (reachable != commandNodes.Length) { Debug.LogError("Not all commands are reachable from events.", graph); return false; }
            if (!ok || baker == null) return ok;
            // Event components are prepared before any command writes are emitted.
            foreach (var eventNode in graphEvents)
                eventNode.Prepare(baker);
            foreach (var command in emitted) command.node.Emit(baker, command.action, command.type, command.value);
            return true;
        }

        static bool ValidateWorld(ComponentCommandNode node, ActionOverrideEvent action, uint id)
        {
            bool ok = true;
            bool networkComponent = ComponentCodecs.IsNetworkComponent(id);
            // UI placement rules come from GraphProgramReader; this message is shown when it
            // rejects the node's world.
            if (!GraphProgramReader.IsUiWorldAllowed(id, node.Opcode, node.World))
                ok &= Fail(node, "UI AddComponent and SetComponent require Client. Use OnStart or another runtime event, not Initialization.");
            // Initialization writes must target Both; for other events, network components must be
            // written on Server.
            if (action.ActionType == ActionType.Initialization)
            {
                if (node.World != DORVILINComponentWorld.Both) ok &= Fail(node, "Initialization requires Both.");
            }
            else if (networkComponent && node.World != DORVILINComponentWorld.Server)
                ok &= Fail(node, "Network component writes require Server.");
            // For cursor events, the ActionIndex holds the CursorTriggerMode, and the node's world
            // must match where that mode runs.
            if (CursorTriggerCompiler.IsCursorEvent(action.ActionType))
            {
                if (action.ActionIndex == (uint)CursorTriggerMode.Client && node.World == DORVILINComponentWorld.Server)
                    ok &= Fail(node, "A Client cursor event runs only on the hovering client: set World to Client.");
                if (action.ActionIndex == (uint)CursorTriggerMode.Server && node.World == DORVILINComponentWorld.Client)
                    ok &= Fail(node, "A Server cursor event runs on the server: set World to Server or Both.");
            }
            // Network components may never be toggled with SetEnabled, and they can be added or
            // removed only during Initialization.
            if (networkComponent && (node.Opcode == GraphOpcode.SetEnabled || (action.ActionType != ActionType.Initialization &&
                (node.Opcode == GraphOpcode.AddComponent || node.Opcode == GraphOpcode.RemoveComponent))))
                ok &= Fail(node, "Ghost composition cannot be changed after initialization; use Set for existing network data.");
            return ok;
        }

        static bool Fail(BaseNode node, string message)
        {
            // Always returns false, so callers record the error with ok &= Fail(...) and keep
            // checking.
            node.AddMessage(message, NodeMessageType.Error, NodeMessageImportance.High);
            return false;
        }
    }
}
