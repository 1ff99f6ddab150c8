/*
 * Drives a circular HUD counter that shows live performance points, or live accuracy, next to the
 * player's best. Start picks a leaderboard source from the config and the ranked flags, loads that
 * source's ratings, and fills the second text and cursor with the best value. On unranked maps it
 * can destroy the counter instead when the config asks for that. Update polls the relative score
 * every 0.05 s, turns it into pp through CalcPercentage or into a percentage, moves the fill, and
 * recolours the circle. The circle glows when the live ratio beats the personal best.
 * CalcPercentage replaces the BeatLeader multiplier and ratings once, on its first call after
 * modifier values become available.
 */
using BS_Utils.Utilities;
using SongDataCore.BeatStar;
using System.Linq;
using UnityEngine;
using LeaderboardData = CountersController;

namespace FensaVio
{
    public class PPCounter : CircleCounterBase
    {
        /// <summary>
        /// Minimum number of seconds between two polls in Update.
        /// </summary>
        private static readonly float _checkInterval = 0.05f;

        /// <summary>
        /// True when the chosen source or sources do not rank this map.
        /// </summary>
        private bool _showAccuracyInsteadOfPP;
        /// <summary>
        /// False means the counter shows accuracy percentages instead of pp.
        /// </summary>
        private bool _showPP;
        private int _ppSource; // 0: ScoreSaber, 10: BeatLeader

        private bool _ssHasSSR;

        private bool _blHasBLR;
        /// <summary>
        /// Set to 1 in Start and replaced at most once in CalcPercentage.
        /// </summary>
        private float _blMultiplier;
        private float _blAccRating, _blPassRating, _blTechRating;

        private RelativeScoreAndImmediateRankCounter _relativeScoreAndImmediateRankCounter;
        /// <summary>
        /// Starts at -1 in Start so the first polled ratio counts as a change and draws the texts.
        /// </summary>
        private float _lastRelativeScore;
        private Color _lastFGColor;

        private float bestPP, bestAccuracy;

        private string _markerFormat = "<size=50%> pp";

