namespace DORVILIN.Relay.Bootstrap
{
    // How a room is entered: hosted (public, private, solo) or joined (from the rooms list or by code).
    public enum ServerRequestEnum
    {
        PublicHost,
        PrivateHost,
        SoloFromFile,
        EmbeddedContent,
        HostRelayPublic,
        HostRelayPrivate,
        HostSoloRemote,
        JoinButton,
        JoinCode,
        // A public room is joined from the rooms list, a private one by its code.
        JoinRelayPublic = JoinButton,
        JoinRelayPrivate = JoinCode
    }

    public class RoomServerRequestDTO
    {
        public ServerRequestEnum serverRequestEnum;
        public string joinCode;
        public string projectId;
        public string roomName;
        public string downloadUrl;
        public long filesize;
        public string userName;

        public bool IsJoinViaButton() => serverRequestEnum == ServerRequestEnum.JoinButton;
        public bool IsJoinViaCode() => serverRequestEnum == ServerRequestEnum.JoinCode;
        public bool IsSoloRoom() => serverRequestEnum is ServerRequestEnum.SoloFromFile or ServerRequestEnum.EmbeddedContent or ServerRequestEnum.HostSoloRemote;
        public bool IsPrivateHost() => serverRequestEnum is ServerRequestEnum.PrivateHost or ServerRequestEnum.HostRelayPrivate;
        public bool IsHostingRoom() => !IsJoinViaButton() && !IsJoinViaCode();
    }
}
