/*
 * Answers questions about a beatmap and the player's setup: personal best as a fraction of the
 * maximum score, whether non-zero rotation events or track animation events appear, whether Noodle
 * Extensions or Chroma requirements apply, whether a custom note is selected, and whether a note
 * is flagged fake. CustomJSONData types are looked up by name when the class loads, and each use
 * checks them for null before relying on them. Reflection accessors are built lazily on first use
 * and then cached in static fields shared by all callers. Plugin-dependent checks first confirm
 * through the loader's enabled plugin list that the needed plugins are present.
 */
using HarmonyLib;
using IPA.Loader;
using IPA.Utilities;
using SongCore.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using static SongCore.Collections;
using Object = UnityEngine.Object;

namespace PelviVik
{
    public static class Beatmap
    {
        /// <summary>
        /// Null when CustomJSONData cannot be resolved, in which case HasAnimateTrack returns
        /// false.
        /// </summary>
        private static readonly Type customBeatmapDataType = Type.GetType("CustomJSONData.CustomBeatmap.CustomBeatmapData, CustomJSONData");
        /// <summary>
        /// Built on the first HasAnimateTrack call that sees a custom beatmap, then reused.
        /// </summary>
        private static FieldAccessor<object, System.Collections.IList>.Accessor customEventDatasAccessor;

        private static readonly Type customEventDataType = Type.GetType("CustomJSONData.CustomBeatmap.CustomEventData, CustomJSONData");
        private static PropertyAccessor<object, string>.Getter eventTypeGetter;
        
        /// <summary>
        /// Divides the stored high score by the highest possible score, so 900000 out of 1000000
        /// gives 0.9. The modifier model is used only when both modifier arguments are supplied.
        /// </summary>
        public static float GetPersonalBest(PlayerData playerData, IDifficultyBeatmap difficultyBeatmap, IReadonlyBeatmapData beatmapData, GameplayModifiersModelSO? gameplayModifiersModel = null, GameplayModifiers? gameplayModifiers = null)
        {
            int maxScore = ScoreModel.ComputeMaxMultipliedScoreForBeatmap(beatmapData);

#pragma warning disable CS0612 // Type or member is obsolete
            // A map with no scorable notes has a maximum of 0, so return 0 rather than divide by
            // zero.
            if (maxScore == 0)
                return 0f;

            if (gameplayModifiersModel != null && gameplayModifiers != null)
            {
                List<GameplayModifierParamsSO> modifiersModifierParam = gameplayModifiersModel.CreateModifierParamsList(gameplayModifiers);
                int modifiedScore = gameplayModifiersModel.GetModifiedScoreForGameplayModifiers(maxScore, modifiersModifierParam, 1.0f);
                // Keeps the larger of the two maxima, so a max of 1000 with a 1.1 multiplier
                // becomes 1100, while a 0.5 multiplier leaves 1000 as the denominator.
                maxScore = UnityEngine.Mathf.Max(maxScore, modifiedScore);
            }

            // The null-forgiving operator assumes stats already exist for this difficulty.
            int personalBest = playerData.GetPlayerLevelStatsData(difficultyBeatmap)!.highScore;
            return personalBest / (float)maxScore;
#pragma warning restore CS0612 // Type or member is obsolete
        }

