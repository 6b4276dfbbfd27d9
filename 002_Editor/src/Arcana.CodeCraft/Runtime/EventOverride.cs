/*
 * Cursor event nodes check that Distance is positive and finite, then call AddPhysics on the
 * source's CraftObject when it exists. They then emit an Exec link whose override event carries
 * the event type, the mode cast to uint and the source's instance id. The three sealed nodes
 * differ only in which cursor event type they report.
 */
using System;
using GraphProcessor;
using DORVILIN.Core.Components;
using UnityEngine;


namespace DORVILIN.CodeCraft
{
    public abstract class CursorEventNode : CommandEventNode
    {
        [Tooltip("Largest distance (metres) from the player's view to the hovered point at which the event fires.")]
        public float Distance = 3f;

        public CursorTriggerMode Mode = CursorTriggerMode.Client;

        protected override bool Process()
        {
            if (!base.Process()) return false;
            // float.IsFinite also rejects NaN and infinities, which a plain positive test would
            // let through for infinity.
            bool validDistance = Distance > 0f && float.IsFinite(Distance);
            AddStateMessage("Distance must be above zero.", !validDistance,
                NodeMessageType.Error);
            if (!validDistance) return false;

            // Unity's bool conversion is false for a null or destroyed CraftObject, so AddPhysics
            // is skipped in those cases.
            if (Source.CraftObj) Source.CraftObj.AddPhysics();
            Exec = new ConditionalLink
            {
                OverrideEvent = new ActionOverrideEvent(EventType, (uint)Mode, Source.InstanceID),
            };
            return true;
        }
    }

    [Serializable, GraphProcessor.NodeMenuItem("Events/Cursor/OnCursorEnter")]
    public sealed class CursorEnterEventNode : CursorEventNode
    {
        public override ActionType EventType => ActionType.OnCursorEnter;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Events/Cursor/OnCursorStay")]
    public sealed class CursorStayEventNode : CursorEventNode
    {
        public override ActionType EventType => ActionType.OnCursorStay;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Events/Cursor/OnCursorExit")]
    public sealed class CursorExitEventNode : CursorEventNode
    {
        public override ActionType EventType => ActionType.OnCursorExit;
    }
}
