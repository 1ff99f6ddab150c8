namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// Connection status of the NetworkManager; never sent on the wire.
    /// </summary>
    internal enum ENetworkStatus
    {
        Disconnected,
        Connecting,
        Connected,
        FailedToConnect,
        Authing,
        Authed,
        InRoom
    }
}
