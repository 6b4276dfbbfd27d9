/*
 * Graph node for one scene CraftObject. Processing wraps Reference in a new CraftInstance, records
 * this node as its Source, and puts it on the Entity output, which may feed several inputs. With
 * no Reference the output is null, a state message asks for one, and Process returns false.
 */
using System;
using DORVILIN.Core.Components.Network;
using GraphProcessor;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    /// <summary>Stands in the graph for one scene CraftObject.</summary>
    [Serializable, NodeMenuItem("CraftObject")]
    public class CodeCraftNode : BaseDORVILINNode
    {
        public CraftObject Reference;
        public bool IsPhysics;
        public GhostType Mode = GhostType.Interpolated;
        [Output(allowMultiple = true)] public CraftInstance Entity;

        public string DisplayLabel => Reference == null ? "CraftObject (none)" : Reference.name;
        public override string name => DisplayLabel;
        public override Color color => Color.red;
        public override string EditorNodeTitleIconName => "CodeCraftNode";

        public CraftInstance ResolveEntity() => Reference == null ? null : new CraftInstance(Reference) { Source = this };

        protected override bool Process()
        {
            Entity = ResolveEntity();
            AddStateMessage("Set Reference to a CraftObject in the scene.", Entity == null);
            return Entity != null;
        }
    }
}
