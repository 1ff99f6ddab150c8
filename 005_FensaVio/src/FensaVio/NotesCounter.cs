/*
 * Shows the notes left in the map on the circle widget. The fill ring tracks the share of notes
 * already cut or missed, the upper text shows either good cuts or misses, and the lower text shows
 * the notes remaining. Cut, miss and combo-break events all lead into UpdateCounter, which reads
 * the shared tallies in BeatSaberRating. The ring glows in the configured color while at least one
 * note has been handled and the combo is unbroken.
 */
using BeatSaberMarkupLanguage.Attributes;
using TMPro;
using UnityEngine;

#pragma warning disable CS0709

namespace FensaVio
{
    public class NotesCounter : CircleCounterBase
    {
        private BeatmapObjectManager _beatmapObjectManager;
        private ComboController _comboController;
        private int _allNotes;
        private Color _glowColor;

        protected override void Start()
        {
            // Returns before subscribing, so OnDestroy's null checks skip the unsubscribing.
            if (BeatSaberSettings.noTextsAndHuds)
            {
                return;
            }
            base.Start();

            _beatmapObjectManager = BeatSaberObjects.beatmapObjectManager;
            _beatmapObjectManager.noteWasCutEvent += BeatmapObjectManager_noteWasCutEvent;
            _beatmapObjectManager.noteWasMissedEvent += BeatmapObjectManager_noteWasMissedEvent;

            _comboController = BeatSaberObjects.comboController;
            _comboController.comboBreakingEventHappenedEvent += _comboController_comboBreakingEventHappenedEvent;

            // Only notes and burst slices count, bombs and walls left out, as in the tallies.
            _allNotes = BeatSaberObjects.allBeatmapDataItems.Count;

            _initialText1.SetText("NOTES");
            _initialText2.SetText("LEFT");
            _text2.SetText(_allNotes);
            UpdateCounter();
        }

        protected void OnDestroy()
        {
            // Unsubscribes, so the game managers stop calling into a destroyed counter.
            if (_beatmapObjectManager is object)
            {
                _beatmapObjectManager.noteWasCutEvent -= BeatmapObjectManager_noteWasCutEvent;
                _beatmapObjectManager.noteWasMissedEvent -= BeatmapObjectManager_noteWasMissedEvent;
            }
            if (_comboController is object)
            {
                _comboController.comboBreakingEventHappenedEvent -= _comboController_comboBreakingEventHappenedEvent;

            }
        }


        private void BeatmapObjectManager_noteWasCutEvent(NoteController noteController, in NoteCutInfo noteCutInfo)
        {
            UpdateCounter();
        }

        private void BeatmapObjectManager_noteWasMissedEvent(NoteController noteController)
        {
            UpdateCounter();
        }


        /// <summary>
        /// Refreshes the ring so it drops its glow when the combo breaks.
        /// </summary>
        private void _comboController_comboBreakingEventHappenedEvent()
        {
            UpdateCounter();
        }

        private void UpdateCounter()
        {
            // Example: 200 notes with 150 good, 5 bad and 5 missed gives 160 handled, 40 left and
            // a fill of 0.8.
            int notesHit = BeatSaberRating.goodCutsCount + BeatSaberRating.badCutsCount + BeatSaberRating.missedCount;
            if (PluginConfig.instance.notesCounterShowNotesCut)
            {
                _text1.SetText(BeatSaberRating.goodCutsCount);
            }
            else
            {
                // Misses and bad cuts are shown together, followed by a half-size MISS label.
                _text1.SetText(BeatSaberRating.badCutsCount + BeatSaberRating.missedCount, string.Empty, "<size=50%> MISS");
            }
            _text2.SetText(_allNotes - notesHit);
            SetFillPosition((float)notesHit / _allNotes);
            Color glowColor;
            if (notesHit > 0 && !BeatSaberRating.comboLost)
            {
                glowColor = PluginConfig.instance.glowColorForNotesCounter.ColorWithAlpha(glowAlpha);
                _fgCircle.material = BeatSaberObjects.uiGlow;
            }
            else
            {
                glowColor = Color.white;
                _fgCircle.material = BeatSaberObjects.uiNoGlow;
            }

            // _glowColor starts as the all-zero default, so the first update always writes the
            // ring color; after that it is written only when it changes.
            if (_glowColor != glowColor)
            {
                _glowColor = glowColor;
                _fgCircle.color = glowColor;
            }
        }
    }
}
