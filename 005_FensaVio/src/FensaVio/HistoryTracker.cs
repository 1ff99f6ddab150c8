using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FensaVio
{
    /// <summary>
    /// Records each finished, failed or restarted play of a level in the play history, which gives
    /// the personal best and the failed-point marks. It is used when no play-history mod is loaded.
    /// </summary>
    internal class HistoryTracker : PersistentSingleton<HistoryTracker>
    {
        private StandardLevelScenesTransitionSetupDataSO _setupData;

        private void OnEnable()
        {
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        private void OnDisable()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            if (_setupData != null)
            {
                _setupData.didFinishEvent -= OnLevelDidFinish;
            }
        }

        /// <summary>
        /// The game's level setup data is looked up once a level is played, as it may not exist yet when
        /// the tracker starts.
        /// </summary>
        private void OnActiveSceneChanged(Scene previousScene, Scene nextScene)
        {
            if (nextScene.name == "GameCore" && _setupData == null)
            {
                _setupData = Resources.FindObjectsOfTypeAll<StandardLevelScenesTransitionSetupDataSO>().FirstOrDefault();
                if (_setupData != null)
                {
                    _setupData.didFinishEvent += OnLevelDidFinish;
                }
            }
        }

        private void OnLevelDidFinish(StandardLevelScenesTransitionSetupDataSO setupData, LevelCompletionResults results)
        {
            // Plays are kept only while the mod is on; quitting from the pause menu is not a play.
            if (!Plugin.Active || results.levelEndAction == LevelCompletionResults.LevelEndAction.Quit)
            {
                return;
            }
            bool failedOrRestarted = results.levelEndStateType == LevelCompletionResults.LevelEndStateType.Failed
                || results.levelEndAction == LevelCompletionResults.LevelEndAction.Restart;
            int notesPlayed = results.goodCutsCount + results.badCutsCount + results.missedCount;
            RecordStore.AddRecord(setupData.difficultyBeatmap, failedOrRestarted, results.modifiedScore, results.multipliedScore, notesPlayed);
            if (PluginConfig.instance.saveSongPlayHistory)
            {
                RecordStore.Save();
            }
        }
    }
}
