namespace BeatSaberPlus_Multiplayer.Providers
{
    /// <summary>
    /// Saber models for the other players' avatars: the game's own, nothing to load.
    /// </summary>
    internal static class SaberModelProvider
    {
        internal static void Init()
        {
        }
    }
}
