/*
 * Reads two settings through BeatSaberObjects: the player's no-texts-and-HUDs flag and whether the
 * map has rotation events. Each gives false when the object it needs is missing.
 */
using IPA.Utilities;

namespace FensaVio
{
    public static class BeatSaberSettings
    {
        public static bool noTextsAndHuds => BeatSaberObjects.playerDataModel?.playerData.playerSpecificSettings.noTextsAndHuds ?? false;
        public static bool isRotationMap => BeatSaberObjects.beatmapData?.spawnRotationEventsCount > 0;
    }
}
