/*
 * Points to another node of the same graph through its stored GUID and outputs that node's
 * resolved entity. Original looks the GUID up in the graph's GUID map and yields null if the GUID
 * is empty, absent or not a CodeCraftNode, in which case the title reads as missing.
 */
using GraphProcessor;
using System;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    [Serializable]
    public sealed class CraftObjectRefNode : BaseDORVILINNode
    {
        [SerializeField, HideInInspector] public string OriginalGUID;
        [Output(allowMultiple = true)] public CraftInstance Entity;


        public override Color color => Color.red;
        public override string name { 
            get {
                if (Original == null) return "CraftObject (missing)";
                return Original.DisplayLabel;
            }
        }
        public override string EditorNodeTitleIconName => "CodeCraftNode";
        public CodeCraftNode Original
        {
            get
            {
                if (graph == null || String.IsNullOrEmpty(OriginalGUID)) return null;
                return graph.nodesPerGUID.TryGetValue(OriginalGUID, out var n) ? n as CodeCraftNode : null;
            }
        }
        protected override bool Process()
        {
            var original = Original;
            // The two state messages exclude each other: the first covers a missing node, the
            // second a node whose ResolveEntity returned null, and each is removed once its
            // condition stops holding.
            AddStateMessage("The referenced CraftObject node is missing from this graph.", original == null);
            Entity = original?.ResolveEntity();
            AddStateMessage("The referenced CraftObject node has no valid Reference.", original != null && Entity == null);
            return Entity != null;
        }
    }
}
