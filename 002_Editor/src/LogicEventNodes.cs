/*
 * Gathers cursor event nodes whose Exec port has edges and validates each one. It then groups
 * their rules by source instance id. When every node passes and a baker is given, each source
 * entity gets one buffer of rules under an Initialization override event for both worlds. A null
 * baker performs validation only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphProcessor;
using DORVILIN.Core.Components;

namespace DORVILIN.CodeCraft
{
    internal static class CursorTriggerCompiler
    {
        public static bool IsCursorEvent(ActionType type) =>
            type is ActionType.OnCursorEnter or ActionType.OnCursorStay or ActionType.OnCursorExit;

        public static bool Compile(BaseGraph graph, GraphBaker baker)
        {
            var rulesBySource = new Dictionary<int, List<CursorTriggerRule>>();
            // One entry per source, event type and mode; a second node with the same triple is an
            // error.
            var overrides = new HashSet<(int Source, ActionType Type, CursorTriggerMode Mode)>();
            bool result = true;

            foreach (var action in graph.nodes.OfType<CursorEventNode>())
            {
                if (action.GetPort(nameof(action.Exec), null).GetEdges().Count == 0) continue;
                // !(Distance > 0f) also rejects NaN, which Distance <= 0f would miss.
                if (action.Source == null || action.Source.InstanceID == 0 || !(action.Distance > 0f))
                    result &= Fail(action, "Cursor event requires a Source and a positive Distance.");
                else
                {
                    int source = action.Source.InstanceID;
                    // The duplicate's rule is still collected, but the false result stops baking
                    // below.
                    if (!overrides.Add((source, action.EventType, action.Mode)))
                        result &= Fail(action, "Use one cursor event of each kind and mode per source.");
                    if (!rulesBySource.TryGetValue(source, out var rules))
                        rulesBySource.Add(source, rules = new List<CursorTriggerRule>());
                    rules.Add(new CursorTriggerRule
                    {
                        Event = action.EventType,
                        Mode = action.Mode,
                        SourceInstanceId = source,
                        Distance = action.Distance,
                    });
                }
            }

            if (!result || baker == null) return result;
            foreach (var pair in rulesBySource)
            {
                var action = new ActionOverrideEvent(ActionType.Initialization, 0, pair.Key);
                // Sorting by Event, then Mode, makes the buffer order independent of node order.
                // For example, an Exit/Client rule and an Enter/Client rule are stored with Enter
                // first, assuming Enter precedes Exit in the ActionType enum.
                baker.AddBuffer(baker.GetEntity(pair.Key), action, pair.Value.OrderBy(rule => rule.Event)
                    .ThenBy(rule => rule.Mode).ToArray(), DORVILINComponentWorld.Both);
            }
            return true;
        }

        private static bool Fail(BaseNode node, string message)
        {
            node.AddMessage(message, NodeMessageType.Error);
            return false;
        }
    }
}
