namespace FensaVio
{
    /// <summary>
    /// Work the controller does once when it wakes: the BeatLeader cache is looked up by reflection,
    /// so the rating lookups know whether it is there.
    /// </summary>
    internal static class StartupHelper
    {
        internal static void Initialize()
        {
            BeatLeaderHelper.Initialize();
        }
    }
}
