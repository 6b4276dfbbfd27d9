/*
 * Base types for graph nodes that check a craft target and the authoring component it holds.
 * Process runs ValidateAdapter and turns any exception into an error message. ValidateAdapter
 * needs a target in a loaded scene and at most one component of AuthoringType. If that component
 * exists it must be enabled, and then the subclass's ValidateSettings decides. The generic
 * subclass ties AuthoringType to T, reports IsApplied through Matches and reads T through the
 * baker. Its Apply always throws.
 */
using System;
using Unity.Entities;
using GraphProcessor;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    /// <summary>Base for graph nodes that copy connected inspector settings onto an existing Authoring component.</summary>
    public abstract class AuthoringAdapterNode : BaseDORVILINNode
    {
        [Input]
        public CraftInstance Target;

        /// <summary>
        /// Null when Target or its craft object is missing; the CraftObj test uses Unity's null
        /// check.
        /// </summary>
        public GameObject TargetObject => Target?.CraftObj == null ? null : Target.CraftObj.gameObject;
        public abstract Type AuthoringType { get; }
        public abstract bool IsApplied { get; }

        protected virtual void Craft(GraphBaker baker) { }
        internal abstract void Apply();
        internal abstract void RegisterDependencies(IBaker baker);
        protected abstract bool ValidateSettings();

        internal void CraftCommands(GraphBaker baker) => Craft(baker);
        internal bool ValidateAdapter()
        {
            // An invalid scene and a scene not yet loaded are both rejected.
            if (TargetObject == null || !TargetObject.scene.IsValid() || !TargetObject.scene.isLoaded)
                return Fail("Connect Target to a CraftObject in a loaded scene.");
            var authorings = TargetObject.GetComponents(AuthoringType);
            if (authorings.Length > 1) return Fail($"Target has multiple {AuthoringType.Name} components.");
            // A missing authoring is allowed here; a present one must be enabled.
            if (authorings.Length == 1 && !((Behaviour)authorings[0]).enabled) return Fail("Enable the target authoring before applying graph settings.");
            return ValidateSettings();
        }

        protected bool Fail(string message)
        {
            AddMessage(message, NodeMessageType.Error, NodeMessageImportance.High);
            return false;
        }

        protected override bool Process()
        {
            try { return ValidateAdapter(); }
            catch (Exception e) { AddMessage(e.Message, NodeMessageType.Error, NodeMessageImportance.High); return false; }
        }
    }

    public abstract class AuthoringAdapterNode<T> : AuthoringAdapterNode where T : MonoBehaviour
    {
        public override Type AuthoringType => typeof(T);
        /// <summary>
        /// A target with no T component counts as not applied, even though validation accepts it.
        /// </summary>
        public override bool IsApplied => TargetObject != null && TargetObject.TryGetComponent<T>(out var authoring) && Matches(authoring);
        protected abstract bool Matches(T authoring);
        protected abstract void CopyTo(T authoring);

        internal override void RegisterDependencies(IBaker baker)
        {
            // Reading T through the baker is how Unity baking records a dependency on it; a null
            // baker is skipped.
            if (baker != null) baker.GetComponent<T>(TargetObject);
        }

        internal override void Apply()
        {
            throw new InvalidOperationException("Authoring adapters can only be applied in the editor.");
        }
    }
}
