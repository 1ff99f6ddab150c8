// Stand-in for the maker's SDK level helpers (CP_SDK_BS.Game.Levels, BeatSaberCinema) over the game stand-in's
// level library, whose custom levels are level files in "Beat Saber_Data/CustomLevels/<hash>/level.json" of the
// working folder, and its map-site client (CP_SDK_BS.Game.BeatMaps), a plain map service that serves the level
// files "<hash>.json" of a local folder (BeatMapsClient.MapsFolder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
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

        /// <summary>
        /// Characteristic and difficulty are ignored, so every difficulty gets the level's
        /// requirements, unlike the SDK, which reads them per difficulty.
        /// </summary>
        public static bool TryGetCustomRequirementsFor(BeatmapLevel p_Level, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty, out IEnumerable<string> p_Requirements)
        {
            p_Requirements = p_Level.requirements;
            return p_Requirements.Any();
        }

        /// <summary>No mod adds mapping capabilities here.</summary>
        public static bool HasMappingCapability(string p_Capability) => false;

        internal static string CustomLevelsFolder => Path.Combine(Directory.GetCurrentDirectory(), "Beat Saber_Data", "CustomLevels");

        /// <summary>Adds the custom levels found on disk to the library, then calls back on the main thread.</summary>
        public static void ReloadSongs(bool p_Full, Action p_Callback)
        {
            CP_SDK.Unity.MTMainThreadInvoker.Enqueue(() =>
            {
                TryGetBeatmapCharacteristicSOBySerializedName("Standard", out BeatmapCharacteristicSO l_Standard);
                foreach (string l_Folder in Directory.Exists(CustomLevelsFolder) ? Directory.GetDirectories(CustomLevelsFolder) : Array.Empty<string>())
                {
                    string l_LevelID = CustomLevelPrefix + Path.GetFileName(l_Folder).ToUpperInvariant();
                    string l_File = Path.Combine(l_Folder, "level.json");
                    if (!File.Exists(l_File) || BeatmapLevelsModel.Levels.Any(x => x.levelID == l_LevelID))
                        continue;

                    LevelFile l_LevelFile = JsonConvert.DeserializeObject<LevelFile>(File.ReadAllText(l_File));
                    BeatmapLevelsModel.Levels.Add(new BeatmapLevel(l_LevelID, l_LevelFile.songName, new BeatmapKey(l_LevelID, l_Standard, l_LevelFile.difficulty))
                    {
                        levelData = l_LevelFile,
                        requirements = l_LevelFile.requirements.ToArray()
                    });
                }
                p_Callback?.Invoke();
            });
        }

        public static void StartBeatmapLevel(BeatmapLevel p_Level, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty, IBeatmapLevelData p_LevelData,
            OverrideEnvironmentSettings p_OverrideEnvironmentSettings, ColorScheme p_ColorScheme, GameplayModifiers p_GameplayModifiers, PlayerSpecificSettings p_PlayerSettings,
            Action<StandardLevelScenesTransitionSetupDataSO, LevelCompletionResults> p_Callback)
            => global::Game.StartLevel((LevelFile)p_LevelData, p_Level, new BeatmapKey(p_Level.levelID, p_Characteristic, p_Difficulty), p_GameplayModifiers, p_Callback);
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

        /// <summary>
        /// The characteristic name is ignored and every difficulty of the version comes back,
        /// unlike the SDK, which gives only those of that characteristic.
        /// </summary>
        public IEnumerable<MapDifficulty> GetDifficultiesPerBeatmapCharacteristicSOSerializedName(string p_Characteristic) => diffs;
    }

    public class MapDetail
    {
        public MapVersion[] versions = Array.Empty<MapVersion>();

        public MapVersion SelectMapVersion() => versions.LastOrDefault();
    }

    public static class BeatMapsClient
    {
        /// <summary>The map service's folder: one level file per map, named by its hash.</summary>
        public static string MapsFolder { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "MapService");

        private static string MapFile(string p_Hash) => Path.Combine(MapsFolder, p_Hash.ToUpperInvariant() + ".json");

        /// <summary>Answers on a worker thread: a map the folder lacks is a valid answer without details.</summary>
        public static void GetOnlineByHash(string p_Hash, Action<bool, MapDetail> p_Callback) => Task.Run(() =>
        {
            if (!File.Exists(MapFile(p_Hash)))
            {
                p_Callback(true, null);
                return;
            }

            LevelFile l_Level = JsonConvert.DeserializeObject<LevelFile>(File.ReadAllText(MapFile(p_Hash)));
            p_Callback(true, new MapDetail { versions = new[] { new MapVersion { hash = p_Hash.ToLowerInvariant(), diffs = new[] { new MapDifficulty { difficulty = l_Level.difficulty.ToString() } } } } });
        });

        /// <summary>Copies the map into the game's custom levels on a worker thread, reporting its progress, and calls back with its folder.</summary>
        public static void DownloadSong(MapDetail p_Map, MapVersion p_Version, CancellationToken p_Token, Action<bool, string> p_Callback, IProgress<float> p_Progress) => Task.Run(() =>
        {
            string l_Folder = Path.Combine(Levels.CustomLevelsFolder, p_Version.hash.ToUpperInvariant());
            try
            {
                byte[] l_Data = File.ReadAllBytes(MapFile(p_Version.hash));
                Directory.CreateDirectory(l_Folder);
                using (FileStream l_Stream = File.Create(Path.Combine(l_Folder, "level.json")))
                {
                    for (int l_Offset = 0; l_Offset < l_Data.Length; l_Offset += 1024)
                    {
                        p_Token.ThrowIfCancellationRequested();
                        l_Stream.Write(l_Data, l_Offset, Math.Min(1024, l_Data.Length - l_Offset));
                        p_Progress?.Report((float)Math.Min(l_Data.Length, l_Offset + 1024) / l_Data.Length);
                    }
                }
            }
            catch (Exception l_Exception) when (l_Exception is IOException || l_Exception is OperationCanceledException)
            {
                p_Callback(false, null);
                return;
            }
            p_Callback(true, l_Folder);
        });
    }
}