        protected override void Start()
        {
            // Returning here skips base.Start and leaves the relative-score counter null, so
            // Update returns early on every frame.
            if (BeatSaberSettings.noTextsAndHuds)
            {
                return;
            }

            base.Start();

            _lastRelativeScore = -1;
            _relativeScoreAndImmediateRankCounter = BeatSaberObjects.relativeScoreAndImmediateRankCounter;

            // Leaderboard data is refreshed first because the ranked flags and ratings read below
            // come from it.
            if (LeaderboardData.NeedsScoreSaberUpdate())
            {
                LeaderboardData.instance.UpdateScoreSaber();
            }

            if (LeaderboardData.NeedsBeatLeaderUpdate())
            {
                LeaderboardData.instance.UpdateBeatLeader();
            }

            // A config value outside these cases returns with no texts set. Update still runs and,
            // with _showPP left false, shows live accuracy.
            switch (PluginConfig.instance.ppSource)
            {
                case 0: // ScoreSaber, then BeatLeader
                    // In the combined modes accuracy replaces pp only when neither source ranks
                    // the map. In the single-source modes it replaces pp when that one source does
                    // not. If no branch assigns _ppSource, it keeps its field default of 0.
                    _showAccuracyInsteadOfPP = !LeaderboardData.instance.isScoreSaberRanked && !LeaderboardData.instance.isBeatLeaderRanked;
                    if (LeaderboardData.instance.isScoreSaberRanked)
                    {
                        _ppSource = 0;
                    }
                    else if (LeaderboardData.instance.isBeatLeaderRanked)
                    {
                        _ppSource = 10;
                    }
                    break;

                case 1: // ScoreSaber only
                    _showAccuracyInsteadOfPP = !LeaderboardData.instance.isScoreSaberRanked;
                    if (LeaderboardData.instance.isScoreSaberRanked)
                    {
                        _ppSource = 0;
                    }
                    break;

                case 10: // BeatLeader, then ScoreSaber
                    _showAccuracyInsteadOfPP = !LeaderboardData.instance.isScoreSaberRanked && !LeaderboardData.instance.isBeatLeaderRanked;
                    if (LeaderboardData.instance.isBeatLeaderRanked)
                    {
                        _ppSource = 10;
                    }
                    else if (LeaderboardData.instance.isScoreSaberRanked)
                    {
                        _ppSource = 0;
                    }
                    break;

                case 11: // BeatLeader only
                    _showAccuracyInsteadOfPP = !LeaderboardData.instance.isBeatLeaderRanked;
                    if (LeaderboardData.instance.isBeatLeaderRanked)
                    {
                        _ppSource = 10;
                    }
                    break;

                default:
                    return;
            }

            if (_showAccuracyInsteadOfPP && PluginConfig.instance.hidePPCounterOnNonRanked)
            {
                // The parent and this object are both destroyed, so nothing of the counter stays
                // on screen.
                GameObject.Destroy(_parent);
                GameObject.Destroy(gameObject);
                return;
            }

            if (_ppSource == 0) // ScoreSaber
            {
                Plugin.LogDebug($"PPCounter: ScoreSaber");
                // The last '_'-separated part of the level ID is looked up in
                // PpCurves.knownHashes, and a match selects the known-map curve in CalcPercentage.
                _ssHasSSR = PpCurves.knownHashes.Contains(BS_Utils.Plugin.LevelData.GameplayCoreSceneSetupData.previewBeatmapLevel.levelID.Split('_').Last());
            }
            else if (_ppSource == 10) // BeatLeader
            {
                Plugin.LogDebug($"PPCounter: BeatLeader");
                // Starts from the leaderboard's base ratings. CalcPercentage may later swap them
                // for modifier-specific ones.
                _blHasBLR = false;
                _blMultiplier = 1;
                _blAccRating = LeaderboardData.instance.accRating;
                _blPassRating = LeaderboardData.instance.passRating;
                _blTechRating = LeaderboardData.instance.techRating;
            }
            else
            {
                Plugin.LogDebug($"PPCounter: None");
            }

            bestPP = 0;
            // bestAccuracy holds the personal-best accuracy as a 0 to 1 ratio, not pp; it positions the
            // cursor and is compared with the live ratio.
            bestAccuracy = AccuracyUtility.GetAccuracy(false);
            // This is true on ranked maps, and also on unranked maps when showAccuracyOnNonRanked
            // is off. The second case ends in dashes at the check after the best values are
            // computed.
            _showPP = !_showAccuracyInsteadOfPP || !PluginConfig.instance.showAccuracyOnNonRanked;

            if (_showPP) // Show PP
            {
                _markerFormat = "<size=50%> pp";
                _initialText1.SetText("PP");
                _initialText2.SetText("P.BEST");

                if (_ppSource == 0) // ScoreSaber
                {
                    if (_ssHasSSR)
                    {
                        // With a known hash, the best pp uses the accuracy against the unmodified
                        // maximum rather than the modifier-raised one.
                        bestPP = CalcPercentage(AccuracyUtility.GetAccuracy(true));
                    }
                    else
                    {
                        bestPP = CalcPercentage(bestAccuracy);
                    }
                }
                else if (_ppSource == 10) // BeatLeader
                {
                    // The BeatLeader best pp is read from the playersPP dictionary by leaderboard
                    // ID. Without an entry it stays 0 and the dashes branch shows.
                    if (FensaVio.HarmonyPatches.ScoresTableShowScores.playersPP.ContainsKey(LeaderboardData.instance.leaderboardId))
                    {
                        bestPP = FensaVio.HarmonyPatches.ScoresTableShowScores.playersPP[LeaderboardData.instance.leaderboardId];
                    }
                }
            }
            else // Show Accuracy
            {
                _markerFormat = "<size=50%> %";
                _initialText1.SetText("ACCU");
                _initialText2.SetText("P.BEST");
            }

            // With neither a best accuracy nor a best pp, the second text shows dashes and the
            // cursor is hidden.
            if (AccuracyUtility.GetAccuracy(false) <= 0 && bestPP <= 0)
            {
                _text2.SetText("- - - ", _markerFormat);
                _cursor.enabled = false;
                return;
            }
            else if (_showAccuracyInsteadOfPP && _showPP)
            {
                _text2.SetText("- - - ", _markerFormat);
                _cursor.enabled = false;
                return;
            }

            // The cursor marks the best accuracy ratio even when the text shows pp.
            SetCursorPosition(bestAccuracy);

            if (_showPP)
            {
                if (bestPP != 0)
                {
                    // Pp is shown with one decimal.
                    _text2.SetText(bestPP, "", _markerFormat, 1);
                    _cursor.enabled = true;
                }
                else
                {
                    _text2.SetText("- - - ", _markerFormat);
                    _cursor.enabled = false;
                }
            }
            else
            {
                // Accuracy is scaled to a percentage with two decimals, so 0.9234 shows as 92.34.
                _text2.SetText(bestAccuracy * 100, "", _markerFormat, 2);
                _cursor.enabled = true;
            }
        }

