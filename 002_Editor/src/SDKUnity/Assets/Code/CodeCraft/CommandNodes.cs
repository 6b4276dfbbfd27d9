/*
 * Event nodes that turn a connected craft instance into the first execution link of a command
 * sequence. When processed, each node checks that Source has a nonzero instance ID. It then
 * outputs a ConditionalLink whose ActionOverrideEvent carries its event type, action index 0 and
 * that ID, or outputs default and shows an error. The raycast node exposes one Exec port per
 * click, and each port's link carries its click index. During baking, the raycast node's Prepare
 * adds raycast components to the source entity in the server world.
 */
using System.Collections.Generic;
using DORVILIN.Core.Components;
using GraphProcessor;
using Unity.Collections;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    public abstract class CommandEventNode : BaseDORVILINNode
    {
        [Input]
        public CraftInstance Source;
        [Output(allowMultiple = false)] public ConditionalLink Exec;

        public abstract ActionType EventType { get; }
        public override Color color => Color.yellow;

        protected override bool Process()
        {
            // A null Source and an instance ID of 0 both count as not connected.
            bool ready = Source != null && Source.InstanceID != 0;
            AddStateMessage("Connect Source to CraftObject.", !ready, NodeMessageType.Error, NodeMessageImportance.High);
            // Resetting to default when not ready keeps an earlier run's link from remaining on
            // Exec.
            Exec = ready ? new ConditionalLink { OverrideEvent = new ActionOverrideEvent(EventType, 0, Source.InstanceID) } : default;
            return ready;
        }

        /// <summary>
        /// Does nothing by default; CommandGraphCompiler.Compile calls it once for each distinct
        /// event node that starts a sequence, before any command emits.
        /// </summary>
        internal virtual void Prepare(GraphBaker baker)
        {
        }
    }

    [System.Serializable, NodeMenuItem("Events/Initialization")]
    public sealed class InitializationEventNode : CommandEventNode { public override ActionType EventType => ActionType.Initialization; }

    [System.Serializable, NodeMenuItem("Events/OnStart")]
    public sealed class StartEventNode : CommandEventNode { public override ActionType EventType => ActionType.OnStart; }

    [System.Serializable, NodeMenuItem("Events/Raycast")]
    public sealed class RaycastEventNode : CommandEventNode, IPlusMinusButtonNode
    {
        /// <summary>
        /// Number of Click ports; the minus button keeps it at least 1 and the plus button stops at
        /// uint.MaxValue.
        /// </summary>
        [SerializeField, HideInInspector] uint countClick = 1;
        public uint ClickCount => countClick;
        public override ActionType EventType => ActionType.Raycast;
        public void OnClickPlusButton() { if (countClick < uint.MaxValue) countClick++; }
        public void OnClickMinusButton() { if (countClick > 1) countClick--; }

        [CustomPortBehavior("Exec")]
        public IEnumerable<PortData> ClickPorts(List<SerializableEdge> edges)
        {
            // The first port keeps a null identifier so it stays the plain Exec port; later ports
            // use their index, e.g. countClick 3 gives "Click 1" (null), "Click 2" ("1"), "Click
            // 3" ("2").
            for (uint i = 0; i < countClick; i++)
                yield return new PortData
                {
                    displayName = "Click " + (i + 1),
                    displayType = typeof(ConditionalLink),
                    identifier = i == 0 ? null : i.ToString(),
                    acceptMultipleEdges = false
                };
        }

        [CustomPortOutput("Exec", typeof(ConditionalLink))]
        public void PushClicks(List<SerializableEdge> edges)
        {
            foreach (var edge in edges)
            {
                string identifier = edge.outputPort.portData.identifier;
                // Reverses the naming in ClickPorts: a null or empty identifier is click 0 and "2"
                // is click 2, and that number becomes the event's ActionIndex.
                uint click = string.IsNullOrEmpty(identifier) ? 0 : uint.Parse(identifier);
                // Source?.InstanceID ?? 0 lets links be pushed even when Source is not connected.
                edge.passThroughBuffer = new ConditionalLink { OverrideEvent = new ActionOverrideEvent(ActionType.Raycast, click, Source?.InstanceID ?? 0) };
            }
        }

        protected override bool Process()
        {
            if (!base.Process()) return false;
            // Physics is added only when the instance has a craft object, using Unity's object
            // truth test.
            if (Source.CraftObj) Source.CraftObj.AddPhysics();
            return true;
        }

        internal override void Prepare(GraphBaker baker)
        {
            var entity = baker.GetEntity(Source.InstanceID);
            // The setup components are keyed to OnStart with index 0, not to the Raycast event
            // itself.
            var setup = new ActionOverrideEvent(ActionType.OnStart, 0, Source.InstanceID);
            baker.AddComponent<RaycastData>(entity, setup, DORVILINComponentWorld.Server);
            // RaycastData is added and then left disabled on the server.
            baker.SetEnabled<RaycastData>(entity, setup, false, DORVILINComponentWorld.Server);
            // The configured click count is copied into the runtime RayInteractable.
            baker.AddComponent(entity, setup, new RayInteractable { CountClick = countClick }, DORVILINComponentWorld.Server);
            baker.AddComponent(entity, setup, new ObjectIdentity(Source.InstanceID), DORVILINComponentWorld.Server);
        }
    }
}
