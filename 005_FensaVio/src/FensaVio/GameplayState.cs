using HarmonyLib;

namespace FensaVio
{
    /// <summary>
    /// The modifiers of the level being started, taken as the game sets the level up (patched by
    /// FeatureManager.Initialize).
    /// </summary>
    [HarmonyPatch(typeof(StandardLevelScenesTransitionSetupDataSO), nameof(StandardLevelScenesTransitionSetupDataSO.Init))]
    internal static class GameplayState
    {
        internal static GameplayModifiers gameplayModifiers;

        private static void Postfix(GameplayModifiers gameplayModifiers)
        {
            GameplayState.gameplayModifiers = gameplayModifiers;
        }
    }
}