        /// <summary>
        /// Starts at 1 and adds the value of each entry in the modifiers map whose name occurs
        /// anywhere in selectedModifierNames, by case-insensitive substring search. For example, a
        /// map with da 0.02 and fs 0.1, names "DA,FS", and fake modifiers excluded give 1.02. The
        /// sf, ss and fs entries are skipped unless includesFakeModifiers is true.
        /// </summary>
        private static float CalcSSRMultiplier(ModifiersMap modifiers, string selectedModifierNames, bool includesFakeModifiers)
        {
            float multiplier = 1;
            var dict = ObjectToDictionaryHelper.ToDictionary<float>(modifiers);
            foreach (var modifierName in dict.Keys)
            {
                if (!includesFakeModifiers && (modifierName == "sf" || modifierName == "ss" || modifierName == "fs"))
                {
                    continue;
                }

                if (selectedModifierNames.IndexOf(modifierName, System.StringComparison.OrdinalIgnoreCase) != -1)
                {
                    multiplier += dict[modifierName];
                }
            }
            return multiplier;
        }

        private float CalcPercentage(float accuracy)
        {
            // Zero accuracy gives 0 pp without consulting any curve.
            if (accuracy == 0)
            {
                return 0;
            }

            if (_ppSource == 0) // ScoreSaber
            {
                // The known-map curve is used only for hashes found in Start. Other maps use the
                // general curve, both with the leaderboard star rating.
                if (_ssHasSSR)
                {
                    return PpCurves.CalculateForKnownMap(accuracy, LeaderboardData.instance.starRating);
                }
                return PpCurves.Calculate(accuracy, LeaderboardData.instance.starRating);
            }
            else if (_ppSource == 10) // BeatLeader
            {
                // This runs on the first call after modifier values are available, and the flag
                // stops it from running again. Speed entries count toward the multiplier only when
                // no per-modifier ratings exist.
                if (LeaderboardData.instance.hasModifierValues && !_blHasBLR)
                {
                    _blHasBLR = true;
                    _blMultiplier = CalcSSRMultiplier(LeaderboardData.instance.modifiersMap, LeaderboardData.instance.modifiersString, LeaderboardData.instance.modifierRatings == null);
                    if (LeaderboardData.instance.modifierRatings != null)
                    {
                        var dict = ObjectToDictionaryHelper.ToDictionary<float>(LeaderboardData.instance.modifierRatings);
                        // The modifier string is lowercased and split on commas. The first
                        // modifier with a matching AccRating key supplies all three ratings, so
                        // for "SF,NF" the first lookup is "sfAccRating". The Pass and Tech keys
                        // for that modifier are then read as well.
                        foreach (var modifierName in LeaderboardData.instance.modifiersString.ToLower().Split(','))
                        {
                            if (dict.ContainsKey(modifierName + "AccRating"))
                            {
                                _blAccRating = dict[modifierName + "AccRating"];
                                _blPassRating = dict[modifierName + "PassRating"];
                                _blTechRating = dict[modifierName + "TechRating"];

                                Plugin.LogDebug($"modifiers={LeaderboardData.instance.modifiersString}, multiplier={_blMultiplier}, accRating={_blAccRating}, passRating={_blPassRating}, techRating={_blTechRating}");
                                break;
                            }
                        }
                    }
                }
                return BeatLeaderPpCalculator.Calculate(accuracy, _blMultiplier, _blAccRating, _blPassRating, _blTechRating, LeaderboardData.instance.usingAllModifiers);
            }

            // Any other source gives 0.
            return 0;
        }

