/*
 * Prefixes on the three DespawnInternal overloads of BasicBeatmapObjectManager that tell an
 * initialized SpawnManager when a note, bomb, obstacle or slider leaves play, before the original
 * despawns it. Game notes and burst slider notes go to HandleNoteMissed, bombs to RemoveBomb, and
 * any other note controller type is ignored. None of the prefixes return a value, so the original
 * always runs.
 */
using HarmonyLib;
using PelviVik;

namespace LanvaLio.HarmonyPatches
{
    /// <summary>
    /// DespawnInternal is overloaded, so the parameter-type array picks which overload this prefix
    /// attaches to.
    /// </summary>
    [HarmonyPatch(typeof(BasicBeatmapObjectManager), nameof(BasicBeatmapObjectManager.DespawnInternal), new[] { typeof(NoteController) })]
    internal class BeatmapObjectManagerDespawnInternalNote : BasicBeatmapObjectManager
    {
        private static void Prefix(NoteController noteController)
        {
            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                if (noteController is GameNoteController || noteController is BurstSliderGameNoteController)
                {
                    MonoBehaviourSingleton<SpawnManager>.instance.HandleNoteMissed(noteController);
                }
                else if (noteController is BombNoteController)
                {
                    MonoBehaviourSingleton<SpawnManager>.instance.RemoveBomb(noteController);
                }
            }
        }
    }

    [HarmonyPatch(typeof(BasicBeatmapObjectManager), nameof(BasicBeatmapObjectManager.DespawnInternal), new[] { typeof(ObstacleController) })]
    internal class BasicBeatmapObjectManagerDespawnInternalObstacle : BasicBeatmapObjectManager
    {
        private static void Prefix(ObstacleController obstacleController)
        {
            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                MonoBehaviourSingleton<SpawnManager>.instance.RemoveObstacle(obstacleController);
            }
        }
    }

    [HarmonyPatch(typeof(BasicBeatmapObjectManager), nameof(BasicBeatmapObjectManager.DespawnInternal), new[] { typeof(SliderController) })]
    internal class BasicBeatmapObjectManagerDespawnInternalSlider : BasicBeatmapObjectManager
    {
        // Harmony binds this parameter by name, so it has to match the original's parameter name.
        private static void Prefix(SliderController sliderNoteController)
        {
            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                MonoBehaviourSingleton<SpawnManager>.instance.RemoveSlider(sliderNoteController);
            }
        }
    }
}
