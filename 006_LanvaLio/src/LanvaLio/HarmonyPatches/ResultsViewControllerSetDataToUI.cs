/*
 * Adds a review button to the standard results screen after a failed level. The postfix hides the
 * button unless the screen is the standard results view, the level failed, review is enabled and
 * the map is unrestricted. Otherwise, with the plugin enabled and its controller active, it clones
 * the restart button once, places it beside it, and labels it with the failure time. The button,
 * the results view and the failure time are kept in static fields for OnReview, which flags a
 * review request, sets the scrub offset just before the failure and restarts the level through the
 * active free play flow coordinator.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using System;
using Reflection = PelviVik.Reflection;
using TMPro;
using IPA.Loader;
using PelviVik;
using HMUI;

namespace LanvaLio.HarmonyPatches
{
    [HarmonyPatch(typeof(ResultsViewController), nameof(ResultsViewController.SetDataToUI))]
    internal class ResultsViewControllerSetDataToUI
    {
        /// <summary>
        /// Set by Postfix and read later by OnReview on click.
        /// </summary>
        private static float _failedAt;
        private static GameObject _reviewButtonGo;
        private static ResultsViewController _resultsViewController;

        private static string songTimeToString(float songTime)
        {
            int minutes = songTime.Minutes();
            int seconds = songTime.Seconds();
            // Clamped so a negative seconds value shows as 0; D2 pads to two digits, so minutes 2
            // and seconds 7 give 2:07.
            if (seconds < 0) seconds = 0;

            return string.Format("{0}:{1:D2}", minutes, seconds);
        }

        private static void Postfix(ResultsViewController __instance, GameObject ____failedBannerGo, Button ____restartButton, LevelCompletionResults ____levelCompletionResults)
        {
            try
            {
                if (__instance.gameObject.name != "StandardLevelResultsViewController" ||
                    BeatSaber.levelCompletionResults.levelEndStateType != LevelCompletionResults.LevelEndStateType.Failed ||
                    !PluginConfig.instance.reviewEnabled ||
                    RewinderManager.HasRestrictedMap())
                {
                    // The one button is reused across results screens, so it is hidden rather than
                    // destroyed.
                    if (_reviewButtonGo != null) _reviewButtonGo.SetActive(false);
                }
                else if (Plugin.enabled && LanvaLioController.instance != null && LanvaLioController.instance.isActiveAndEnabled &&
                    BeatSaber.levelCompletionResults.levelEndStateType == LevelCompletionResults.LevelEndStateType.Failed)
                {
                    // The clone and its click listener are set up only on first use; later screens
                    // just show it again.
                    if (_reviewButtonGo == null)
                    {
                        _reviewButtonGo = GameObject.Instantiate(____restartButton.gameObject);
                        _reviewButtonGo.transform.SetParent(____restartButton.transform.parent);
                        _reviewButtonGo.transform.localScale = ____restartButton.transform.localScale;
                        // Offset in the parent's local space from the restart button, so both sit
                        // side by side.
                        _reviewButtonGo.transform.localPosition = ____restartButton.transform.localPosition + new Vector3(38f, -8.7f, 0f);
                        _reviewButtonGo.transform.localRotation = ____restartButton.transform.localRotation;

                        RectTransform buttonRectTransform = _reviewButtonGo.GetComponent<RectTransform>();
                        // Width becomes 74 while the height is kept.
                        buttonRectTransform.sizeDelta = new Vector2(74f, buttonRectTransform.sizeDelta.y);

                        Button button = _reviewButtonGo.GetComponent<Button>();
                        // Clears runtime listeners on the clone so a click runs only OnReview.
                        button.onClick.RemoveAllListeners();
                        button.onClick.AddListener(OnReview);
                    }
                    else _reviewButtonGo.SetActive(true);

                    _resultsViewController = __instance;
                    // Refreshed on every failed result, so the label and OnReview use the latest
                    // failure.
                    _failedAt = ____levelCompletionResults.endSongTime;

                    // Passing true finds the text even on an inactive child.
                    _reviewButtonGo.GetComponentInChildren<CurvedTextMeshPro>(true).text = "Review with Rewinder at " + songTimeToString(_failedAt);
                }
            }
            catch (Exception e)
            {
                Plugin.Log(e);
            }
        }

        private static void OnReview()
        {
            // Calls a method of ResultsViewController by name through reflection.
            Reflection.InvokeMethod(_resultsViewController, "DisableResultEnvironmentController");

            LanvaLioController.instance.reviewRequested = true;

            // Starts 0.2 seconds before the failure; failing at 93.5 gives 93.3.
            LanvaLioController.instance.scrubOffset = _failedAt - 0.2f;

            GameObjects.FindComponent("SoloFreePlayFlowCoordinator", out SoloFreePlayFlowCoordinator solo, false, false, false);
            GameObjects.FindComponent("PartyFreePlayFlowCoordinator", out PartyFreePlayFlowCoordinator party, false, false, false);

            // Solo is checked first; if neither coordinator is activated, the click does not
            // restart the level.
            if (solo.isActivated) solo.HandleResultsViewControllerRestartButtonPressed(_resultsViewController);
            else if (party.isActivated) party.HandleResultsViewControllerRestartButtonPressed(_resultsViewController);
        }
    }
}
