namespace FensaVio
{
    /// <summary>
    /// Registers the mod's components with the game. The counters and the controller are created by
    /// name when they are needed, so there is nothing to register ahead of time.
    /// </summary>
    internal static class ComponentRegistry
    {
        internal static void Register()
        {
        }
    }
}
