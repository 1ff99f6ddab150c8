/*
 * Flow coordinator that shows the settings screen from a main menu button. AddMenuButton and
 * RemoveMenuButton are guarded by the stored button, so repeated calls do nothing. Pressing the
 * button creates the coordinator once and presents it over the main flow coordinator. The settings
 * view controller is also created once and kept in a static field, and the back button dismisses
 * the coordinator.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.MenuButtons;
using HMUI;
using CalroLin.Settings;
using PelviVik;
using System;
using UnityEngine;
internal class ModFlowCoordinator : FlowCoordinator
{
  internal static ModFlowCoordinator Instance;
  protected static MenuButton SettingsMenuButton;
  protected static SettingViewController SettingsController;
  public static void AddMenuButton()
  {
    if (SettingsMenuButton != null)
      return;
    SettingsMenuButton = PelviVik.UI.RegisterButton(CalroLin.Plugin.title, new Action(ShowSettings));
  }

  public static void RemoveMenuButton()
  {
    if (SettingsMenuButton == null)
      return;
    PelviVik.UI.UnregisterButton(SettingsMenuButton);
    SettingsMenuButton = null;
  }

  private static void ShowSettings()
  {
    if (Instance == null)
      Instance = BeatSaberUI.CreateFlowCoordinator<ModFlowCoordinator>();
    BeatSaberUI.PresentFlowCoordinator(BeatSaberUI.MainFlowCoordinator, Instance, null, ViewController.AnimationDirection.Horizontal, false, false);
  }

  protected override void DidActivate
    (bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
  {
    // Setup runs only on first activation, because the title, back button and initial view stay on
    // the reused instance.
    if (!firstActivation)
      return;
    base.SetTitle(CalroLin.Plugin.title, ViewController.AnimationType.In);
    this.showBackButton = true;
    if (SettingsController == null)
      SettingsController = BeatSaberUI.CreateViewController<SettingViewController>();
    this.ProvideInitialViewControllers(SettingsController, null, null, null, null);
  }

  protected override void BackButtonWasPressed
    (ViewController topViewController)
  {
    BeatSaberUI.DismissFlowCoordinator(BeatSaberUI.MainFlowCoordinator, this);
  }
}
