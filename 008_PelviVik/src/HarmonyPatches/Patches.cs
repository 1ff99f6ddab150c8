/*
 * Harmony postfixes that pass Beat Saber game events to the plugin's BeatSaber class and rewrite
 * the results screen. The four scene-transition Init patches report each level start with its
 * mode, map and modifiers. The results-preparation patch hands on the finished
 * LevelCompletionResults, and the multiplayer menu patch reports a resume when a pause is
 * recorded. The results-view patch reads state held by BeatSaber to refill the score text and add
 * a submission-disabled notice. Every postfix catches and logs its own exceptions, so none reaches
 * the patched game method.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using TMPro;
using HMUI;

namespace PelviVik.HarmonyPatches
{
	[HarmonyPatch(typeof(MultiplayerLocalActivePlayerInGameMenuViewController), "HideMenu")]
	class MultiplayerLocalActivePlayerInGameMenuViewControllerHideMenu
	{
		/// <summary>
		/// Runs once the menu has been hidden; if a pause is recorded it signals will-resume and
		/// then resume, in that order.
		/// </summary>
		static void Postfix()
		{
			try
			{
				if (PelviVik.BeatSaber.inPause)
				{
					PelviVik.BeatSaber.OnPauseWillResume();
					PelviVik.BeatSaber.OnPauseResume();
				}
			}
			catch (System.Exception ex)
			{
				PelviVik.Logger.Critical(ex);
			}
		}
	}

	/// <summary>
	/// Has no HarmonyPatch attribute, so PatchAll skips it; HarmonyHelper applies it through Patch,
	/// and the target type is looked up by name at runtime.
	/// </summary>
	static class PersistentCallOnAfterDeserialize
	{
        static Type _persistentCallType;
        static MethodInfo _onAfterDeserializeMethod;
        static FieldInfo _targetAssemblyTypeNameField;

        internal static bool Patch(Harmony harmony)
        {  
            try
            {
        		// throwOnError makes a missing type throw here, so control goes to the catch and
        		// Patch returns false instead of going on with a null type.
        		_persistentCallType = Type.GetType("UnityEngine.Events.PersistentCall, UnityEngine.CoreModule", throwOnError: true);
                // Wrapping Postfix in a delegate gets its MethodInfo without naming the method in
                // a string.
                MethodInfo postfixMethodInfo = new Action<object>(Postfix).GetMethodInfo();

                _onAfterDeserializeMethod = _persistentCallType.GetMethod("OnAfterDeserialize", BindingFlags.Instance | BindingFlags.Public);
                _targetAssemblyTypeNameField = _persistentCallType.GetField("m_TargetAssemblyTypeName", BindingFlags.Instance | BindingFlags.NonPublic);
                
                harmony.Patch(_onAfterDeserializeMethod, postfix: new HarmonyMethod(postfixMethodInfo));
                
				Logger.Debug($"PersistentCall patched");
                
                return true;
            }
            catch (Exception ex)
            {
                Logger.Critical($"Error applying Harmony patches to PersistentCall: {ex.Message}");
                Logger.Critical(ex);
            }
            return false;
        }

        /// <summary>
        /// Priority 1 sits near the bottom of Harmony's ordering, so this postfix runs after most
        /// others on OnAfterDeserialize.
        /// </summary>
        [HarmonyPriority(1)]
        static void Postfix(object __instance)
        {
            try
            {
                // Clears the private target assembly type name on each PersistentCall as it is
                // deserialized; a failure is logged for that instance only.
                _targetAssemblyTypeNameField.SetValue(__instance, null);
            }
            catch (System.Exception ex)
            {
                Logger.Critical(ex);
            }
        }
    }

	[HarmonyPatch(typeof(PrepareLevelCompletionResults), "FillLevelCompletionResults")]
	class PrepareLevelCompletionResultsFillLevelCompletionResults
	{
		/// <summary>
		/// __result is taken by ref, so the BeatSaber handler can change the results the game
		/// returns.
		/// </summary>
		static void Postfix(ref LevelCompletionResults __result)
		{
			try
			{
				// after modifierSongScore/modifiedScore are calculated
				PelviVik.BeatSaber.PrepareLevelCompletionResults(ref __result);
			}
			catch (System.Exception ex)
			{
				PelviVik.Logger.Critical(ex);
			}
		}
	}

	[HarmonyPatch(typeof(ResultsViewController), "SetDataToUI")]
	class ResultsViewControllerSetDataToUI : ResultsViewController
	{
		/// <summary>
		/// HarmonyAfter runs this after the BS-Utils postfix, so that patch's banner text is
		/// already in place. The parameters with four leading underscores are Harmony's injection
		/// of the controller's private fields, e.g. ____rankText is _rankText.
		/// </summary>
		[HarmonyAfter("com.kyle1413.BeatSaber.BS-Utils")]
		static void Postfix(ref TextMeshProUGUI ____rankText, ref GameObject ____clearedBannerGo,
			ref GameObject ____failedBannerGo, GameObject ____clearedPanel,
			TextMeshProUGUI ____scoreText, TextMeshProUGUI ____goodCutsPercentageText,
			TextMeshProUGUI ____comboText, GameObject ____newHighScoreText)
		{
			try
			{
				// The game's UI is left untouched unless submission was disabled.
				if (PelviVik.BeatSaber.submissionDisabled == false)
				{
					return;
				}
				
				// Only a cleared level gets its score, rank, hit and combo text rewritten from the
				// stored results; a failed level gets just the banner notice.
				bool isCleared = (PelviVik.BeatSaber.levelEndStateType == LevelCompletionResults.LevelEndStateType.Cleared);

				if (isCleared)
				{
					____scoreText.text = ScoreFormatter.Format(PelviVik.BeatSaber.levelCompletionResults.modifiedScore);
					____rankText.text = RankModel.GetRankName(PelviVik.BeatSaber.levelCompletionResults.rank);

					// The total counts every note outcome: 90 good, 6 missed and 4 bad cuts give
					// 100.
					int totalAmountOfHits = PelviVik.BeatSaber.levelCompletionResults.goodCutsCount
						+ PelviVik.BeatSaber.levelCompletionResults.missedCount
						+ PelviVik.BeatSaber.levelCompletionResults.badCutsCount;
					
					// With those numbers this shows "90 / 100", the total in half-size rich text.
					____goodCutsPercentageText.text = string.Format("{0}<size=50%> / {1}</size>", PelviVik.BeatSaber.levelCompletionResults.goodCutsCount, totalAmountOfHits);
			
					// A full combo shows the localized label alone; otherwise the max-combo label
					// is followed by the number.
					____comboText.text = PelviVik.BeatSaber.levelCompletionResults.fullCombo
						? Polyglot.Localization.Get("STATS_FULL_COMBO")
						: Polyglot.Localization.Get("STATS_MAX_COMBO") + " " + PelviVik.BeatSaber.levelCompletionResults.maxCombo;

					____newHighScoreText.SetActive(false);
					____clearedPanel.SetActive(true);
				}

				// The notice goes on whichever banner is active, falling back to the failed banner
				// when the cleared one is not.
				GameObject clearedFailedBannerGo = ____clearedBannerGo.activeInHierarchy ? ____clearedBannerGo : ____failedBannerGo;

				CurvedTextMeshPro curvedText = clearedFailedBannerGo.GetComponentInChildren<CurvedTextMeshPro>();

				// Works the same with multiple mods
				string disabledModNames = string.Join(", ", PelviVik.BeatSaber.submissionDisabledMods);

				// If the notice is already present, only the names are appended after a comma, so
				// repeated calls extend one notice instead of adding a second.
				if (curvedText.text.Contains("Score Submission Disabled by:"))
				{
					curvedText.text += ", " + disabledModNames;
				}
				else
				{
					// First notice: a new line in red, half-size bold text; the banner colour
					// becomes white and word wrapping is turned off so the line does not wrap.
					curvedText.text += "  \r\n" + "<color=#ff0000ff><size=50%><b>" + "Score Submission Disabled by: " + disabledModNames;
					curvedText.color = Color.white;
					curvedText.enableWordWrapping = false;
					// Hides the banner's child named BG.
					clearedFailedBannerGo.transform.Find("BG").gameObject?.SetActive(false);
				}
			}
			catch (System.Exception ex)
			{
				PelviVik.Logger.Critical(ex);
			}
		}
	}

	[HarmonyPatch(typeof(StandardLevelScenesTransitionSetupDataSO), "Init")]
	class StandardLevelScenesTransitionSetupDataSOInit
	{
		/// <summary>
		/// Standard and multiplayer Init hand the same arguments to one shared handler, practice
		/// settings included.
		/// </summary>
		static void Postfix(StandardLevelScenesTransitionSetupDataSO __instance,
			string gameMode, IPreviewBeatmapLevel previewBeatmapLevel,
			IDifficultyBeatmap difficultyBeatmap, GameplayModifiers gameplayModifiers, PracticeSettings practiceSettings)
		{
			try
			{
				BeatSaber.OnLevelInit(__instance, gameMode, previewBeatmapLevel,
					difficultyBeatmap, gameplayModifiers, practiceSettings);
			}
			catch (System.Exception ex)
			{
				PelviVik.Logger.Critical(ex);
			}
		}
	}

	[HarmonyPatch(typeof(MultiplayerLevelScenesTransitionSetupDataSO), "Init")]
	class MultiplayerLevelScenesTransitionSetupDataSOInit
	{
		static void Postfix(MultiplayerLevelScenesTransitionSetupDataSO __instance,
			string gameMode, IPreviewBeatmapLevel previewBeatmapLevel,
			IDifficultyBeatmap difficultyBeatmap, GameplayModifiers gameplayModifiers, PracticeSettings practiceSettings)
		{
			try
			{
				BeatSaber.OnLevelInit(__instance, gameMode, previewBeatmapLevel,
					difficultyBeatmap, gameplayModifiers, practiceSettings);
			}
			catch (System.Exception ex)
			{
				Logger.Critical(ex);
			}
		}
	}

	[HarmonyPatch(typeof(MissionLevelScenesTransitionSetupDataSO), "Init")]
	class MissionLevelScenesTransitionSetupDataSOInit
	{
		static void Postfix(MissionLevelScenesTransitionSetupDataSO __instance,
			string missionId, IPreviewBeatmapLevel previewBeatmapLevel,
			IDifficultyBeatmap difficultyBeatmap, GameplayModifiers gameplayModifiers)
		{
			try
			{
				// Missions have no practice settings, so null is passed and the mission id fills
				// the game-mode slot.
				BeatSaber.OnLevelInit(__instance, missionId, previewBeatmapLevel,
					difficultyBeatmap, gameplayModifiers, null);
			}
			catch (System.Exception ex)
			{
				Logger.Critical(ex);
			}
		}
	}

	[HarmonyPatch(typeof(TutorialScenesTransitionSetupDataSO), "Init")]
	class TutorialScenesTransitionSetupDataSOInit
	{
		static void Postfix(TutorialScenesTransitionSetupDataSO __instance)
		{
			try
			{
				// Tutorial Init carries no level data: the handler gets an empty mode and null
				// map, difficulty, modifiers and practice settings.
				BeatSaber.OnLevelInit(__instance, "", null, null, null, null);
			}
			catch (System.Exception ex)
			{
				Logger.Critical(ex);
			}
		}
	}
}
