using System.Collections.Generic;
using HarmonyLib;

namespace FensaVio.HarmonyPatches
{
    /// <summary>
    /// What the leaderboard's scores table shows about the player: the player's id (set by the
    /// controller when it wakes) and the player's own pp per leaderboard id, taken from the player's
    /// row each time the table shows a leaderboard.
    /// </summary>
    [HarmonyPatch(typeof(ScoresTable), nameof(ScoresTable.ShowScores))]
    internal static class ScoresTableShowScores
    {
        internal static string userId = "";
        internal static readonly Dictionary<string, float> playersPP = new Dictionary<string, float>();

        private static void Postfix(string leaderboardId, IReadOnlyList<ScoresTable.Score> scores)
        {
            foreach (ScoresTable.Score score in scores)
            {
                if (score.playerId == userId)
                {
                    playersPP[leaderboardId] = score.pp;
                }
            }
        }
    }
}
