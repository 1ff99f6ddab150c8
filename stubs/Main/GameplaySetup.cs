// Stand-in for the rest of the game's menu the multiplayer mod touches, plain: the player's overall stats
// and score processing, and the screen system.
using System;
using UnityEngine;

/// <summary>A panel that redraws itself from its data.</summary>
public interface IRefreshable
{
    void Refresh();
}

public class PlayerAllOverallStatsData
{
    public int soloFreePlayCleared { get; private set; }

    public void UpdateSoloFreePlayOverallStatsData(LevelCompletionResults levelCompletionResults, BeatmapDifficulty difficulty)
    {
        if (levelCompletionResults.levelEndStateType == LevelCompletionResults.LevelEndStateType.Cleared)
        {
            soloFreePlayCleared++;
        }
    }
}

public static class LevelCompletionResultsHelper
{
    /// <summary>Keeps the higher score as the level's high score.</summary>
    public static void ProcessScore(ref BeatmapKey beatmapKey, PlayerData playerData, PlayerLevelStatsData playerLevelStats, LevelCompletionResults levelCompletionResults,
        IReadonlyBeatmapData transformedBeatmapData, PlatformLeaderboardsModel platformLeaderboardsModel)
    {
        if (levelCompletionResults.modifiedScore > playerLevelStats.highScore)
        {
            playerLevelStats.highScore = levelCompletionResults.modifiedScore;
        }
    }
}

namespace HMUI
{
    /// <summary>The menu's screens.</summary>
    public class ScreenSystem : MonoBehaviour
    {
    }

}
