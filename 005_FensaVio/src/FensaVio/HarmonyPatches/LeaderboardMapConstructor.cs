using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace FensaVio.HarmonyPatches
{
    /// <summary>
    /// Takes the ranked flag and stars of each leaderboard map the ScoreSaber add-on builds for the level
    /// chosen in the menu. The add-on is found by name; without it nothing is patched.
    /// </summary>
    [HarmonyPatch]
    internal static class LeaderboardMapConstructor
    {
        /// <summary>
        /// ScoreSaber's ranked flag and stars per map key ("hash,difficulty,characteristic").
        /// </summary>
        internal static readonly Dictionary<string, (bool, float)> cache = new Dictionary<string, (bool, float)>();

        private static Type LeaderboardMap => AccessTools.TypeByName("ScoreSaber.LeaderboardMap");

        private static bool Prepare() => LeaderboardMap != null;

        private static MethodBase TargetMethod() => AccessTools.FirstConstructor(LeaderboardMap, c => !c.IsStatic);

        private static void Postfix(string songHash, string difficulty, string gameMode, bool ranked, float stars)
        {
            cache[songHash + "," + difficulty.ToLower() + "," + gameMode.ToLower()] = (ranked, stars);
        }
    }
}
