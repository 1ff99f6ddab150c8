/*
 * Harmony prefixes on BeatmapObjectManager's AddSpawned methods that remember the last note,
 * obstacle and slider controller added. Once SpawnManager is initialized, they pass each spawn,
 * with its spawn data and rotation, on to it. Each class has a one-shot flag that skips passing on
 * exactly one spawn and then clears itself. The prefixes return void, so the original method runs
 * every time.
 */
using HarmonyLib;
using PelviVik;

namespace LanvaLio.HarmonyPatches
{
    [HarmonyPatch(typeof(BeatmapObjectManager), nameof(BeatmapObjectManager.AddSpawnedNoteController))]
    internal class BeatmapObjectManagerAddSpawnedNoteController
    {
        internal static NoteController lastAdded;
        /// <summary>
        /// Cleared only in Prefix; while set, the next spawn is not handed to SpawnManager.
        /// </summary>
        internal static bool oneTimeDisableSpawnManager;

        private static void Prefix(NoteController noteController, BeatmapObjectSpawnMovementData.NoteSpawnData noteSpawnData, float rotation)
        {
            // A null controller leaves the previous lastAdded in place.
            if (noteController != null) lastAdded = noteController;

            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                // Checked only while SpawnManager is initialized, so a flag set before then stays
                // set and skips the first spawn after it.
                if (oneTimeDisableSpawnManager)
                {
                    oneTimeDisableSpawnManager = false;
                    return;
                }

                MonoBehaviourSingleton<SpawnManager>.instance.AddNote(noteController, noteSpawnData, rotation, false);
            }
        }
    }

    [HarmonyPatch(typeof(BeatmapObjectManager), nameof(BeatmapObjectManager.AddSpawnedObstacleController))]
    internal class BeatmapObjectManagerAddSpawnedObstacleController
    {
        internal static ObstacleController lastAdded;
        internal static bool oneTimeDisabler;

        /// <summary>
        /// Same pattern as the note prefix, for obstacles.
        /// </summary>
        private static void Prefix(ObstacleController obstacleController, BeatmapObjectSpawnMovementData.ObstacleSpawnData obstacleSpawnData, float rotation)
        {
            if (obstacleController != null) lastAdded = obstacleController;

            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                if (oneTimeDisabler)
                {
                    oneTimeDisabler = false;
                    return;
                }

                MonoBehaviourSingleton<SpawnManager>.instance.AddObstacle(obstacleController, obstacleSpawnData, rotation);
            }
        }
    }

    [HarmonyPatch(typeof(BeatmapObjectManager), nameof(BeatmapObjectManager.AddSpawnedSliderController))]
    internal class BeatmapObjectManagerAddSpawnedSliderController
    {
        internal static SliderController lastAdded;
        internal static bool oneTimeDisabler;

        /// <summary>
        /// Same pattern as the note prefix, for sliders.
        /// </summary>
        private static void Prefix(SliderController sliderController, BeatmapObjectSpawnMovementData.SliderSpawnData sliderSpawnData, float rotation)
        {
            if (sliderController != null) lastAdded = sliderController;

            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                if (oneTimeDisabler)
                {
                    oneTimeDisabler = false;
                    return;
                }

                MonoBehaviourSingleton<SpawnManager>.instance.AddSlider(sliderController, sliderSpawnData, rotation);
            }
        }
    }
}
