// Stand-in for the leaderboard beside the level list, plain: when a level is chosen it shows the chosen
// difficulty's leaderboard in its scores table (each score's player and pp), read from UserData/Leaderboards.json
// (`{"<levelID>": [{"difficulty": "Expert", "characteristic": "Standard", "id": "<leaderboard id>", "scores":
// [{"playerId": "...", "playerName": "...", "pp": 250.5}]}]}`) where the real one asks its servers.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

public class PlatformLeaderboardViewController : HMUI.ViewController
{
    private ScoresTable _scoresTable;

    public BeatmapKey beatmapKey { get; private set; }

    public PlatformLeaderboardsModel leaderboardsModel { get; } = null;

    public void SetData(ref BeatmapKey beatmapKey) => this.beatmapKey = beatmapKey;

    private void Awake()
    {
        _scoresTable = new GameObject("ScoresTable").AddComponent<ScoresTable>();
        _scoresTable.transform.SetParent(transform);
        Resources.FindObjectsOfTypeAll<SoloFreePlayFlowCoordinator>().First().levelSelectionNavigationController.didChangeDifficultyBeatmapEvent += levels => SetData(levels.selectedDifficultyBeatmap);
    }

    public void SetData(IDifficultyBeatmap difficultyBeatmap)
    {
        string file = Path.Combine(Directory.GetCurrentDirectory(), "UserData", "Leaderboards.json");
        if (difficultyBeatmap == null || !File.Exists(file))
        {
            return;
        }
        JsonConvert.DeserializeObject<Dictionary<string, List<Leaderboard>>>(File.ReadAllText(file)).TryGetValue(difficultyBeatmap.level.levelID, out List<Leaderboard> leaderboards);
        Leaderboard leaderboard = leaderboards?.FirstOrDefault(l => l.difficulty == difficultyBeatmap.difficulty.ToString() && l.characteristic == difficultyBeatmap.parentDifficultyBeatmapSet.beatmapCharacteristic.serializedName);
        if (leaderboard != null)
        {
            _scoresTable.ShowScores(leaderboard.id, leaderboard.scores);
        }
    }

    private class Leaderboard
    {
        public string difficulty;
        public string characteristic;
        public string id;
        public List<ScoresTable.Score> scores = new List<ScoresTable.Score>();
    }
}

/// <summary>The leaderboard's table: the scores of one leaderboard, best first.</summary>
public class ScoresTable : MonoBehaviour
{
    public string leaderboardId { get; private set; }

    public IReadOnlyList<Score> scores { get; private set; } = new List<Score>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowScores(string leaderboardId, IReadOnlyList<Score> scores)
    {
        this.leaderboardId = leaderboardId;
        this.scores = scores;
    }

    public class Score
    {
        public string playerId;
        public string playerName;
        public float pp;
    }
}
