/*
 * Returning false from this Harmony prefix skips SongPlayerCrossfadeToLevelAsync entirely, so
 * level selection plays no preview while disableSongPreview is true.
 */
using HarmonyLib;

#pragma warning disable IDE1006

namespace RalnoTor.HarmonyPatches
{
    [HarmonyPatch(typeof(LevelCollectionViewController), nameof(LevelCollectionViewController.SongPlayerCrossfadeToLevelAsync))]
    static class LevelCollectionViewControllerSongPlayerCrossfadeToLevelAsync
    {
        internal static bool disableSongPreview = false;

        static bool Prefix()
        {
            return disableSongPreview == false;
        }
    }
}
