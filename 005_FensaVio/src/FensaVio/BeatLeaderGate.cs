namespace FensaVio
{
    internal static class BeatLeaderGate
    {
        /// <summary>
        /// Must be true before the BeatLeader cache is looked up; nothing in this version sets it.
        /// </summary>
        internal static bool isOpen;
    }
}
