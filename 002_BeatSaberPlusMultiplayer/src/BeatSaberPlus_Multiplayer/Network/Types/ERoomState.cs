/*
 * One-byte room phase, moving from song selection through play to results.
 */
namespace BeatSaberPlus_Multiplayer.Network.Types {
    internal enum ERoomState : byte {
        None,
        SelectingSong,
        WarmingUp,
        Playing,
        Results
    }
}
