/*
 * Common node base: messages are cleared when the node's view initializes, and AddStateMessage
 * adds the message while state is true and calls RemoveMessageContains with it when state is
 * false.
 */
using GraphProcessor;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    #region ReferenceNode Base
    public abstract class BaseDORVILINNode : BaseNode {
        public virtual string EditorNodeTitleIconName => "";

        public override void OnViewInitialized() => ClearMessages();
        protected void AddStateMessage(string message, bool state, NodeMessageType messageType = NodeMessageType.Error, NodeMessageImportance importance= NodeMessageImportance.High)
        {
            if (state) AddMessage(message, messageType, importance); else RemoveMessageContains(message);
        }

    }
    #endregion
}
