namespace BeatSaberPlus_Multiplayer
{
    /// <summary>
    /// Logger instance holder
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        internal static CP_SDK.Logging.ILogger Instance;
    }
}
