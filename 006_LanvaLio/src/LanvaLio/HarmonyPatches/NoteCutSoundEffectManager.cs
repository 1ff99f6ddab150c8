/*
 * Four parameterless prefixes that skip their original while RewinderManager reports rewinding:
 * note spawn and note cut handling in NoteCutSoundEffectManager, BeatEffectSpawner's jump start
 * handling, and SaberManager.Update. Outside rewinding they return true and the game behaves as
 * before.
 */
using HarmonyLib;
using PelviVik;

namespace LanvaLio.HarmonyPatches
{
    [HarmonyPatch(typeof(NoteCutSoundEffectManager), nameof(NoteCutSoundEffectManager.HandleNoteWasSpawned))]
    internal class NoteCutSoundEffectManagerHandleNoteWasSpawned
    {
        /// <summary>
        /// Harmony accepts a prefix with no parameters when it needs nothing from the call.
        /// </summary>
        private static bool Prefix()
        {
            if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinding) return false;

            return true;
        }
    }

    [HarmonyPatch(typeof(NoteCutSoundEffectManager), nameof(NoteCutSoundEffectManager.HandleNoteWasCut))]
    internal class NoteCutSoundEffectManagerHandleNoteWasCut
    {
        private static bool Prefix()
        {
            if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinding) return false;

            return true;
        }
    }

    [HarmonyPatch(typeof(BeatEffectSpawner), nameof(BeatEffectSpawner.HandleNoteDidStartJump))]
    internal class BeatEffectSpawnerHandleNoteDidStartJump
    {
        private static bool Prefix()
        {
            if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinding) return false;

            return true;
        }
    }

    [HarmonyPatch(typeof(SaberManager), nameof(SaberManager.Update))]
    internal class SaberManagerUpdate
    {
        /// <summary>
        /// Skips the saber manager's per-frame update for every frame spent rewinding.
        /// </summary>
        private static bool Prefix()
        {
            if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinding) return false;

            return true;
        }
    }
}
