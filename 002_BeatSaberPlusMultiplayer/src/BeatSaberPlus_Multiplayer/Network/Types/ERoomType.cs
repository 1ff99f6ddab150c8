/*
 * One-byte room category: normal, tournament, FitBeat or debug.
 */
namespace BeatSaberPlus_Multiplayer.Network.Types {
    internal enum ERoomType : byte {
        Normal,
        Tournament,
        FitBeat,
        Debug
    }
}
