/*
 * Collects per-play statistics in public static fields that other code reads, such as PPCounter
 * reading relativeScore and maxModifiedScore for its colour. Start takes the score, combo and note
 * sources from BeatSaberObjects, subscribes to their events and resets every static counter.
 * OnDestroy removes the same handlers. The event handlers update the counters as the play goes on.
 * Because the fields are static, the values belong to the class rather than to one component, and
 * each new component's Start clears whatever the previous play left.
 */
using BS_Utils.Utilities;
using UnityEngine;

namespace FensaVio
{
    public class BeatSaberRating : MonoBehaviour
    {
        /// <summary>
        /// Counts notes cut with every cut check passing.
        /// </summary>
        public static int goodCutsCount;
        /// <summary>
        /// Counts notes cut with at least one cut check failing.
        /// </summary>
        public static int badCutsCount;
        public static int missedCount;
        public static bool comboLost;
        public static bool failed;

        public static int goodCutsCountOnFailed;
        public static int badCutsCountOnFailed;
        public static int missedCountOnFailed;

        public static int maxModifiedScore;
        /// <summary>
        /// Modified score divided by the larger of the two immediate maxima, refreshed on score
        /// changes and combo breaks.
        /// </summary>
        public static float relativeScore;

        private BeatmapObjectManager _beatmapObjectManager;
        private ScoreController _scoreController;
        private ComboController _comboController;

        /// <summary>
        /// Each subscription is guarded by a null check, so a missing source leaves its counters at
        /// their reset values for the whole play.
        /// </summary>
        private void Start()
        {
            _beatmapObjectManager = BeatSaberObjects.beatmapObjectManager;
            if (_beatmapObjectManager != null)
            {
                _beatmapObjectManager.noteWasCutEvent += HandleNoteWasCutEvent;
                _beatmapObjectManager.noteWasMissedEvent += HandleNoteWasMissedEvent;
            }

            _scoreController = BeatSaberObjects.scoreController;
            if (_scoreController != null)
            {
                _scoreController.scoreDidChangeEvent += HandleScoreDidChangeEvent;
            }

            _comboController = BeatSaberObjects.comboController;
            if (_comboController != null)
            {
                _comboController.comboBreakingEventHappenedEvent += HandleComboLost;
            }

            goodCutsCount = 0;
            badCutsCount = 0;
            missedCount = 0;
            comboLost = false;
            failed = false;

            goodCutsCountOnFailed = 0;
            badCutsCountOnFailed = 0;
            missedCountOnFailed = 0;

            relativeScore = 0;
            maxModifiedScore = 0;
        }

        /// <summary>
        /// Unsubscribes the same handlers Start added, using the same null checks, so the sources
        /// stop calling into a destroyed component.
        /// </summary>
        protected void OnDestroy()
        {
            if (_beatmapObjectManager != null)
            {
                _beatmapObjectManager.noteWasCutEvent -= HandleNoteWasCutEvent;
                _beatmapObjectManager.noteWasMissedEvent -= HandleNoteWasMissedEvent;
            }
            if (_scoreController != null)
            {
                _scoreController.scoreDidChangeEvent -= HandleScoreDidChangeEvent;
            }
            if (_comboController != null)
            {
                _comboController.comboBreakingEventHappenedEvent -= HandleComboLost;
            }
        }

        private void HandleScoreDidChangeEvent(int rawScore, int modifiedScore)
        {
            RefreshRelativeScore();
        }

        /// <summary>
        /// Divides by the larger of the multiplied and modified maxima. For example, a modified
        /// score of 9000 against maxima of 10000 and 11000 gives 9000 / 11000, about 0.818. When
        /// both maxima are 0, relativeScore keeps its previous value, but maxModifiedScore is still
        /// overwritten.
        /// </summary>
        private void RefreshRelativeScore()
        {
            int maxMultiplierScore = _scoreController.immediateMaxPossibleMultipliedScore;
            maxModifiedScore = _scoreController.immediateMaxPossibleModifiedScore;
            int maxScore = Mathf.Max(maxMultiplierScore, maxModifiedScore);
            if (maxScore > 0)
            {
                relativeScore = (float)_scoreController.modifiedScore / maxScore;
            }
        }

        /// <summary>
        /// Notes whose colour type is None are skipped. Every other note counts as a good cut when
        /// allIsOK holds and as a bad cut otherwise.
        /// </summary>
        private void HandleNoteWasCutEvent(NoteController noteController, in NoteCutInfo noteCutInfo)
        {
            if (noteController.noteData.colorType != ColorType.None)
            {
                if (noteCutInfo.allIsOK)
                {
                    ++goodCutsCount;
                }
                else
                {
                    ++badCutsCount;
                }
            }
        }

        private void HandleNoteWasMissedEvent(NoteController noteController)
        {
            // A miss is counted only for notes with a colour type other than None, matching the
            // cut handler.
            if (noteController.noteData.colorType != ColorType.None)
            {
                ++missedCount;
            }
        }

        /// <summary>
        /// A combo break also refreshes the ratio, so relativeScore can change without a score
        /// event.
        /// </summary>
        private void HandleComboLost()
        {
            comboLost = true;
            RefreshRelativeScore();
        }
    }
}
