namespace FensaVio
{
    internal static class PluginConfig2
    {
        /// <summary>
        /// Must be true before the BeatLeader cache is looked up; nothing in this version sets it.
        /// </summary>
        internal static bool wtlIXtUubZCCzWNip87EEfwjFtRIQjLKzaoVll3cSwAi;
    }
}
