/*
 * One-byte authentication method choice; only a default method is defined.
 */
namespace BeatSaberPlus_Multiplayer.Network.Types {
    internal enum EAuthMethod : byte {
        Default
    }
}
