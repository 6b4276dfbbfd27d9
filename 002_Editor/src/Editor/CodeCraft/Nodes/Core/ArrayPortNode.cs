/*
 * Gathers a user-adjustable number of single-edge inputs into one output array. GetPortsForInputs
 * declares one port per slot, identified by its index as text; Process checks that each port has
 * exactly one edge carrying a T, then PullInputs writes each edge's buffered value into the slot
 * its identifier names. defaultPortCount, changed by the plus and minus buttons, sets both the
 * port count and the output length.
 */
using GraphProcessor;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace DORVILIN.CodeCraft
{
    public class ArrayPortNode<T> : BaseDORVILINNode, IPlusMinusButtonNode
    {
        public static Color ColorArrayPortNode = Color.aliceBlue;
        [Input(name = "In Values")]
        public List<T> inputs;
        protected virtual string displayPortName => "value ";
        public override Color color => ColorArrayPortNode;
        [CustomPortBehavior(nameof(inputs))]
        public IEnumerable<PortData> GetPortsForInputs(List<SerializableEdge> edges)
        {
            // Identifiers "0" to "n-1" are what PullInputs parses back into array indices, so they
            // must stay plain decimal indices.
            for (var i = 0; i < defaultPortCount; i++)
            {
                var portIdentifier = i.ToString();
                yield return new PortData
                {
                    displayName = displayPortName + portIdentifier,
                    displayType = typeof(T),
                    identifier = portIdentifier,
                    acceptMultipleEdges = false,
                };
            }
        }
        public virtual void PullInputs(List<SerializableEdge> inputEdges)
        {
            // Rebuild the values array
            var values = new T[defaultPortCount];
            foreach (var edge in inputEdges)
            {
                if (int.TryParse(edge.inputPortIdentifier, out var index) == false)
                    continue;
                // Skips identifiers beyond the current slot count, such as index 3 when there are
                // three slots.
                if ( index < 0 || index >= values.Length) continue;
                // A value that is not a T leaves its slot at default.
                if (edge.passThroughBuffer is T value)
                {
                    values[index] = value;
                }
            }

            outputs = values;
        }
        protected override bool Process()
        {
            ClearMessages();

            // Pull values off of the edges
            var edges = new List<SerializableEdge>( defaultPortCount);
            for (var i = 0; i < defaultPortCount; i++)
            {
                var port = GetPort("inputs", i.ToString());
                var portEdges = port?.GetEdges();
                // Any missing, extra or wrongly typed connection fails the whole node with an
                // empty output instead of a partial array.
                if (portEdges == null || portEdges.Count != 1 || portEdges[0].passThroughBuffer is not T)
                {
                    outputs = Array.Empty<T>();
                    AddMessage("Connect a value to each array input.", NodeMessageType.Error, NodeMessageImportance.High);
                    return false;
                }
                edges.Add(portEdges[0]);
            }

            PullInputs(edges);
            return true;
        }

        [NonSerialized, Output(name = "Out Values", allowMultiple = true)] public T[] outputs = Array.Empty<T>();
        /// <summary>
        /// Slot count, kept at least 1 by the minus button and serialized so the graph restores the
        /// same ports.
        /// </summary>
        [SerializeField,HideInInspector] private int defaultPortCount = 1;

        #region IPlusMinusButtonNode
        public void OnClickPlusButton()
        {
            if (defaultPortCount >= 0) defaultPortCount++;

        }
        public void OnClickMinusButton()
        {
            if (defaultPortCount > 1) defaultPortCount--;
        }
        #endregion

    }
}
