/*
 * Harmony patches for menu sounds. The click prefix replaces the game's button click handler and
 * plays a random clip at the configured click volume. The crossfade postfix rewrites
 * SongPreviewPlayer's private volume after each clip switch. The default clip gets the menu music
 * volume and pitch; any other clip gets either the results-screen volume or the song preview
 * volume.
 */
using HarmonyLib;
namespace CalroLin
{
    [HarmonyPatch(typeof(BasicUIAudioManager), "HandleButtonClickEvent")]
    internal static class BasicUIAudioManagerHandleButtonClickEvent
    {
        /// <summary>
        /// Returning false skips the original handler. Unity's bool conversion of the clip is false
        /// for null or a destroyed clip, so nothing plays then. clickVolume is passed as the
        /// one-shot volume scale.
        /// </summary>
        private static bool Prefix(RandomObjectPicker<UnityEngine.AudioClip> ____randomSoundPicker, UnityEngine.AudioSource ____audioSource, float ____minPitch, float ____maxPitch)
        {
            UnityEngine.AudioClip ac = ____randomSoundPicker.PickRandomObject();
            if (ac)
            {
                ____audioSource.pitch = UnityEngine.Random.Range(____minPitch, ____maxPitch);
                ____audioSource.PlayOneShot(ac, PluginConfig.instance.clickVolume);
            }
            return false;
        }
    }

    [HarmonyPatch(typeof(SongPreviewPlayer), "CrossfadeTo", new System.Type[] { typeof(UnityEngine.AudioClip), typeof(float), typeof(float), typeof(float), typeof(bool), typeof(System.Action) })]
    internal static class SongPreviewPlayerCrossfadeTo
    {
        // ____volume is taken by ref, so the assignments below change the player's stored volume.
        // audioClip is the clip being crossfaded to.
        private static void Postfix
          (
          SongPreviewPlayer __instance,
          UnityEngine.AudioClip ____defaultAudioClip,
          ref float ____volume,
          SongPreviewPlayer.AudioSourceVolumeController[] ____audioSourceControllers,
          int ____activeChannel,
          UnityEngine.AudioClip audioClip
          )
        {
            // Any non-default clip counts as a preview, so the active channel's pitch goes back to
            // 1 before a volume is chosen. A negative channel index means no channel is active, so
            // the array is not indexed.
            if (____defaultAudioClip != audioClip)
            {
                if (____activeChannel >= 0)
                {
                    ____audioSourceControllers[____activeChannel].audioSource.pitch = 1;
                }
                // The results controller, then the mission results controller, is looked for under
                // the main screen path, or across all loaded objects if that path is missing.
                // Finding either one selects highScoreVolume.
                UnityEngine.GameObject obj = UnityEngine.GameObject.Find("Wrapper/MenuCore/UI/ScreenSystem/ScreenContainer/MainScreen");
                HMUI.ViewController vc;
                if (obj != null)
                {
                    vc = obj.GetComponentInChildren<ResultsViewController>();
                    if (vc == null)
                    {
                        vc = obj.GetComponentInChildren<MissionResultsViewController>();
                    }
                }
                else
                {
                    Logger.Warn("MainScreen not found");
                    vc = UnityEngine.Object.FindObjectOfType<ResultsViewController>();
                    if (vc == null)
                    {
                        vc = UnityEngine.Object.FindObjectOfType<MissionResultsViewController>();
                    }
                }
                if (vc == null)
                {
                    ____volume = PluginConfig.instance.songPreviewVolume;
                }
                else
                {
                    ____volume = PluginConfig.instance.highScoreVolume;
                }
            }
            else
            {
                ____volume = PluginConfig.instance.menuMusicVolume;
                if (____activeChannel >= 0)
                {
                    ____audioSourceControllers[____activeChannel].audioSource.pitch = PluginConfig.instance.menuMusicPitch;
                }
            }
        }
    }
}
