/*
 * Picks, from a list of relay server endpoints, the first whose connection type string equals the
 * requested one, otherwise the default value.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace DORVILIN.Utilities.RelaySupport
{
	public static class RelayUtilities
	{
		public static RelayServerEndpoint GetEndpointForConnectionType(List<RelayServerEndpoint> endpoints, string connectionType)
		{
			return endpoints.FirstOrDefault(endpoint => endpoint.ConnectionType == connectionType);
		}
	}
}
