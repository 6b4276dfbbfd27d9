namespace DORVILIN.LocalHub.Connection
{
	// The LAN connection dropdown's choices, in its order.
	public enum ConnectionMode { Host, Server, Client }
}
