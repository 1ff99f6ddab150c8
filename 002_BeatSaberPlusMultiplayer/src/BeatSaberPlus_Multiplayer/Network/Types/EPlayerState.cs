/*
 * One-byte per-player progress from loading a map through finishing play.
 */
namespace BeatSaberPlus_Multiplayer.Network.Types {
    internal enum EPlayerState : byte {
        None,
        Loading,
        Downloading,
        DownloadingError,
        MissingMods,
        MapReady,
        Playing,
        Finished
    }
}
