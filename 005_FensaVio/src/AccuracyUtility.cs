/*
 * Computes the player's personal-best accuracy on the level being played, as the best stored score
 * divided by the beatmap's maximum score, caching two game objects on first use.
 */
using System.Linq;
using UnityEngine;

internal class AccuracyUtility
{
    static PlayerDataModel _playerDataModel;
    static GameplayModifiersModelSO _gameplayModifiersModelSO;

    internal static float GetAccuracy(bool usingRankedModifiers)
    {
        if (_playerDataModel == null)
        {
            _playerDataModel = FensaVio.BeatSaberObjects.playerDataModel;
        }
        if (_gameplayModifiersModelSO == null)
        {
            _gameplayModifiersModelSO = FensaVio.BeatSaberObjects.gameplayModifiersModelSO;
        }

        // The maximum comes from the beatmap data with no modifiers applied.
        IDifficultyBeatmap selectedBeatmap = BS_Utils.Plugin.LevelData.GameplayCoreSceneSetupData.difficultyBeatmap;
        int maxScore = ScoreModel.ComputeMaxMultipliedScoreForBeatmap(FensaVio.BeatSaberObjects.beatmapData);
        if (!usingRankedModifiers)
        {
            var modifiers = BS_Utils.Plugin.LevelData.GameplayCoreSceneSetupData.gameplayModifiers;
            var parameters = _gameplayModifiersModelSO.CreateModifierParamsList(modifiers);
            // Without ranked modifiers the maximum is raised to the modifier-adjusted maximum when
            // that is larger, so the ratio is taken against the higher ceiling. For example,
            // 100000 raised to 110000 makes a best of 99000 give 0.9.
            int maxMultipliedScoreForGameplayModifiers = _gameplayModifiersModelSO.GetModifiedScoreForGameplayModifiers(maxScore, parameters, 1f);

            maxScore = Mathf.Max(maxScore, maxMultipliedScoreForGameplayModifiers);
        }

        // The best score is the larger of the game's stored high score and the RecordStore best.
        int bestScore = Mathf.Max(
            _playerDataModel.playerData.GetPlayerLevelStatsData(selectedBeatmap.level.levelID, selectedBeatmap.difficulty, selectedBeatmap.parentDifficultyBeatmapSet.beatmapCharacteristic).highScore,
            RecordStore.GetBestScore(selectedBeatmap));

        // A zero maximum returns 0 instead of dividing by zero.
        if (maxScore != 0)
        {
            return (float)bestScore / maxScore;
        }
        else
        {
            return 0;
        }
    }
}
