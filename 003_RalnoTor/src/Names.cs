namespace RalnoTor
{
    /// <summary>
    /// The choices are stored in the config as these strings, so they must not change.
    /// </summary>
    internal static class PlatformName
    {
        internal const string Disabled = "Disabled";
        internal const string EmptyRoom = "EmptyRoom";
        internal const string Akihabara = "Akihabara";
    }

    /// <summary>
    /// Any other menu environment is the name of one of the game's environments.
    /// </summary>
    internal static class EnvironmentName
    {
        internal const string Default = "Default";
        internal const string Legacy = "Legacy";
    }

    /// <summary>
    /// Any other music choice is the path of a music file, relative to the game's folder.
    /// </summary>
    internal static class MusicName
    {
        internal const string Disabled = "Disabled";
        internal const string Default = "Default";
    }
}
