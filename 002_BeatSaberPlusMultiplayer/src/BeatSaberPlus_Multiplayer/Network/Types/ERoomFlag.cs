using System;

namespace BeatSaberPlus_Multiplayer.Network.Types {
    /// <summary>
    /// Bit values are wire-visible and must match the server. The gap between 64 and 1024 is
    /// reserved.
    /// </summary>
    [Flags]
    internal enum ERoomFlag : uint {
        None = 0,
        Private = 1,
        Democracy = 2,
        FreeModifiers = 4,
        IKEnabled = 8,
        SpecialFeatures = 16,
        BattleSaber = 32,
        ForceHideSpectatingAvatars = 64,
        ForceDisableInGameRank = 1024,
        ForceDisableArenaMode = 2048,
        ForceDisableHostChat = 4096,
        ShowHealthWarning = 32768,

        /// <summary>
        /// Groups the flags treated as special features; currently only SpecialFeatures.
        /// </summary>
        MASK_SPECIAL = SpecialFeatures,
    }
}