        [Obsolete]
        public static bool IsRotationMap(IReadonlyBeatmapData beatmapData)
        {
            foreach (BeatmapDataItem item in beatmapData.allBeatmapDataItems)
            {
                // A rotation event whose value is 0 does not count; the scan stops at the first
                // non-zero one.
                if (item is SpawnRotationBeatmapEventData rotationEvent && rotationEvent.rotation != 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasRotationEvent(IReadonlyBeatmapData beatmapData)
        {
            foreach (BeatmapDataItem item in beatmapData.allBeatmapDataItems)
            {
                // Same test as IsRotationMap: only a non-zero rotation makes the result true.
                if (item is SpawnRotationBeatmapEventData rotationEvent && rotationEvent.rotation != 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasAnimateTrack(IReadonlyBeatmapData beatmapData)
        {
            // Exact type comparison, so only data whose runtime type is the custom beatmap type is
            // inspected.
            if (customBeatmapDataType != null && beatmapData.GetType() == customBeatmapDataType)
            {
                try
                {
                    // The private event list is read through a field accessor because the type is
                    // only known at runtime.
                    if (customEventDatasAccessor == null)
                        customEventDatasAccessor = FieldAccessor<object, System.Collections.IList>.GetAccessor(customBeatmapDataType, "_customEventDatas");

                    object obj = beatmapData;
                    foreach (object? item in customEventDatasAccessor(ref obj))
                    {
                        // The getter is created only once there is at least one event to read.
                        if (eventTypeGetter == null)
                            eventTypeGetter = PropertyAccessor<object, string>.GetGetter(customEventDataType, "eventType");

                        object eventData = item;
                        string eventType = eventTypeGetter(ref eventData);
                        // Either event type is enough to treat the map as animating tracks.
                        if (eventType == "AnimateTrack" || eventType == "AssignPlayerToTrack")
                            return true;
                    }
                }
                catch (Exception ex)
                {
                    // Reflection failures are logged and the method falls through to false.
                    Logger.Critical(ex);
                }
            }

            return false;
        }

        private static bool RequiresNoodleExtensions(IDifficultyBeatmap difficultyBeatmap)
        {
            ExtraSongData.DifficultyData difficulty = RetrieveDifficultyData(difficultyBeatmap);
            // Comparing with true turns a null anywhere in the chain into false.
            return difficulty?.additionalDifficultyData?._requirements?.Any((string requirement) => requirement == "Noodle Extensions") == true;
        }

        public static bool IsNoodleMap(IDifficultyBeatmap difficultyBeatmap)
        {
            // Both SongCore and NoodleExtensions must be enabled; otherwise the result is false
            // without reading SongCore difficulty data.
            if (PluginManager.EnabledPlugins.Any((PluginMetadata plugin) => plugin.Name == "SongCore") && PluginManager.EnabledPlugins.Any((PluginMetadata plugin) => plugin.Name == "NoodleExtensions"))
            {
                return RequiresNoodleExtensions(difficultyBeatmap);
            }

            return false;
        }

        private static bool RequiresChroma(IDifficultyBeatmap difficultyBeatmap)
        {
            ExtraSongData.DifficultyData difficulty = RetrieveDifficultyData(difficultyBeatmap);
            // As with Noodle, a missing difficulty, data or requirement list yields false.
            return difficulty?.additionalDifficultyData?._requirements?.Any((string requirement) => requirement == "Chroma") == true;
        }

        public static bool IsChromaMap(IDifficultyBeatmap difficultyBeatmap)
        {
            // Requires SongCore and Chroma to be enabled before checking the requirement list.
            if (PluginManager.EnabledPlugins.Any((PluginMetadata plugin) => plugin.Name == "SongCore") && PluginManager.EnabledPlugins.Any((PluginMetadata plugin) => plugin.Name == "Chroma"))
            {
                return RequiresChroma(difficultyBeatmap);
            }

            return false;
        }

        public static bool IsCustomNoteSelected()
        {
            // The reflective lookup runs only when the CustomNotes plugin is enabled.
            if (PluginManager.EnabledPlugins.Any((PluginMetadata plugin) => plugin.Name == "CustomNotes"))
                return IsCustomNoteSelectedReally();
            return false;
        }

        private static bool IsCustomNoteSelectedReally()
        {
            BeatSaberMarkupLanguage.ViewControllers.BSMLResourceViewController? resourcesViewController = null;
            // First tries a GameObject named NoteListViewController and takes its component of the
            // same name.
            if (GameObjects.FindGameObject("NoteListViewController", out UnityEngine.GameObject gObject, true, false))
            {
                resourcesViewController = gObject.GetComponent("NoteListViewController") as BeatSaberMarkupLanguage.ViewControllers.BSMLResourceViewController;
            }
            // Fallback: scans every loaded BSMLResourceViewController and takes the first whose
            // runtime type name matches the CustomNotes note list controller.
            if (resourcesViewController == null)
            {
                // We're going to try to manually find the resource view controller
                BeatSaberMarkupLanguage.ViewControllers.BSMLResourceViewController[] resourcesViewControllers = UnityEngine.Resources.FindObjectsOfTypeAll<BeatSaberMarkupLanguage.ViewControllers.BSMLResourceViewController>();
                for (int i = 0; i < resourcesViewControllers.Length; i++)
                {
                    BeatSaberMarkupLanguage.ViewControllers.BSMLResourceViewController controller = resourcesViewControllers[i];
                    if (controller.GetType().ToString() == "CustomNotes.Settings.UI.NoteListViewController")
                    {
                        resourcesViewController = controller;
                        break;
                    }
                }
            }
            if (resourcesViewController == null)
            {
                Logger.Debug("NoteAssetLoader not found");
                return false;
            }
            // Reads the private loader field reflectively; a missing field or a null value makes
            // the result false.
            var loader = resourcesViewController.GetType().GetField("_noteAssetLoader", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(resourcesViewController);
            if (loader == null)
                return false;
            var note = loader.GetType().GetProperty("SelectedNote")?.GetValue(loader);
            // A SelectedNote value above zero counts as selected, so 0 reports false.
            return (int)note > 0;
        }

        private static readonly Type customNoteDataType = Type.GetType("CustomJSONData.CustomBeatmap.CustomNoteData, CustomJSONData");
        private static PropertyAccessor<object, IDictionary<string, object>>.Getter customDataGetter;
        /// <summary>
        /// A note is fake when its customData holds "_fake" or "NE_fake" set to the boolean true;
        /// other value types do not count.
        /// </summary>
        public static bool IsFakeNote(BeatmapObjectData beatmapObjectData)
        {
            // Only notes whose runtime type is exactly the custom note type carry the customData
            // read below.
            if (customNoteDataType != null && beatmapObjectData.GetType() == customNoteDataType)
            {
                try
                {
                    if (customDataGetter == null)
                        customDataGetter = PropertyAccessor<object, IDictionary<string, object>>.GetGetter(customNoteDataType, "customData");

                    object obj = beatmapObjectData;
                    var customData = customDataGetter(ref obj);
                    // The as bool? cast yields null for non-boolean values, so the string "true"
                    // fails the check.
                    if (customData.TryGetValue("_fake", out object _fake) && _fake as bool? == true)
                        return true;
                    if (customData.TryGetValue("NE_fake", out object NE_fake) && NE_fake as bool? == true)
                        return true;
                }
                catch (Exception ex)
                {
                    // Any reflection or lookup error is logged and the note is treated as not
                    // fake.
                    Logger.Critical(ex);
                }
            }

            return false;
        }
    }
}
