/*
 * Adds a main-menu button that opens a settings screen through a flow coordinator showing one
 * settings view. The button, the coordinator and the view controller live in static fields, so
 * each is created once when first needed and reused on later clicks. RegisterButton must run
 * before UnregisterButton, which removes the stored button.
 */
using HMUI;
using UnityEngine;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.MenuButtons;

namespace RalnoTor
{
    internal class SettingFlowCoordinator : FlowCoordinator
    {
        internal static MenuButton _menuButton;
        internal static SettingFlowCoordinator _flowCoordinator;
        internal static SettingViewController _viewController;

        internal static void RegisterButton()
        {
            _menuButton = new MenuButton(Plugin.MenuName, "", OnMenuClick, true);
            MenuButtons.instance.RegisterButton(_menuButton);
        }

        internal static void UnregisterButton()
        {
            MenuButtons.instance.UnregisterButton(_menuButton);
        }

        internal static void OnMenuClick()
        {
            // Created lazily on the first click; later clicks present the same instance again.
            if (_flowCoordinator == null)
            {
                _flowCoordinator = BeatSaberUI.CreateFlowCoordinator<SettingFlowCoordinator>();
            }

            BeatSaberUI.PresentFlowCoordinator(BeatSaberUI.MainFlowCoordinator, _flowCoordinator);
        }

        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            // Title, back button and view are set up on the first activation only; later
            // presentations reuse them.
            if (firstActivation)
            {
                SetTitle(Plugin.MenuName);
                showBackButton = true;

                if (_viewController == null)
                {
                    _viewController = BeatSaberUI.CreateViewController<SettingViewController>();
                }

                ProvideInitialViewControllers(_viewController, null, null, null, null);
            }
        }

        protected override void BackButtonWasPressed(ViewController topViewController)
        {
            // Dismisses from the main flow coordinator, the same parent that OnMenuClick presents
            // it from.
            BeatSaberUI.DismissFlowCoordinator(BeatSaberUI.MainFlowCoordinator, this);
        }
    }
}
