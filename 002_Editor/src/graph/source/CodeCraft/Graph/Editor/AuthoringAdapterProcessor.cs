/*
 * Validates every connected authoring adapter node in a graph and, when a baker is given, has each
 * valid adapter craft its commands. Process walks the nodes once, writing errors onto the failing
 * nodes and continuing so every problem is reported. A target outside the linked scene, or a
 * target and authoring type pair already claimed, fails. Crafting starts only after the walk, and
 * only if nothing failed.
 */
using System.Collections.Generic;
using GraphProcessor;
using DORVILIN.Mechanics.Authorings;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
	// Adapters configure scene authoring components at edit time. At bake time every
	// connected adapter must already be applied and saved before commands are crafted.
	internal static class GraphAuthoringAdapters
	{
		public static bool Process( BaseGraph graph, GraphBaker baker )
		{
			var unsaved = new List<AuthoringAdapterNode>();
			var adapters = new List<AuthoringAdapterNode>();
			var claimed = new HashSet<(GameObject Target, System.Type Type)>();
			bool valid = true;
			foreach( var graphNode in graph.nodes )
			{
				if( graphNode is not AuthoringAdapterNode adapter || !graphNode.IsConnected ) continue;
				// An adapter that fails its own validation is skipped entirely, so it claims
				// nothing and registers no dependencies.
				if( !adapter.ValidateAdapter() ) { valid = false; continue; }
				if( graph.linkedSceneObject != null && adapter.TargetObject.scene != graph.linkedSceneObject.gameObject.scene )
					valid &= Fail( adapter, "Authoring target must belong to the scenario scene." );
				// The set key is the target object plus the authoring type, so two nodes on one
				// object are allowed only if they configure different authoring types.
				if( !claimed.Add((adapter.TargetObject, adapter.AuthoringType)) )
					valid &= Fail( adapter, "Multiple graph nodes configure the same authoring." );
				adapter.RegisterDependencies( baker?.Baker );
				adapters.Add( adapter );
				if( adapter.IsApplied ) continue;
				if( baker != null ) valid &= Fail( adapter, "Authoring settings are not applied. Run Show Processor / Play and save the scene before baking." );
				unsaved.Add( adapter );
			}
			// Returning here means no adapter crafts anything when any single adapter failed.
			if( !valid ) return false;
			if( baker == null )
				return unsaved.Count == 0 || Fail( unsaved[ 0 ], "Authoring adapters cannot modify runtime objects." );
			foreach( var adapter in adapters ) adapter.CraftCommands( baker );
			return true;
		}
		static bool Fail( AuthoringAdapterNode node, string message )
		{
			node.AddMessage( message, NodeMessageType.Error );
			return false;
		}
	}
}
