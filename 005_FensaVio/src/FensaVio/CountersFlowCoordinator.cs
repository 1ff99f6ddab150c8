/*
 * Gives the mod a main-menu button that opens its settings screen. The button is kept in a static
 * field, so registering twice adds it only once and unregistering clears it for the next
 * registration. A click creates this coordinator and presents it from the main flow coordinator.
 * On first activation it sets the title, shows the back button and creates the settings view. The
 * back button dismisses it again.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.MenuButtons;
using HMUI;

namespace FensaVio
{
    /// <summary>
    /// Presents the settings screen from the mod's main-menu button.
    /// </summary>
    internal class CountersFlowCoordinator : FlowCoordinator
    {
        private static MenuButton _menuButton;
        private SettingViewController _settingViewController;

        internal static void RegisterMenuButton()
        {
            // Registered once; OnEnable may run again after a dynamic re-enable.
            if (_menuButton == null)
            {
                _menuButton = new MenuButton(Plugin.DisplayName, "HUD counters settings", PresentSettings, true);
                MenuButtons.instance.RegisterButton(_menuButton);
            }
        }

        internal static void UnregisterMenuButton()
        {
            if (_menuButton != null)
            {
                MenuButtons.instance.UnregisterButton(_menuButton);
                _menuButton = null;
            }
        }

        private static void PresentSettings()
        {
            BeatSaberUI.MainFlowCoordinator.PresentFlowCoordinator(BeatSaberUI.CreateFlowCoordinator<CountersFlowCoordinator>());
        }

        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            // Later activations reuse the view made here.
            if (firstActivation)
            {
                SetTitle(Plugin.DisplayName);
                showBackButton = true;
                _settingViewController = BeatSaberUI.CreateViewController<SettingViewController>();
                ProvideInitialViewControllers(_settingViewController);
            }
        }

        protected override void BackButtonWasPressed(ViewController topViewController)
        {
            BeatSaberUI.MainFlowCoordinator.DismissFlowCoordinator(this);
        }
    }
}
