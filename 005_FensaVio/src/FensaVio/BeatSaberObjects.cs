/*
 * Finds game objects, materials, shaders, sprites and map data on first use and caches each one in
 * a static field. Each getter looks the object up again whenever its field tests null. Unity's
 * overloaded null check also treats destroyed objects as null, so those are fetched again too.
 * Several getters read private fields by name through IPA.Utilities GetField. Some build on
 * others: the energy bar sprite on the energy panel, the modifiers model and beatmap manager on
 * the score controller, and the results view on the flow coordinator. beatmapData and
 * allBeatmapDataItems share _gameSongController and are rebuilt together.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using IPA.Utilities;

namespace FensaVio
{
    public static class BeatSaberObjects
    {
        #region PlayerDataModel
        private static PlayerDataModel playerDataModelField;
        public static PlayerDataModel playerDataModel
        {
            get
            {
                // Resources.FindObjectsOfTypeAll also returns inactive objects. If nothing is
                // found, the field stays null and the search runs again on the next access.
                if (playerDataModelField == null)
                    playerDataModelField = Resources.FindObjectsOfTypeAll<PlayerDataModel>().FirstOrDefault();
                return playerDataModelField;
            }
        }
        #endregion

        #region CoreGameHUDController
        private static CoreGameHUDController coreGameHUDControllerField;
        public static CoreGameHUDController coreGameHUDController
        {
            get
            {
                // The cache is dropped when its object is no longer active and enabled. The loop
                // stores each candidate and stops at the first active one. If none is active, the
                // last one found is kept. If none exists at all, the old value stays.
                if (coreGameHUDControllerField == null || !coreGameHUDControllerField.isActiveAndEnabled)
                {
                    foreach (CoreGameHUDController x in Resources.FindObjectsOfTypeAll<CoreGameHUDController>())
                    {
                        if ((coreGameHUDControllerField = x).isActiveAndEnabled)
                            break;
                    }
                }
                return coreGameHUDControllerField;
            }
        }
        #endregion

        #region GameEnergyUIPanel
        private static GameEnergyUIPanel gameEnergyUIPanelField;
        public static GameEnergyUIPanel gameEnergyUIPanel
        {
            get
            {
                if (gameEnergyUIPanelField == null)
                    gameEnergyUIPanelField = Resources.FindObjectsOfTypeAll<GameEnergyUIPanel>().FirstOrDefault();
                return gameEnergyUIPanelField;
            }
        }
        #endregion

        #region Materials and Shaders
        private static Material uiNoGlowMaterialField;
        public static Material uiNoGlow
        {
            get
            {
                // Picked by material name from every loaded material. The result is null when no
                // material has that name.
                if (uiNoGlowMaterialField == null)
                    uiNoGlowMaterialField = Resources.FindObjectsOfTypeAll<Material>()
                        .Where(x => x.name == "UINoGlow").FirstOrDefault();
                return uiNoGlowMaterialField;
            }
        }

        private static Material uiGlowMaterialField;
        public static Material uiGlow
        {
            get
            {
                // One material is made from the UI/Default shader and reused on every call.
                // AccuracyCounter puts it on the circle while the score is above the best.
                if (uiGlowMaterialField == null)
                    uiGlowMaterialField = new Material(Shader.Find("UI/Default"));
                return uiGlowMaterialField;
            }
        }

        private static Shader noGlowShaderField;
        public static Shader textNoGlowShader
        {
            get
            {
                // Shader.Find returns null for an unknown name, so a failed lookup is tried again
                // on each access.
                if (noGlowShaderField == null)
                    noGlowShaderField = Shader.Find("TextMeshPro/Mobile/Distance Field Zero Alpha Write");
                return noGlowShaderField;
            }
        }

        private static Shader glowShaderField;
        public static Shader textGlowShader
        {
            get
            {
                if (glowShaderField == null)
                    glowShaderField = Shader.Find("TextMeshPro/Mobile/Distance Field");
                return glowShaderField;
            }
        }
        #endregion

        #region Sprites
        private static Sprite multiplierProgressImageSpriteField;
        public static Sprite multiplierProgressImageSprite
        {
            get
            {
                // The sprite comes from the private _multiplierProgressImage of the first
                // multiplier controller found. If no controller exists, the result stays null.
                if (multiplierProgressImageSpriteField == null)
                    multiplierProgressImageSpriteField = Resources.FindObjectsOfTypeAll<ScoreMultiplierUIController>().FirstOrDefault()
                        ?.GetField<Image, ScoreMultiplierUIController>("_multiplierProgressImage").sprite;
                return multiplierProgressImageSpriteField;
            }
        }

        private static Sprite energyBarSpriteField;
        public static Sprite energyBarSprite
        {
            get
            {
                // Every step is null-conditional, so a missing panel or image gives null rather
                // than an exception.
                if (energyBarSpriteField == null)
                    energyBarSpriteField = gameEnergyUIPanel?.GetField<Image, GameEnergyUIPanel>("_energyBar")?.sprite;
                return energyBarSpriteField;
            }
        }
        #endregion

        #region ScoreController
        private static ScoreController scoreControllerField;
        public static ScoreController scoreController
        {
            get
            {
                // FindObjectOfType returns only active objects, so this stays null until an active
                // score controller exists.
                if (scoreControllerField == null)
                    scoreControllerField = Object.FindObjectOfType<ScoreController>();
                return scoreControllerField;
            }
        }
        #endregion

        #region GameplayModifiersDropdown
        private static GameplayModifiersPanelController gameplayModifiersDropdownField;
        public static GameplayModifiersPanelController gameplayModifiersDropdown
        {
            get
            {
                if (gameplayModifiersDropdownField == null)
                    gameplayModifiersDropdownField = Object.FindObjectOfType<GameplayModifiersPanelController>();
                return gameplayModifiersDropdownField;
            }
        }

        private static GameplayModifiersModelSO gameplayModifiersModelSOField;
        public static GameplayModifiersModelSO gameplayModifiersModelSO
        {
            get
            {
                if (gameplayModifiersModelSOField == null)
                {
                    // The modifiers model is taken from the modifiers panel first. The score
                    // controller's copy is used only when the panel gives nothing.
                    gameplayModifiersModelSOField = gameplayModifiersDropdown
                        ?.GetField<GameplayModifiersModelSO, GameplayModifiersPanelController>("_gameplayModifiersModel");

                    if (gameplayModifiersModelSOField == null)
                    {
                        gameplayModifiersModelSOField = scoreController
                            ?.GetField<GameplayModifiersModelSO, ScoreController>("_gameplayModifiersModel");
                    }
                }
                return gameplayModifiersModelSOField;
            }
        }
        #endregion

        #region ComboController
        private static ComboController comboControllerField;
        public static ComboController comboController
        {
            get
            {
                if (comboControllerField == null)
                    comboControllerField = Object.FindObjectOfType<ComboController>();
                return comboControllerField;
            }
        }
        #endregion

        #region BeatmapObjectManager
        private static ScoreController beatmapObjectManagerScoreControllerField;
        private static BeatmapObjectManager beatmapObjectManagerField;
        public static BeatmapObjectManager beatmapObjectManager
        {
            get
            {
                // The stored score controller is only tested for null here. Once it is destroyed,
                // the manager is fetched again from the current score controller, even if the old
                // manager reference is still set.
                if (beatmapObjectManagerScoreControllerField == null || beatmapObjectManagerField == null)
                {
                    beatmapObjectManagerField = scoreController
                        ?.GetField<BeatmapObjectManager, ScoreController>("_beatmapObjectManager");
                    beatmapObjectManagerScoreControllerField = scoreController;
                }
                return beatmapObjectManagerField;
            }
        }
        #endregion

        #region RelativeScoreAndImmediateRankCounter
        private static RelativeScoreAndImmediateRankCounter relativeScoreAndImmediateRankCounterField;
        public static RelativeScoreAndImmediateRankCounter relativeScoreAndImmediateRankCounter
        {
            get
            {
                if (relativeScoreAndImmediateRankCounterField == null)
                    relativeScoreAndImmediateRankCounterField = Object.FindObjectOfType<RelativeScoreAndImmediateRankCounter>();
                return relativeScoreAndImmediateRankCounterField;
            }
        }
        #endregion

        #region AudioTimeSyncController
        private static AudioTimeSyncController audioTimeSyncControllerField;
        public static AudioTimeSyncController audioTimeSyncController
        {
            get
            {
                if (audioTimeSyncControllerField == null)
                    audioTimeSyncControllerField = Object.FindObjectOfType<AudioTimeSyncController>();
                return audioTimeSyncControllerField;
            }
        }
        #endregion

        #region ResultsViewController
        private static SoloFreePlayFlowCoordinator soloFreePlayFlowCoordinatorField;
        public static SoloFreePlayFlowCoordinator soloFreePlayFlowCoordinator
        {
            get
            {
                if (soloFreePlayFlowCoordinatorField == null)
                    soloFreePlayFlowCoordinatorField = Resources.FindObjectsOfTypeAll<SoloFreePlayFlowCoordinator>().FirstOrDefault();
                return soloFreePlayFlowCoordinatorField;
            }
        }

        private static ResultsViewController resultsViewControllerField;
        public static ResultsViewController resultsViewController
        {
            get
            {
                // The results view is the coordinator's private _resultsViewController. It stays
                // null until a coordinator exists.
                if (resultsViewControllerField == null)
                    resultsViewControllerField = soloFreePlayFlowCoordinator
                        ?.GetField<ResultsViewController, SoloFreePlayFlowCoordinator>("_resultsViewController");
                return resultsViewControllerField;
            }
        }
        #endregion

        #region GameScenesManager
        private static GameScenesManager gameScenesManagerField;
        public static GameScenesManager gameScenesManager
        {
            get
            {
                if (gameScenesManagerField == null)
                    gameScenesManagerField = Resources.FindObjectsOfTypeAll<GameScenesManager>().FirstOrDefault();
                return gameScenesManagerField;
            }
        }
        #endregion

        #region LevelSelectionNavigationController
        private static LevelSelectionNavigationController levelSelectionNavigationControllerField;
        public static LevelSelectionNavigationController levelSelectionNavigationController
        {
            get
            {
                if (levelSelectionNavigationControllerField == null)
                    levelSelectionNavigationControllerField = Resources.FindObjectsOfTypeAll<LevelSelectionNavigationController>().FirstOrDefault();
                return levelSelectionNavigationControllerField;
            }
        }
        #endregion

        #region BeatmapData & AllBeatmapDataItems
        private static IReadonlyBeatmapData? beatmapDataField;
        private static GameSongController? _gameSongController;
        public static IReadonlyBeatmapData? beatmapData
        {
            get
            {
                // The data is rebuilt when either cache is null, including after the level's
                // GameSongController is destroyed.
                if (_gameSongController == null || beatmapDataField == null)
                {
                    _gameSongController = Object.FindObjectOfType<GameSongController>();
                    // Outside a level, where no GameSongController exists, both are null.
                    beatmapDataField = _gameSongController
                        ?.GetField<BeatmapCallbacksController, GameSongController>("_beatmapCallbacksController")
                        ?.GetField<IReadonlyBeatmapData, BeatmapCallbacksController>("_beatmapData");

                    // Only scorable items are kept: normal notes, arc heads and tails (bombs, which
                    // have no colour, left out), and burst sliders. The result is sorted by time.
                    allBeatmapDataItemsField = beatmapDataField?.allBeatmapDataItems
                        .Where(x => x is NoteData && ((NoteData)x).colorType != ColorType.None
                            && (((NoteData)x).scoringType == NoteData.ScoringType.Normal
                            || ((NoteData)x).scoringType == NoteData.ScoringType.ArcHead
                            || ((NoteData)x).scoringType == NoteData.ScoringType.ArcTail)
                                || x is SliderData && ((SliderData)x).sliderType == SliderData.Type.Burst)
                        .OrderBy(x => x.time)
                        .ToList();

                    // The walk goes backwards, so removing at i or inserting after i never moves
                    // an index still to be visited. A null list starts the walk at -1 and skips
                    // it.
                    for (int i = (allBeatmapDataItemsField?.Count ?? 0) - 1; i >= 0; i--)
                    {
                        if (allBeatmapDataItemsField[i] is NoteData noteData)
                        {
                            if (IsFakeNoteData(noteData))
                                allBeatmapDataItemsField.RemoveAt(i);
                        }
                        else if (allBeatmapDataItemsField[i] is SliderData sliderData)
                        {
                            // A burst slider with sliceCount 4 gets 3 more copies right after it,
                            // so it appears 4 times in a row, once per slice. The time order is
                            // kept.
                            for (int j = 1; j < sliderData.sliceCount; j++)
                                allBeatmapDataItemsField.Insert(i + 1, sliderData);
                        }
                    }
                }
                return beatmapDataField;
            }
        }

        /// <summary>
        /// Only objects whose runtime type is named CustomNoteData are checked. Their customData
        /// property is read through reflection as a string-keyed dictionary. The note counts as
        /// fake when the found flag is the boolean true. Because of the short-circuit, a present
        /// NE_fake hides _fake: NE_fake=false with _fake=true is not fake.
        /// </summary>
        private static bool IsFakeNoteData(NoteData noteData)
        {
            var type = noteData.GetType();
            if (type.Name == "CustomNoteData")
            {
                var customData = type.GetProperty("customData")?.GetValue(noteData) as IDictionary<string, object>;
                if (customData != null && (customData.TryGetValue("NE_fake", out object? value) || customData.TryGetValue("_fake", out value))
                    && value is bool && (bool)value)
                {
                    return true;
                }
            }
            return false;
        }

        private static List<BeatmapDataItem>? allBeatmapDataItemsField;
        public static List<BeatmapDataItem>? allBeatmapDataItems
        {
            get
            {
                // Reading beatmapData is done only for its side effect of rebuilding the list.
                if (_gameSongController == null || beatmapDataField == null || allBeatmapDataItemsField == null)
                    _ = beatmapData;
                return allBeatmapDataItemsField;
            }
        }
        #endregion
    }
}
