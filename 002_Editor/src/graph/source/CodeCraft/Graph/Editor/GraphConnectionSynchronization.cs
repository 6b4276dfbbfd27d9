/*
 * Checks that a graph's GUID lookup and edge references match its current node list, and rebuilds
 * them only when something is stale. A null node, an empty GUID or a duplicate GUID fails at once
 * without changing anything. When a rebuild is needed, the node lookup is refilled, each edge is
 * re-resolved from its serialized GUIDs, and unresolved edges are reported but kept. The graph is
 * deserialized again only if every edge resolved.
 */
using System.Collections.Generic;
using System.Linq;
using GraphProcessor;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
	// Repairs stale node lookups and edge references before the graph is used.
	internal static class GraphConnectionSynchronization
	{
		public static bool EnsureCurrent( BaseGraph graph )
		{
			var nodesByGuid = new Dictionary<string, BaseNode>( System.StringComparer.Ordinal );
			// A count mismatch alone marks the graph stale, for example five cached entries for
			// four nodes.
			bool dirty = graph.nodesPerGUID.Count != graph.nodes.Count;
			foreach( var node in graph.nodes )
			{
				if( node == null || string.IsNullOrEmpty( node.GUID ) || !nodesByGuid.TryAdd( node.GUID, node ) )
					return Fail( graph, null, "Graph contains a missing node or duplicate node GUID." );
				// The reference check catches a cache entry that still points to an older instance
				// with the same GUID.
				dirty |= !graph.nodesPerGUID.TryGetValue( node.GUID, out var cached ) || !ReferenceEquals( cached, node );
			}

			foreach( var edge in graph.edges )
			{
				if( edge == null ) return Fail( graph, null, "Graph contains a missing edge." );
				// An edge is stale when an endpoint is not the registered instance, a port is
				// missing, a port differs from the one looked up by field name and identifier, or
				// a port's edge list lacks this edge.
				dirty |= !IsCurrent( nodesByGuid, edge.inputNode ) || !IsCurrent( nodesByGuid, edge.outputNode ) ||
					edge.inputPort == null || edge.outputPort == null ||
					!ReferenceEquals( edge.inputPort, edge.inputNode?.GetPort( edge.inputFieldName, edge.inputPortIdentifier ) ) ||
					!ReferenceEquals( edge.outputPort, edge.outputNode?.GetPort( edge.outputFieldName, edge.outputPortIdentifier ) ) ||
					!edge.inputPort.GetEdges().Contains( edge ) || !edge.outputPort.GetEdges().Contains( edge );
			}
			if( !dirty ) return true;

			graph.nodesPerGUID.Clear();
			foreach( var node in graph.nodes )
			{
				graph.nodesPerGUID.Add( node.GUID, node );
				// Only nodes with no ports at all are initialized here; nodes that already have
				// ports keep them.
				if( node.inputPorts.Count == 0 && node.outputPorts.Count == 0 ) node.Initialize( graph );
			}

			bool valid = true;
			foreach( var edge in graph.edges )
			{
				// Serialized edge data is refreshed from live references only when both endpoint
				// GUIDs are known; otherwise the stored serialized data is used as it is.
				if( edge.inputNode?.GUID != null && nodesByGuid.ContainsKey( edge.inputNode.GUID ) &&
					edge.outputNode?.GUID != null && nodesByGuid.ContainsKey( edge.outputNode.GUID ) ) edge.OnBeforeSerialize();
				// Clearing every reference makes Deserialize resolve the edge purely from its
				// serialized fields.
				edge.inputNode = null;
				edge.outputNode = null;
				edge.inputPort = null;
				edge.outputPort = null;
				// Rebuild stale runtime references from the serialized node GUIDs;
				// keep the edge as data rather than deleting the connection.
				edge.Deserialize( graph );
				// The loop keeps going after a failure so that every broken edge gets its own
				// message.
				if( !IsCurrent( nodesByGuid, edge.inputNode ) || !IsCurrent( nodesByGuid, edge.outputNode ) ||
					edge.inputPort == null || edge.outputPort == null )
					valid &= Fail( graph, edge, $"Edge {edge.GUID}: node or port is missing ({edge.outputFieldName} -> {edge.inputFieldName}). Connection preserved." );
			}
			if( !valid ) return false;

			// The edge lookup is emptied before graph.Deserialize runs.
			graph.edgesPerGUID.Clear();
			graph.Deserialize();
			return true;
		}
		/// <summary>
		/// Puts the message on the edge's input node, then on its output node, else logs it with
		/// the graph as context. Always returns false so callers can write valid &amp;= Fail(...).
		/// </summary>
		static bool Fail( BaseGraph graph, SerializableEdge edge, string message )
		{
			if( edge?.inputNode is { } input ) input.AddMessage( message, NodeMessageType.Error );
			else if( edge?.outputNode is { } output ) output.AddMessage( message, NodeMessageType.Error );
			else Debug.LogError( message, graph );
			return false;
		}
		/// <summary>
		/// True only when the node is the exact instance registered under its GUID, not merely one
		/// with a matching GUID.
		/// </summary>
		static bool IsCurrent( Dictionary<string, BaseNode> nodes, BaseNode node )
			=> node != null && node.GUID != null && nodes.TryGetValue( node.GUID, out var cached ) && ReferenceEquals( cached, node );
	}
}
