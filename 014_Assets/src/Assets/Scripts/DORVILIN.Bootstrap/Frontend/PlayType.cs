// How the last room was played (AppState.LastPlayType).
public enum PlayType { OfflineMultiplayer }
