/*
 * Declares the payload a graph link carries, the event its commands run on, and small node
 * contracts: components supplied per opcode, a component type, a named component set, and
 * plus/minus button handlers.
 */
using System;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;

namespace DORVILIN.CodeCraft
{
    /// <summary>Execution link between graph nodes: the event its command sequence runs on.</summary>
    [Serializable]
    public struct ConditionalLink
    {
        public ActionOverrideEvent OverrideEvent;
    }

    public interface ICommandComponentSource
    {
        ComponentValue[] GetComponents(GraphOpcode opcode);
    }

    public interface ICommandDataNode
    {
        Type ComponentType { get; }
    }

    public interface ICommandComponentSetNode
    {
        string ComponentSetName { get; }
    }

    public interface IPlusMinusButtonNode
    {
        void OnClickPlusButton();
        void OnClickMinusButton();
    }
}
