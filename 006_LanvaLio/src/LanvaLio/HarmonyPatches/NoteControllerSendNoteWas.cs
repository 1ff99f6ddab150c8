/*
 * Prefixes on NoteController's cut and miss event senders. On a cut, an initialized SpawnManager
 * updates the song time of a game or burst slider note, or of a bomb for any other type, and an
 * initialized ReplayRecorder records cuts of game and burst slider notes with their cut info. On a
 * miss, the event is dropped while rewinding; otherwise SpawnManager resets the note or bomb song
 * time and the original runs.
 */
using HarmonyLib;
using PelviVik;

namespace LanvaLio.HarmonyPatches
{
    [HarmonyPatch(typeof(NoteController), nameof(NoteController.SendNoteWasCutEvent))]
    internal class NoteControllerSendNoteWasCutEvent
    {
        private static void Prefix(NoteController __instance, in NoteCutInfo noteCutInfo)
        {
            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                if (__instance is GameNoteController || __instance is BurstSliderGameNoteController)
                {
                    MonoBehaviourSingleton<SpawnManager>.instance.UpdateNoteSongTime(__instance);
                }
                else
                {
                    // Every note type other than game and burst slider notes takes this bomb path.
                    MonoBehaviourSingleton<SpawnManager>.instance.UpdateBombSongTime(__instance);
                }
            }

            if (MonoBehaviourSingleton<ReplayRecorder>.instance.IsInitialized)
            {
                if (__instance is GameNoteController || __instance is BurstSliderGameNoteController)
                {
                    MonoBehaviourSingleton<ReplayRecorder>.instance.RecordNoteCut(__instance, noteCutInfo);
                }
            }
        }
    }

    [HarmonyPatch(typeof(NoteController), nameof(NoteController.SendNoteWasMissedEvent))]
    internal class NoteControllerSendNoteWasMissedEvent
    {
        private static bool Prefix(NoteController __instance)
        {
            // Returning false skips the original, so no miss event fires and SpawnManager is left
            // untouched during a rewind.
            if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinding) return false;

            if (MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized)
            {
                if (__instance is GameNoteController || __instance is BurstSliderGameNoteController)
                {
                    MonoBehaviourSingleton<SpawnManager>.instance.ResetNoteSongTime(__instance);
                }
                else
                {
                    MonoBehaviourSingleton<SpawnManager>.instance.ResetBombSongTime(__instance);
                }
            }

            return true;
        }
    }
}
