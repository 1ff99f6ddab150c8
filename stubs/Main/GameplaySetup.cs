// Stand-in for the rest of the game's menu the multiplayer mod touches, plain: the modifiers panel, the
// player's overall stats and score processing, the screen system and curved canvases.
using System;
using UnityEngine;

/// <summary>A panel that redraws itself from its data.</summary>
public interface IRefreshable
{
    void Refresh();
}

public class GameplayModifiersPanelController : MonoBehaviour, IRefreshable
{
    private GameplayModifiersModelSO _gameplayModifiersModel;

    public event Action didChangeGameplayModifiersEvent;

    public GameplayModifiers gameplayModifiers { get; private set; } = new GameplayModifiers(1f);

    public void SetData(GameplayModifiers gameplayModifiers) => this.gameplayModifiers = gameplayModifiers;

    public void Refresh()
    {
    }

    /// <summary>The stand-in's own: the player changes the modifiers on the panel.</summary>
    public void Change(GameplayModifiers gameplayModifiers)
    {
        this.gameplayModifiers = gameplayModifiers;
        didChangeGameplayModifiersEvent?.Invoke();
    }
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
