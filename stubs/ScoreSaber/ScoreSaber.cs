// Stand-in for the ScoreSaber add-on (a plug-in the mods find by name), plain: when a level is chosen in the menu,
// its leaderboard panel takes the chosen difficulty's leaderboard map (ranked flag and stars) from
// UserData/ScoreSaber.json (`{"<hash>": [{"difficulty": "Expert", "characteristic": "Standard", "ranked": true,
// "stars": 6}]}`), where the real one asks its servers.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using IPA;
using IPA.Utilities;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ScoreSaber
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class Plugin
    {
        /// <summary>The leaderboard the panel shows: the chosen difficulty's, or none.</summary>
        public static LeaderboardMap leaderboard { get; private set; }

        [OnEnable]
        public void OnEnable() => SceneManager.activeSceneChanged += OnActiveSceneChanged;

        [OnDisable]
        public void OnDisable() => SceneManager.activeSceneChanged -= OnActiveSceneChanged;

        private static void OnActiveSceneChanged(Scene previous, Scene next)
        {
            LevelSelectionNavigationController levels = Resources.FindObjectsOfTypeAll<SoloFreePlayFlowCoordinator>().FirstOrDefault()?.levelSelectionNavigationController;
            if (next.name == "MainMenu" && levels != null)
            {
                levels.didChangeDifficultyBeatmapEvent -= OnDifficultyBeatmapChosen;
                levels.didChangeDifficultyBeatmapEvent += OnDifficultyBeatmapChosen;
            }
        }

        private static void OnDifficultyBeatmapChosen(LevelSelectionNavigationController levels)
        {
            IDifficultyBeatmap beatmap = levels.selectedDifficultyBeatmap;
            leaderboard = null;
            string file = Path.Combine(UnityGame.UserDataPath, "ScoreSaber.json");
            // Only custom levels ("custom_level_<hash>") have a leaderboard here.
            if (!(beatmap?.level is CustomBeatmapLevel level) || !level.levelID.StartsWith("custom_level_") || !File.Exists(file))
            {
                return;
            }
            string hash = level.levelID.Substring("custom_level_".Length);
            JsonConvert.DeserializeObject<Dictionary<string, List<Entry>>>(File.ReadAllText(file)).TryGetValue(hash, out List<Entry> entries);
            string characteristic = beatmap.parentDifficultyBeatmapSet.beatmapCharacteristic.serializedName;
            Entry entry = entries?.FirstOrDefault(e => e.difficulty == beatmap.difficulty.ToString() && e.characteristic == characteristic);
            if (entry != null)
            {
                leaderboard = new LeaderboardMap(hash, entry.difficulty, entry.characteristic, entry.ranked, entry.stars);
            }
        }

        private class Entry
        {
            public string difficulty;
            public string characteristic;
            public bool ranked;
            public float stars;
        }
    }

    public class LeaderboardMap
    {
        public readonly string songHash;
        public readonly string difficulty;
        public readonly string gameMode;
        public readonly bool ranked;
        public readonly float stars;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LeaderboardMap(string songHash, string difficulty, string gameMode, bool ranked, float stars)
        {
            this.songHash = songHash;
            this.difficulty = difficulty;
            this.gameMode = gameMode;
            this.ranked = ranked;
            this.stars = stars;
        }
    }
}
