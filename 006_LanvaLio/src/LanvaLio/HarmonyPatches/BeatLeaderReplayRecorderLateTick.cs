/*
 * Harmony prefix, applied by hand from HarmonyPatcher, that stops BeatLeader's replay recording
 * once the rewinder is active.
 */
using HarmonyLib;
using PelviVik;

namespace LanvaLio.HarmonyPatches
{
    internal static class BeatLeaderReplayRecorderLateTick
    {
        /// <summary>
        /// Three underscores plus _stopRecording make Harmony pass that private field by reference.
        /// </summary>
        internal static bool Prefix(ref bool ____stopRecording)
        {
            if (!____stopRecording)
            {
                if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive)
                {
                    Plugin.Log("StopBeatLeaderReplayRecorder");

                    ____stopRecording = true;

                    return false;
                }
            }

            return true;
        }
    }
}
