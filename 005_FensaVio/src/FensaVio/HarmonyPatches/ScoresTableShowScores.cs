using System.Collections.Generic;

namespace FensaVio.HarmonyPatches
{
    /// <summary>
    /// What the leaderboard's scores table shows about the player: the player's id (set by the
    /// controller when it wakes) and the player's own pp per leaderboard id.
    /// </summary>
    internal static class ScoresTableShowScores
    {
        internal static string userId = "";
        internal static readonly Dictionary<string, float> playersPP = new Dictionary<string, float>();
    }
}
