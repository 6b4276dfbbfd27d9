namespace DORVILIN.Relay.Bootstrap
{
    // Why entering a room failed; EnterErrorLocalizationService maps each to the dialog's texts.
    public enum EnterErrorType
    {
        Unknown,
        InternalRoomLoadError,
        UnpackFailed,
        DownloadFailed,
        RelayConnectionFailed,
        ProjectMetadataNotFound,
        NoDownloadUrl,
        JoinCodeNotFound,
        InvalidJoinRequest,
        CacheCorrupted
    }
}
