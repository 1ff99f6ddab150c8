/*
 * Adds a menu button that opens a settings screen by presenting this flow coordinator over the
 * main flow coordinator, and dismisses it again on back. The static button field tracks whether
 * the button is registered, so repeated register or unregister calls do nothing.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.MenuButtons;
using LanvaLio;
using System;

internal class SettingsFlowCoordinator : HMUI.FlowCoordinator
{
	internal static SettingsFlowCoordinator Instance { get; private set; }

	public static void RegisterMenuButton()
	{
		// Registering only while no button is held keeps repeated calls from adding duplicate
		// buttons.
		if (SettingsFlowCoordinator.button == null)
		{
			SettingsFlowCoordinator.button = PelviVik.UI.RegisterButton(Plugin.title, new Action(SettingsFlowCoordinator.PresentSettingsFlow));
		}
	}

	public static void UnregisterMenuButton()
	{
		if (SettingsFlowCoordinator.button != null)
		{
			PelviVik.UI.UnregisterButton(SettingsFlowCoordinator.button);
			// Clearing the field lets a later RegisterMenuButton call register the button again.
			SettingsFlowCoordinator.button = null;
		}
	}

	internal static void PresentSettingsFlow()
	{
		BeatSaberUI.PresentFlowCoordinator(BeatSaberUI.MainFlowCoordinator, BeatSaberUI.CreateFlowCoordinator<SettingsFlowCoordinator>(), null, HMUI.ViewController.AnimationDirection.Horizontal, false, false);
	}

	protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
	{
		// Title, back button and initial view are set only on the first activation, and later
		// activations keep them.
		if (firstActivation)
		{
			base.showBackButton = true;
			base.SetTitle(Plugin.title, HMUI.ViewController.AnimationType.In);
			// A settings view controller is created only when no instance exists yet.
			if (SettingViewController.instance == null)
			{
				BeatSaberUI.CreateViewController<SettingViewController>();
			}
			base.ProvideInitialViewControllers(SettingViewController.instance, null, null, null, null);
		}
	}

	protected override void BackButtonWasPressed(HMUI.ViewController topViewController)
	{
		// Dismisses with the same horizontal direction used when presenting.
		BeatSaberUI.DismissFlowCoordinator(BeatSaberUI.MainFlowCoordinator, this, null, HMUI.ViewController.AnimationDirection.Horizontal, false);
	}

	private static MenuButton button;
}
