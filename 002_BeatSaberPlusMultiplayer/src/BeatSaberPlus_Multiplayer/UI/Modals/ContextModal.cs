/*
 * Shows a per-player context menu in a multiplayer room, keyed by the player's LUID. OnShow builds
 * the widgets once, Init stores the LUID, and Refresh reads the player and the room from
 * NetworkManager to set the name, the chat label and which buttons can be pressed. Each button
 * handler closes the modal first and then looks the player up again, so an action on a player who
 * has left the room does nothing. Make host and kick go through a confirmation modal before the
 * request is sent.
 */
using CP_SDK;
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.Unity.Extensions;
using CP_SDK.XUI;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BeatSaberPlus_Multiplayer.UI.Modals
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

	public sealed class ContextModal : IModal
	{
		// Main
		private XUIText m_PlayerName;
		private XUISecondaryButton m_TwitchChat;
		private XUISecondaryButton m_TwitchStream;
		private XUISecondaryButton m_Kick;
		private XUISecondaryButton m_MakeHost;
		/// <summary>
		/// LUID of the player this modal targets. It is set by Init and reread by Refresh and every
		/// handler, each of which resolves it to a current PlayerData through NetworkManager
		/// instead of keeping a player object.
		/// </summary>
		private uint m_PlayerLUID;

        public override void OnShow()
        {
            // The widgets are built only on the first show, because Bind fills m_PlayerName; later
            // shows reuse the same layout and only Refresh changes it.
            if (m_PlayerName == null)
            {
                Templates.ModalRectLayout(
                    XUIHLayout.Make(
                        XUIText.Make("Player name")
                            .SetAlign(TextAlignmentOptions.Center)
                            .SetFontSize(4f)
                            .Bind(ref m_PlayerName)
                    ).OnReady((x) => {
                        // Together with the next ready callback, this lets the name row stretch to
                        // the full modal width instead of shrinking to the text, so the centered
                        // alignment spans the row.
                        x.HOrVLayoutGroup.childForceExpandWidth = true;
                    }).OnReady((x) => {
                        x.CSizeFitter.horizontalFit = UnityEngine.UI.ContentSizeFitter.FitMode.Unconstrained;
                    }),
                    XUIHLayout.Make(
                        XUISecondaryButton.Make("💬  Join Twitch chat", OnTwitchChat)
                            .SetWidth(45)
                            .Bind(ref m_TwitchChat),
                        XUISecondaryButton.Make("📺  Open Twitch stream", OnOpenTwitchStream)
                            .SetWidth(45)
                            .Bind(ref m_TwitchStream)
                    ).SetPadding(0),
                    XUIHLayout.Make(
                        XUISecondaryButton.Make("👑  Make host", OnMakeHostButton)
                            .SetWidth(45)
                            .Bind(ref m_MakeHost),
                        XUISecondaryButton.Make("❌  Kick player", OnKickButton)
                            .SetWidth(45)
                            .Bind(ref m_Kick)
                    ).SetPadding(0),
                    XUIPrimaryButton.Make("Close", () => VController.CloseModal(this)).SetWidth(92)
                ).BuildUI(transform);
            }
        }

        public override void OnClose()
        {
        }

        internal void Init(uint p_PlayerLUID)
        {
            // An unknown LUID closes the modal before anything is stored, so m_PlayerLUID keeps
            // its previous value.
            if (!NetworkManager.TryGetPlayer(p_PlayerLUID, out _))
            {
                VController.CloseModal(this);
                return;
            }

            m_PlayerLUID = p_PlayerLUID;
            Refresh();
        }

        /// <summary>
        /// Writes to the bound widgets directly, so it relies on OnShow having built them; it also
        /// closes the modal if the player has left since Init.
        /// </summary>
        internal void Refresh()
        {
            if (!NetworkManager.TryGetPlayer(m_PlayerLUID, out PlayerData l_TargetPlayer))
            {
                VController.CloseModal(this);
                return;
            }

            RoomData l_RoomData = NetworkManager.RoomData;
            bool l_IsSelfPlayer = NetworkManager.SelfPlayer.LUID == l_TargetPlayer.LUID;
            bool l_IsHost = l_RoomData.HostLUID == NetworkManager.SelfPlayer.LUID;
            // Live channels are pairs of platform name and channel, and a null list counts as not
            // streaming. The channel name stays empty unless a "Twitch" entry exists, and the
            // first such entry is used.
            bool l_IsPlayerStreamingTwitch = l_TargetPlayer.LiveChannels?.Any(x => x.Item1 == "Twitch") == true;
            string l_PlayersTwitchChannel = l_IsPlayerStreamingTwitch ? l_TargetPlayer.LiveChannels.First(x => x.Item1 == "Twitch").Item2 : string.Empty;
            bool l_IsInTwitchChannel = ModuleBase<Multiplayer>.Instance.IsInChatTempChannel("Twitch", l_PlayersTwitchChannel);

            m_PlayerName.SetText(l_TargetPlayer.FancyUserName);
            m_TwitchChat.SetInteractable(!l_IsSelfPlayer && l_IsPlayerStreamingTwitch);
            m_TwitchStream.SetInteractable(!l_IsSelfPlayer && l_IsPlayerStreamingTwitch);
            // Host actions need three conditions: the target is someone else, the local player is
            // the room host, and the room is selecting a song. For example, a host looking at
            // another player while a song is being played sees both buttons disabled.
            m_MakeHost.SetInteractable(!l_IsSelfPlayer && l_IsHost && l_RoomData.State == ERoomState.SelectingSong);
            m_Kick.SetInteractable(!l_IsSelfPlayer && l_IsHost && l_RoomData.State == ERoomState.SelectingSong);
            // The label names the action the button will take next, matching the branch chosen in
            // OnTwitchChat.
            if (l_IsInTwitchChannel)
            {
                m_TwitchChat.SetText("💬  Leave Twitch chat");
            }
            else
            {
                m_TwitchChat.SetText("💬  Join Twitch chat");
            }
        }

        private void OnTwitchChat()
        {
            // Closing first means the modal is gone whichever branch follows; the player is then
            // looked up again because they may have left since Refresh.
            VController.CloseModal(this);

            if (!NetworkManager.TryGetPlayer(m_PlayerLUID, out PlayerData l_TargetPlayer))
            {
                return;
            }

            string l_PlayersTwitchChannel = l_TargetPlayer.LiveChannels?.Any(x => x.Item1 == "Twitch") == true ? l_TargetPlayer.LiveChannels.First(x => x.Item1 == "Twitch").Item2 : string.Empty;
            bool l_IsInTwitchChannel = ModuleBase<Multiplayer>.Instance.IsInChatTempChannel("Twitch", l_PlayersTwitchChannel);

            if (l_IsInTwitchChannel)
            {
                ModuleBase<Multiplayer>.Instance.LeaveChatTempChannel(l_TargetPlayer.LUID, "Twitch", l_PlayersTwitchChannel);
            }
            else
            {
                // Names longer than 15 characters become their first 12 plus three dots, so the
                // result is 15 characters: a 20-character name becomes 12 + "...", while a name of
                // exactly 15 is kept whole.
                string l_TruncatedName = l_TargetPlayer.UserName.Length > 15 ? l_TargetPlayer.UserName.Substring(0, 12) + "..." : l_TargetPlayer.UserName;
                ModuleBase<Multiplayer>.Instance.JoinChatTempChannel(l_TargetPlayer.LUID, "Twitch", l_PlayersTwitchChannel, l_TruncatedName);
            }
        }

        private void OnOpenTwitchStream()
        {
            VController.CloseModal(this);

            if (!NetworkManager.TryGetPlayer(m_PlayerLUID, out PlayerData l_TargetPlayer))
            {
                return;
            }

            string l_PlayersTwitchChannel = l_TargetPlayer.LiveChannels?.Any(x => x.Item1 == "Twitch") == true ? l_TargetPlayer.LiveChannels.First(x => x.Item1 == "Twitch").Item2 : string.Empty;

            // The stream page is built from the same first "Twitch" entry used by Refresh, and the
            // message modal is shown before the browser is asked to open it.
            string l_TwitchUrl = "https://www.twitch.tv/" + l_PlayersTwitchChannel;
            VController.ShowMessageModal("URL opened in your web browser.", null);
            Application.OpenURL(l_TwitchUrl);
        }

        private void OnMakeHostButton()
        {
            VController.CloseModal(this);

            if (!NetworkManager.TryGetPlayer(m_PlayerLUID, out PlayerData l_Player))
            {
                return;
            }

            // The player's name is wrapped in rich-text color tags for display. The callback sends
            // the LUID captured when the button was pressed, and a declined confirmation sends
            // nothing.
            VController.ShowConfirmationModal("Are you sure you would like give host role to player\n'<color=#FFFFCC>" + l_Player.UserName + "</color>'", (bool p_Confirm) =>
            {
                if (!p_Confirm)
                    return;

                NetworkManager.RoomMakeHost(l_Player.LUID);
            });
        }

        private void OnKickButton()
        {
            VController.CloseModal(this);

            if (!NetworkManager.TryGetPlayer(m_PlayerLUID, out PlayerData l_Player))
            {
                return;
            }

            // Same confirmation flow as making host; only a confirmed answer sends the kick
            // request for the captured LUID.
            VController.ShowConfirmationModal("Are you sure you would like to kick player\n'<color=#FFFFCC>" + l_Player.UserName + "</color>'", (bool p_Confirm) =>
            {
                if (!p_Confirm)
                    return;

                NetworkManager.RoomKickPlayer(l_Player.LUID);
            });
        }
    }
}
