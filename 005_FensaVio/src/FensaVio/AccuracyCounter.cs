/*
 * Draws a circular accuracy counter: the fill and a two-decimal percentage track the live relative
 * score, and the second slot shows either the current rank or the stored personal best. Start sets
 * the labels once and places the cursor at the best. Update polls the shared score counter every
 * 0.05 s and redraws only when the score has moved. When the score is above the best, the circle's
 * colour and glow change.
 */
using IPA.Utilities;
using UnityEngine;

namespace FensaVio
{
    public class AccuracyCounter : CircleCounterBase
    {
        private static readonly string EndOfText = "<size=50%> %";
        private static readonly float UpdateInterval = 0.05f;

        private RelativeScoreAndImmediateRankCounter _relativeScoreCounter;
        private float _personalBest;
        private float _lastRelativeScore;
        private float _nextUpdateTime;

        protected override void Start()
        {
            // Returning here skips the base setup and leaves _relativeScoreCounter null, so Update
            // then does nothing.
            if (BeatSaberSettings.noTextsAndHuds)
                return;

            base.Start();

            _relativeScoreCounter = BeatSaberObjects.relativeScoreAndImmediateRankCounter;

            _personalBest = AccuracyUtility.GetAccuracy(false);

            _initialText1.SetText("ACCU");
            if (PluginConfig.instance.accuracyCounterShowRank)
            {
                _initialText2.SetText("RANK");
                _text2.fontSize = 45;
                _text2.transform.position += Vector3.down * 0.025f;
            }
            else
            {
                _initialText2.SetText("P.BEST");
                // A stored best of 0 counts as no best: dashes are shown, and the cursor and glow
                // stay off.
                if (_personalBest == 0)
                    _text2.SetText("- - - ", EndOfText);
                else
                    _text2.SetText((_personalBest * 100f), "", EndOfText, 2);
            }

            if (PluginConfig.instance.accuracyCounterGlowOnPB && _personalBest != 0)
            {
                _cursor.enabled = true;
                SetCursorPosition(_personalBest);
            }
            else
                _cursor.enabled = false;
        }

        private void Update()
        {
            // Throttle: with _nextUpdateTime at 10.05, a frame at Time.time 10.02 returns here.
            if (Time.time < _nextUpdateTime)
                return;
            _nextUpdateTime = Time.time + UpdateInterval;

            if (_relativeScoreCounter == null)
                return;

            float relativeScore = _relativeScoreCounter.relativeScore;
            // A change below 0.0001 is under 0.01 percentage points, which would not alter the
            // two-decimal text.
            if (Mathf.Abs(_lastRelativeScore - relativeScore) < 0.0001f)
                return;

            _lastRelativeScore = relativeScore;

            SetFillPosition(relativeScore);
            if (relativeScore == 1f)
                _text1.SetText("100.0", EndOfText);
            else
                _text1.SetText((relativeScore * 100), "", EndOfText, 2);

            RankModel.Rank rank = _relativeScoreCounter.immediateRank;

            // The colour comes from BeatSaberRating's values, not from the local relativeScore.
            Color color = Colors.GetColorForScore(BeatSaberRating.relativeScore, BeatSaberRating.maxModifiedScore, out bool _);

            if (PluginConfig.instance.accuracyCounterShowRank)
            {
                string rankName = RankModel.GetRankName(rank);
                // Text and colour are written only when the rank name changes.
                if (_text2.text != rankName)
                {
                    _text2.SetText(rankName);
                    _text2.color = color;
                }
            }

            // The low-accuracy colour replaces the rating colour at or below the best. With a best
            // of 0, that happens only at a score of 0 or less.
            if (PluginConfig.instance.fixedColorForLowAccuracy && relativeScore <= _personalBest)
                color = PluginConfig.instance.colorForLowAccuracy;
            if (_fgCircle.color != color)
                _fgCircle.color = color;

            // Glow Score
            if (PluginConfig.instance.accuracyCounterGlowOnPB)
            {
                // This runs after the colour is set, so its alpha is the one that stays on the
                // circle.
                if (_personalBest != 0 && relativeScore > _personalBest)
                {
                    _fgCircle.color = _fgCircle.color.ColorWithAlpha(glowAlpha);
                    _fgCircle.material = BeatSaberObjects.uiGlow;
                }
                else
                {
                    _fgCircle.color = _fgCircle.color.ColorWithAlpha(1);
                    _fgCircle.material = BeatSaberObjects.uiNoGlow;
                }
            }
        }
    }
}
