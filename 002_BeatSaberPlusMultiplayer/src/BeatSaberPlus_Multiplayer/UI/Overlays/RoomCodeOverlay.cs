/*
 * Shows a small floating row of room controls in the menu: make the room private or public,
 * regenerate the room code, and toggle the room code's visibility. The panel is static, created
 * once by Show and reused. Show subscribes to NetworkManager.OnRoomUpdated and Hide unsubscribes,
 * so the buttons follow room changes only while the overlay is shown. Refresh picks which privacy
 * button is visible and which buttons are enabled from the room flags and the host.
 */
using BeatSaberPlus_Multiplayer.Managers;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using CP_SDK;
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.XUI;
using System;
using System.Linq;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Object = UnityEngine.Object;

namespace BeatSaberPlus_Multiplayer.UI.Overlays
{
    // The SDK's singleton, not the game's global one of the same name.
    using CP_SDK.Unity;
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    internal class RoomCodeOverlay : ViewController<RoomCodeOverlay>
    {
        private static CFloatingPanel m_FloatingPanel;
        private static RoomCodeOverlay m_FloatingPanelView;

        private XUISecondaryButton m_MakePrivateButton;
        private XUISecondaryButton m_MakePublicButton;
        private XUISecondaryButton m_RegenerateCodeButton;

        internal static void Show()
        {
            // Panel Creation
            if (!m_FloatingPanel)
            {
                GameObject l_Parent = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "ScreenContainer" && x.activeInHierarchy && (x.transform.parent?.parent?.name == "UI"));
                try
                {
                    m_FloatingPanel = CP_SDK.UI.UISystem.FloatingPanelFactory.Create("[UI.Overlays.RoomCodeOverlay]", l_Parent.transform);
                    m_FloatingPanelView = CP_SDK.UI.UISystem.CreateViewController<RoomCodeOverlay>();

                    // The panel is 30 by 8 units, placed right and up at (57, 47), with no
                    // background and no extra scaling.
                    m_FloatingPanel.SetSize(new Vector2(30f, 8f));
                    m_FloatingPanel.SetTransformDirect(new Vector3(57f, 47f, 0f), new Vector3(0f, 0f, 0f));
                    m_FloatingPanel.SetBackground(false, null);
                    m_FloatingPanel.SetViewController(m_FloatingPanelView);

                    // Scale itself
                    m_FloatingPanel.transform.localScale = 1f * Vector3.one;
                }
                catch (Exception l_Exception)
                {
                    Logger.Instance.Error("[UI.Overlays][RoomCodeOverlay.Show] Failed to create the FloatingPanel");
                    Logger.Instance.Error(l_Exception);
                }
            }
            // Panel Show
            if (m_FloatingPanel != null)
            {
                m_FloatingPanel.gameObject.SetActive(true);

                // Removing before adding keeps a single subscription when Show is called
                // repeatedly; without it each call would add another handler and Refresh would run
                // several times per update.
                NetworkManager.OnRoomUpdated -= NetworkManager_OnRoomUpdated;
                NetworkManager.OnRoomUpdated += NetworkManager_OnRoomUpdated;
                // Refreshing right away makes the buttons match the current room instead of
                // waiting for the next room update.
                m_FloatingPanelView.Refresh();
            }
        }

        internal static void Hide()
        {
            if (m_FloatingPanel != null)
            {
                m_FloatingPanel.gameObject.SetActive(false);

                NetworkManager.OnRoomUpdated -= NetworkManager_OnRoomUpdated;
            }
        }

        protected sealed override void OnViewCreation()
        {
            // UI
            _ = XUIHLayout.Make(
                XUISecondaryButton.Make("🔓", () => { NetworkManager.RoomSetPrivate(true); }).SetTooltip("Make room private!").OnReady((x) => { x.RTransform.localScale = 1.2f * Vector3.one; }).Bind(ref m_MakePrivateButton),
                XUISecondaryButton.Make("🔒", () => { NetworkManager.RoomSetPrivate(false); }).SetTooltip("Make room public!").OnReady((x) => { x.RTransform.localScale = 1.2f * Vector3.one; }).Bind(ref m_MakePublicButton),
                XUISecondaryButton.Make("🔁", () => { NetworkManager.RoomRegenerateCode(); }).SetTooltip("Change room code!").OnReady((x) => { x.RTransform.localScale = 1.2f * Vector3.one; }).Bind(ref m_RegenerateCodeButton),
                XUIPrimaryButton.Make("👁", () => { PersistentSingleton<RoomManager>.Instance.ToggleRoomCode(); }).SetTooltip("Toggle room code visibility").OnReady((x) => { x.RTransform.localScale = 1.2f * Vector3.one; })
            ).SetPadding(0).BuildUI(transform);

            // Runs once here so the buttons are right even when the room was set before the view
            // was built.
            Refresh();
        }

        internal void Refresh()
        {
            RoomData l_RoomData = NetworkManager.RoomData;
            // There is nothing to update before the view is built or while not in a room.
            if (!UICreated || l_RoomData == null)
            {
                return;
            }

            // If SelfPlayer is null, the lifted comparison is false and the local player counts as
            // not host.
            bool l_IsHost = l_RoomData.HostLUID == NetworkManager.SelfPlayer?.LUID;
            bool l_IsPrivate = (l_RoomData.RoomFlags & ERoomFlag.Private) != 0;

            // With the Private flag set, only the 🔒 make-public button is shown; with it clear,
            // only the 🔓 make-private button.
            m_MakePrivateButton.SetActive(!l_IsPrivate);
            m_MakePublicButton.SetActive(l_IsPrivate);

            m_MakePrivateButton.SetInteractable(l_IsHost);
            m_MakePublicButton.SetInteractable(l_IsHost);
            m_RegenerateCodeButton.SetInteractable(l_IsHost);
        }

        private static void NetworkManager_OnRoomUpdated()
        {
            // Room updates are ignored when the view no longer exists or a scene other than the
            // menu is active.
            if (!m_FloatingPanelView || ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu)
            {
                return;
            }
            m_FloatingPanelView.Refresh();
        }
    }
}
