/*
 * Harmony prefixes that change pausing while the multiplayer room is in the Playing state;
 * otherwise each returns true so the game's own method runs. They stop the level from starting
 * paused and replace the pause menu with one that has no restart button and disables the sabers.
 * They also handle the menu and continue buttons by hiding the menu themselves and removing the
 * PlayerTransformsFollower added when it was shown. GameplayManager flags choose between this path
 * and the game's normal one.
 */
using BeatSaberPlus_Multiplayer.Components;
using BeatSaberPlus_Multiplayer.Managers;
using BeatSaberPlus_Multiplayer.Network.Types;
using CP_SDK.Unity;
using HMUI;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using UnityEngine.UI;

namespace BeatSaberPlus_Multiplayer.Patches
{
    [HarmonyPatch(typeof(PauseController))]
    [HarmonyPatch("PauseGameOnStartupIfItShouldBePaused")]
    class PPauseController : PauseController
    {
        static internal bool Prefix()
        {
            // Returning false skips the original, so the level never starts paused in a Playing
            // room; a null RoomData is not Playing and leaves the original running.
            if (Network.NetworkManager.RoomData?.State == ERoomState.Playing)
                return false;
            return true;
        }
    }

    [HarmonyPatch(typeof(PauseMenuManager))]
    [HarmonyPatch("ShowMenu")]
    class PPauseMenuManagerShowMenu : PauseMenuManager
    {
        static internal bool Prefix(
            ref PauseMenuManager __instance,
            ref float ____disabledInteractionRemainingTime,
            ref PauseAnimationController ____pauseAnimationController,
            ref Transform ____pauseContainerTransform,
            ref EnvironmentSpawnRotation ____environmentSpawnRotation,
            ref Button ____backButton,
            ref Button ____restartButton,
            ref Button ____continueButton
        ) {
            // DoRegularFirstPause lets the game show its own menu instead.
            if (Network.NetworkManager.RoomData?.State == ERoomState.Playing && !GameplayManager.Instance.DoRegularFirstPause)
            {
                // Added once per menu object and removed again by the menu and continue prefixes.
                if (!__instance.gameObject.GetComponent<BeatSaberPlus_Multiplayer.Components.PlayerTransformsFollower>())
                    __instance.gameObject.AddComponent<BeatSaberPlus_Multiplayer.Components.PlayerTransformsFollower>();

                __instance.gameObject.SetActive(true);
                __instance.enabled = true;

                // Setting this to zero makes the buttons usable immediately.
                ____disabledInteractionRemainingTime = 0f;
                ____pauseAnimationController.StartEnterPauseAnimation();

                // Turns the menu around the y axis to match the environment's spawn rotation.
                ____pauseContainerTransform.eulerAngles = new Vector3(0f, ____environmentSpawnRotation.targetRotation, 0f);

                ____backButton.gameObject.SetActive(true);
                ____backButton.interactable = true;

                // Restart is hidden while back and continue stay active.
                ____restartButton.gameObject.SetActive(false);

                ____continueButton.gameObject.SetActive(true);
                ____continueButton.interactable = true;

                try
                {
                    // Takes the first SaberManager found, inactive ones included; any error is
                    // ignored so the menu still shows.
                    var saberManager = Resources.FindObjectsOfTypeAll<SaberManager>().FirstOrDefault();
                    if (saberManager)
                    {
                        saberManager.disableSabers = true;
                        saberManager.RefreshSabers();
                    }
                }
                catch (Exception) { }

                // Skips the original ShowMenu entirely.
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(PauseMenuManager))]
    [HarmonyPatch("MenuButtonPressed")]
    class PPauseMenuManagerMenuButtonPressed : PauseMenuManager
    {
        static internal bool Prefix(ref PauseMenuManager __instance)
        {
            // Without AllowOtherPauses the original MenuButtonPressed runs.
            if (Network.NetworkManager.RoomData?.State == ERoomState.Playing && GameplayManager.Instance.AllowOtherPauses)
            {
                __instance.enabled = false;
                __instance.gameObject.SetActive(false);

                PauseController pauseController = Resources.FindObjectsOfTypeAll<PauseController>().FirstOrDefault();
                // Forwards the press to the PauseController, as the game's own menu button
                // handling would.
                if (pauseController)
                    pauseController.HandlePauseMenuManagerDidPressMenuButton();

                PlayerTransformsFollower transformsFollower = __instance.gameObject.GetComponent<PlayerTransformsFollower>();
                if (transformsFollower)
                    UnityEngine.Object.Destroy(transformsFollower);

                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(PauseMenuManager))]
    [HarmonyPatch("ContinueButtonPressed")]
    class PPauseMenuManagerContinueButtonPressed : PauseMenuManager
    {
        static internal bool Prefix(ref PauseMenuManager __instance)
        {
            if (Network.NetworkManager.RoomData?.State == ERoomState.Playing)
            {
                // ForceNormalResume runs the original continue; otherwise, without
                // AllowOtherPauses, the continue button does nothing.
                if (GameplayManager.Instance.ForceNormalResume)
                    return true;

                if (!GameplayManager.Instance.AllowOtherPauses)
                    return false;

                __instance.enabled = false;
                __instance.gameObject.SetActive(false);

                PlayerTransformsFollower transformsFollower = __instance.gameObject.GetComponent<PlayerTransformsFollower>();
                if (transformsFollower)
                    UnityEngine.Object.Destroy(transformsFollower);

                try
                {
                    var saberManager = Resources.FindObjectsOfTypeAll<SaberManager>().FirstOrDefault();
                    if (saberManager)
                    {
                        // Re-enables the sabers disabled by the ShowMenu prefix.
                        saberManager.disableSabers = false;
                        saberManager.RefreshSabers();
                    }
                }
                catch (Exception) { }

                return false;
            }
            return true;
        }
    }
}