        /// <summary>
        /// Time before which Update does nothing.
        /// </summary>
        private float lastUpdated = 0;
        private void Update()
        {
            if (Time.time < lastUpdated)
            {
                return;
            }
            // Polling at 10.00 s sets the next allowed poll to 10.05 s.
            lastUpdated = Time.time + _checkInterval;

            if (_relativeScoreAndImmediateRankCounter == null)
            {
                return;
            }

            float relativeScore = 0;
            // Values above 1 are clamped to 1.
            if (_relativeScoreAndImmediateRankCounter.relativeScore >= 1)
            {
                relativeScore = 1;
            }
            else if (_relativeScoreAndImmediateRankCounter.relativeScore < 1)
            {
                relativeScore = _relativeScoreAndImmediateRankCounter.relativeScore;
            }

            // Texts, fill and colour are redrawn only when the clamped ratio differs from the last
            // one drawn.
            if (_lastRelativeScore != relativeScore)
            {
                _lastRelativeScore = relativeScore;

                if (_showPP)
                {
                    if (_showAccuracyInsteadOfPP)
                    {
                        // An unranked map in pp mode gets an empty fill and dashes.
                        SetFillPosition(0);
                        _text1.SetText("- - - ", _markerFormat);
                    }
                    else
                    {
                        SetFillPosition(relativeScore);
                        // For known ScoreSaber maps, the pp input is recomputed as the modified
                        // score over the max multiplied score. This value is not clamped, so 9900
                        // over 9000 gives 1.1, while the fill keeps the clamped ratio.
                        if (_ppSource == 0 && _ssHasSSR) // ScoreSaber
                        {
                            float immediateMaxPossibleSSR_Score = BeatSaberObjects.scoreController.immediateMaxPossibleMultipliedScore;
                            float modifiedSSR_Score = BeatSaberObjects.scoreController.modifiedScore;

                            if (immediateMaxPossibleSSR_Score != 0)
                            {
                                relativeScore = modifiedSSR_Score / immediateMaxPossibleSSR_Score;
                            }
                        }
                        _text1.SetText(CalcPercentage(relativeScore), "", _markerFormat, 1);
                    }
                }
                else
                {
                    SetFillPosition(relativeScore);
                    // An exact 1 prints "100.0" rather than "100.00".
                    if (relativeScore == 1)
                    {
                        _text1.SetText("100.0", _markerFormat);
                    }
                    else
                    {
                        _text1.SetText(relativeScore * 100, "", _markerFormat, 2);
                    }
                }

                if (PluginConfig.instance.showAccuracyColor)
                {
                    // The colour comes from BeatSaberRating's static ratio and max modified score,
                    // not from the local ratio.
                    var newFGColor = Colors.GetColorForScore(BeatSaberRating.relativeScore, BeatSaberRating.maxModifiedScore, out _);
                    // The fixed low-accuracy colour applies whenever the ratio is at or below the
                    // best, including when both are 0.
                    if (PluginConfig.instance.fixedColorForLowAccuracy &&
                        relativeScore <= bestAccuracy)
                    {
                        newFGColor = PluginConfig.instance.colorForLowAccuracy;
                    }
                    // The colour is assigned only when it changes, while the alpha and material
                    // below are set on every redraw.
                    if (_lastFGColor != newFGColor)
                    {
                        _lastFGColor = newFGColor;
                        _fgCircle.color = newFGColor;
                    }

                    // The circle glows only when a nonzero best exists and the live ratio exceeds
                    // it. Otherwise it returns to full alpha without glow.
                    if (bestAccuracy != 0 &&
                        relativeScore > bestAccuracy)
                    {
                        _fgCircle.color = _fgCircle.color.ColorWithAlpha(CircleCounterBase.glowAlpha);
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
}
