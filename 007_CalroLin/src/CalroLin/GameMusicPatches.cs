/*
 * Two patches set audio source volumes from the config: the gameplay music source after
 * AudioTimeSyncController.StartSong, and the fireworks source just before each explosion sound
 * plays.
 */
using HarmonyLib;
using UnityEngine;

namespace CalroLin
{
    [HarmonyPatch(typeof(AudioTimeSyncController), "StartSong")]
    internal static class AudioTimeSyncControllerStartSong
    {
        private static void Postfix(AudioSource ____audioSource)
        {
            ____audioSource.volume = PluginConfig.instance.gameMusicVolume;
        }
    }

    [HarmonyPatch(typeof(FireworkItemController), "PlayExplosionSound")]
    internal static class FireworkItemControllerPlayExplosionSound
    {
        private static void Prefix(AudioSource ____audioSource)
        {
            ____audioSource.volume = PluginConfig.instance.fireworksVolume;
        }
    }
}
