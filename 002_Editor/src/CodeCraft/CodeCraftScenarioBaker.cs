/*
 * Bakes a CodeCraftScenario's graph. First it registers the game object of each referenced
 * CraftObject as an override entity. It then runs the nodes in dependency order and compiles
 * adapters, commands and cursor triggers into the shared GraphBaker. The baker is completed only
 * when all three succeed; a physics configuration error or a failed connection sync ends the bake
 * early.
 */
using System.Linq;
using GraphProcessor;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    /// <summary>Compiles the scenario's graph into graph commands on its CraftObjects' entities.</summary>
    public class CodeCraftScenarioBaker : Baker<CodeCraftScenario>
    {
        public override void Bake(CodeCraftScenario authoring)
        {
            var graph = authoring.GraphInstance;
            if (graph == null) return;
            var baker = authoring.GraphBaker = new GraphBaker(authoring, this);
            foreach (var node in graph.nodes.OfType<CodeCraftNode>())
            {
                var craft = node.Reference;
                if (craft == null) continue;
                // One unconfigurable physics CraftObject stops the whole bake, so nothing is
                // completed from a partly registered graph.
                if (node.IsPhysics && !craft.ConfigurePhysics(out var error))
                {
                    Debug.LogError($"{craft.name}: {error}", craft);
                    return;
                }
                baker.AddOverrideEntity(craft.gameObject, craft.GetInstanceID());
            }
            if (!GraphConnectionSynchronization.EnsureCurrent(graph)) return;
            Process(graph);
            // The non-short-circuit & runs all three compilers even after one fails, so each can
            // log its own errors before the bake is rejected.
            bool ok = GraphAuthoringAdapters.Process(graph, baker)
                & CommandGraphCompiler.Compile(graph, baker)
                & CursorTriggerCompiler.Compile(graph, baker);
            if (!ok)
            {
                Debug.LogError($"The CodeCraft graph of {authoring.name} has errors; it was not baked.", authoring);
                return;
            }
            baker.Complete();
        }

        // Runs each node once its inputs' nodes have run, so values flow along the edges.
        static void Process(BaseGraph graph)
        {
            // Counts each node's incoming edges from real output nodes. For edges A→B, A→C and B→C
            // the counts are A 0, B 1, C 2: A runs and drops B to 0 and C to 1, then B runs and
            // drops C to 0. Nodes on a cycle never reach 0 and never run.
            var waiting = graph.nodes.ToDictionary(n => n, n => graph.edges.Count(e => e.inputNode == n && e.outputNode != null));
            var ready = new System.Collections.Generic.Queue<BaseNode>(graph.nodes.Where(n => waiting[n] == 0));
            while (ready.Count > 0)
            {
                var node = ready.Dequeue();
                node.OnProcess();
                foreach (var edge in graph.edges)
                    if (edge.outputNode == node && edge.inputNode != null && waiting.ContainsKey(edge.inputNode) && --waiting[edge.inputNode] == 0)
                        ready.Enqueue(edge.inputNode);
            }
        }
    }
}
