// Stand-in for the maker's SDK level helpers (CP_SDK_BS.Game.Levels, BeatSaberCinema) over the game stand-in's
// level library, and its map-site client (CP_SDK_BS.Game.BeatMaps), which has no map site to reach here:
// every look-up and download answers that the map is not found.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace CP_SDK_BS.Game
{
    public static class Levels
    {
        private const string CustomLevelPrefix = "custom_level_";

        public static bool LevelID_IsCustom(string p_LevelID) => p_LevelID?.StartsWith(CustomLevelPrefix, StringComparison.OrdinalIgnoreCase) == true;

        public static bool TryGetHashFromLevelID(string p_LevelID, out string p_Hash)
        {
            p_Hash = LevelID_IsCustom(p_LevelID) ? p_LevelID.Substring(CustomLevelPrefix.Length, Math.Min(40, p_LevelID.Length - CustomLevelPrefix.Length)).ToUpperInvariant() : null;
            return p_Hash != null;
        }

        public static bool TryGetBeatmapCharacteristicSOBySerializedName(string p_SerializedName, out BeatmapCharacteristicSO p_Characteristic)
        {
            p_Characteristic = Resources.FindObjectsOfTypeAll<BeatmapCharacteristicSO>().FirstOrDefault(x => x.serializedName == p_SerializedName);
            return p_Characteristic != null;
        }

        public static bool TryGetBeatmapLevelForLevelID(string p_LevelID, out BeatmapLevel p_Level)
        {
            p_Level = BeatmapLevelsModel.Levels.FirstOrDefault(x => x.levelID == p_LevelID);
            return p_Level != null;
        }

        public static bool BeatmapLevel_HasDifficulty(BeatmapLevel p_Level, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty) => p_Level.GetBeatmapKeys().Any(x => x.beatmapCharacteristic == p_Characteristic && x.difficulty == p_Difficulty);

        public static bool BeatmapLevel_TryGetBeatmapKey(BeatmapLevel p_Level, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty, ref BeatmapKey p_Key)
        {
            if (!BeatmapLevel_HasDifficulty(p_Level, p_Characteristic, p_Difficulty))
                return false;
            p_Key = new BeatmapKey(p_Level.levelID, p_Characteristic, p_Difficulty);
            return true;
        }

        public static BeatmapDifficulty BeatmapDifficultySerializedNameToBeatmapDifficulty(string p_Name) => Enum.TryParse(p_Name, true, out BeatmapDifficulty l_Difficulty) ? l_Difficulty : BeatmapDifficulty.Normal;

        public static Task LoadBeatmapLevelDataByLevelID(string p_LevelID, Action<BeatmapLevel, IBeatmapLevelData> p_Callback)
        {
            TryGetBeatmapLevelForLevelID(p_LevelID, out BeatmapLevel l_Level);
            p_Callback(l_Level, l_Level?.levelData);
            return Task.CompletedTask;
        }

        public static void TryLoadBeatmapLevelCoverAsync(BeatmapLevel p_Level, Action<bool, Sprite> p_Callback) => p_Callback(p_Level?.coverImage != null, p_Level?.coverImage);

        public static bool TryGetCustomRequirementsFor(BeatmapLevel p_Level, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty, out IEnumerable<string> p_Requirements)
        {
            p_Requirements = p_Level.requirements;
            return p_Requirements.Any();
        }

        /// <summary>No mod adds mapping capabilities here.</summary>
        public static bool HasMappingCapability(string p_Capability) => false;

        public static void ReloadSongs(bool p_Full, Action p_Callback) => p_Callback?.Invoke();

        public static void StartBeatmapLevel(BeatmapLevel p_Level, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty, IBeatmapLevelData p_LevelData,
            OverrideEnvironmentSettings p_OverrideEnvironmentSettings, ColorScheme p_ColorScheme, GameplayModifiers p_GameplayModifiers, PlayerSpecificSettings p_PlayerSettings,
            Action<StandardLevelScenesTransitionSetupDataSO, LevelCompletionResults> p_Callback)
        {
            throw new NotSupportedException("the game stand-in does not start levels of its level library yet");
        }
    }

    /// <summary>The cinema mod's selected level; no cinema mod is installed here.</summary>
    public static class BeatSaberCinema
    {
        public static BeatmapLevel SelectedLevel { get; private set; }

        public static void SetSelectedLevel(BeatmapLevel p_Level) => SelectedLevel = p_Level;
    }
}

namespace CP_SDK_BS.Game.BeatMaps
{
    public class MapDifficulty
    {
        public string difficulty;
    }

    public class MapVersion
    {
        public string hash;
        public MapDifficulty[] diffs = Array.Empty<MapDifficulty>();

        public IEnumerable<MapDifficulty> GetDifficultiesPerBeatmapCharacteristicSOSerializedName(string p_Characteristic) => diffs;
    }

    public class MapDetail
    {
        public MapVersion[] versions = Array.Empty<MapVersion>();

        public MapVersion SelectMapVersion() => versions.LastOrDefault();
    }

    public static class BeatMapsClient
    {
        public static void GetOnlineByHash(string p_Hash, Action<bool, MapDetail> p_Callback) => p_Callback(false, null);

        public static void DownloadSong(MapDetail p_Map, MapVersion p_Version, CancellationToken p_Token, Action<bool, string> p_Callback, IProgress<float> p_Progress) => p_Callback(false, null);
    }
}
