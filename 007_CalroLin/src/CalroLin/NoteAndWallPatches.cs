/*
 * Harmony patches apply the config to note, bomb and fail sounds; some settings replace the game's
 * value and others scale it. The LateUpdate postfix also scales the pre-cut sound each frame and
 * can turn a missed note into a cut sound by calling NoteWasCut itself.
 */
using HarmonyLib;

namespace CalroLin
{
    [HarmonyPatch(typeof(AudioPitchGainEffect), "StartEffect")]
    internal static class AudioPitchGainEffectStartEffect
    {
        /// <summary>
        /// The fail effect's volume scale is replaced, not multiplied.
        /// </summary>
        private static void Prefix(ref float volumeScale)
        {
            volumeScale = PluginConfig.instance.failAudioEffectVolume;
        }
    }

    [HarmonyPatch(typeof(BombCutSoundEffect), "Init")]
    internal static class BombCutSoundEffectInit
    {
        /// <summary>
        /// Multiplies the game's value: a volume of 0.8 with bombCutVolume 0.5 becomes 0.4.
        /// </summary>
        private static void Prefix(ref float volume)
        {
            volume *= PluginConfig.instance.bombCutVolume;
        }
    }

    [HarmonyPatch(typeof(NoteCutSoundEffect), "Init")]
    internal static class NoteCutSoundEffectInit
    {
        /// <summary>
        /// Runs after Init, so the configured good and bad cut volumes overwrite whatever Init
        /// stored.
        /// </summary>
        private static void Postfix(NoteCutSoundEffect __instance, ref float ____goodCutVolume, ref float ____badCutVolume, NoteController noteController)
        {
            ____goodCutVolume = PluginConfig.instance.goodCutVolume;
            ____badCutVolume = PluginConfig.instance.badCutVolume;
        }
    }

    [HarmonyPatch(typeof(NoteCutSoundEffect), "LateUpdate")]
    internal static class NoteCutSoundEffectLateUpdate
    {
        private static void Postfix
            (
              NoteCutSoundEffect __instance,
              UnityEngine.AudioSource ____audioSource,
              bool ____noteWasCut,
              float ____pitch,
              float ____aheadTime,
              float ____noteMissedTimeOffset,
              NoteController ____noteController
            )
        {
            if (!____noteWasCut)
            {
                // Runs every frame while the note is uncut, scaling the volume the original
                // LateUpdate has just set.
                ____audioSource.volume = ____audioSource.volume * PluginConfig.instance.beforeCutVolume;
                // Miss test, traced: time 0.6, pitch 1, aheadTime 0.4 and offset 0.15 give (0.6 -
                // 0.4) / 0.15 ≈ 1.33, which is above 1. A cut info with false flags and zero
                // values, placed at the note's position, is then passed to NoteWasCut.
                if(PluginConfig.instance.playBadCutSoundOnMiss && ((____audioSource.time / ____pitch - ____aheadTime) / ____noteMissedTimeOffset) > 1f)
                {
                    NoteCutInfo noteCutInfo = new NoteCutInfo(null, false, false, false, false, 0f, UnityEngine.Vector3.zero, SaberType.SaberA, 0f, 0f, ____noteController.noteTransform.position, UnityEngine.Vector3.zero, 0f, 0f, UnityEngine.Quaternion.identity, UnityEngine.Quaternion.identity, UnityEngine.Quaternion.identity, UnityEngine.Vector3.zero, null);
                    __instance.NoteWasCut(____noteController, ref noteCutInfo);
                }
            }
        }
    }
}
