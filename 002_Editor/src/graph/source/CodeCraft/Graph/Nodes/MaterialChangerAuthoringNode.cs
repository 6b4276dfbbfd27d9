/*
 * Node that drives a TableSwitcherAuthoring from a mode flag and two lists, one of materials and
 * one of textures. The lists can be pulled from connected ports as copies. Validation requires a
 * non-empty active list and no empty entries in either list. Matches compares the authoring with
 * the node's values, and CopyTo writes copies into it. Craft adds a MaterialSwitcherCounter in
 * both worlds to the target's entity, sized from the active list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphProcessor;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Authorings;
using DORVILIN.Mechanics.Components.Network;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
	// Configures TableSwitcherAuthoring and adds the networked material switch counter.
	[ Serializable, NodeMenuItem( "Hybrid/Material Changer" ) ]
	public sealed class MaterialChangerAuthoringNode : AuthoringAdapterNode< TableSwitcherAuthoring >
	{
		/// <summary>
		/// True makes Textures the active list; false makes Materials the active list.
		/// </summary>
		public bool SwitchByTexture;
		[ Input( allowMultiple = false ), ShowAsDrawer ]
		public Material[] Materials = Array.Empty<Material>();
		[ Input( allowMultiple = false ), ShowAsDrawer ]
		public Texture2D[] Textures = Array.Empty<Texture2D>();
		[ CustomPortInput( nameof( Materials ), typeof( Material[] ), allowMultiple = true ) ]
		public void PullMaterials( List< SerializableEdge > edges )
		{
			if( edges.Count == 0 ) return;
			// Only the first edge's buffer is used, even though several edges are allowed. A
			// buffer that is not a Material array produces an empty list, and cloning keeps later
			// upstream changes out of this node.
			var materials = edges[ 0 ].passThroughBuffer as Material[];
			Materials = materials == null ? Array.Empty< Material >() : ( Material[] )materials.Clone();
		}
		[ CustomPortInput( nameof( Textures ), typeof( Texture2D[] ), allowMultiple = true ) ]
		public void PullTextures( List< SerializableEdge > edges )
		{
			if( edges.Count == 0 ) return;
			var textures = edges[ 0 ].passThroughBuffer as Texture2D[];
			Textures = textures == null ? Array.Empty< Texture2D >() : ( Texture2D[] )textures.Clone();
		}
		protected override bool ValidateSettings()
		{
			// The check applies to the active list only, so SwitchByTexture with no textures fails
			// even when materials are set.
			var mode = SwitchByTexture ? ( Array )Textures : Materials;
			if( mode == null || mode.Length == 0 || mode.Cast< UnityEngine.Object >().Any( item => item == null ) )
				return Fail( "Select at least one valid material or texture for the active mode." );
			// The inactive list is checked too, but only for empty entries; it may itself be
			// empty.
			if( ( Materials?.Any( item => item == null ) ?? false )
				|| ( Textures?.Any( item => item == null ) ?? false ) )
				return Fail( "Material and texture lists must not contain empty entries." );
			return true;
		}
		/// <summary>
		/// A null array on the authoring never matches. Arrays are compared element by element in
		/// order, so reordering counts as a difference.
		/// </summary>
		protected override bool Matches( TableSwitcherAuthoring authoring )
			=> authoring.switchByTex == SwitchByTexture &&
				authoring.materials != null &&
				authoring.materials.SequenceEqual( Materials ?? Array.Empty< Material >() ) &&
				authoring.texSwitches != null &&
				authoring.texSwitches.SequenceEqual( Textures ?? Array.Empty< Texture2D >() );
		protected override void CopyTo( TableSwitcherAuthoring authoring )
		{
			// The authoring gets its own arrays, so later edits on the node do not reach it.
			authoring.materials = Materials == null ? Array.Empty< Material >() : ( Material[] )Materials.Clone();
			authoring.texSwitches = Textures == null ? Array.Empty< Texture2D >() : ( Texture2D[] )Textures.Clone();
			authoring.switchByTex = SwitchByTexture;
		}
		protected override void Craft( GraphBaker baker )
		{
			var entity = baker.GetEntity( Target.InstanceID );
			var ctx = new ActionOverrideEvent( ActionType.Initialization, 0, Target.InstanceID );
			baker.AddComponent<MaterialSwitcherCounter>( entity, in ctx, new()
			{
				maxCount = SwitchByTexture ? ( uint )Textures.Length : ( uint )Materials.Length
			}, DORVILINComponentWorld.Both );
		}
	}
}
