/*
 * After FillLevelCompletionResults builds a result, its level end action is copied into
 * lastLevelEndAction, so other code can read how the last level ended.
 */
using HarmonyLib;

#pragma warning disable IDE1006

namespace RalnoTor.HarmonyPatches
{
    [HarmonyPatch(typeof(PrepareLevelCompletionResults), nameof(PrepareLevelCompletionResults.FillLevelCompletionResults))]
    class PrepareLevelCompletionResultsFillLevelCompletionResults
    {
        internal static LevelCompletionResults.LevelEndAction lastLevelEndAction;

        static void Postfix(ref LevelCompletionResults __result)
        {
            lastLevelEndAction = __result.levelEndAction;
        }
    }
}
