namespace DORVILIN.Relay.Bootstrap
{
    // Where RelayFrontend's host or join stands; HostServer and ConnectingPlayer move it along.
    public enum RoomLaunchState
    {
        None,
        FailedToHost_Host,
        InitializeServices_Host,
        SigningIn_Host,
        Allocating_Host,
        GettingJoinCode_Host,
        GetRelayData_Host,
        Ready_Host,
        FailedToConnect_Client,
        GetJoinCodeFromHost_Client,
        WaitForJoin_Client,
        WaitingRelayResponse_Client,
        Success_Client,
        Content_Initialize
    }
}
