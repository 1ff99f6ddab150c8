/*
 * Runs the menu side of getting into a game. Each button passes its room request to Request, which
 * sends it at once when signed in. Otherwise Request stores it in m_PendingRequest, shows a
 * loading modal and connects. The status handler then runs Auth on Connected and the stored
 * request on Authed. Any failure event drops the stored request and shows the error, and joining a
 * room switches the flow to the room view.
 */
using BeatSaberPlus_Multiplayer.Models.LoadBalancer;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.UI.Modals;
using CP_SDK.XUI;
using CP_SDK_BS.UI;
using System;

namespace BeatSaberPlus_Multiplayer.UI
{
    /// <summary>
    /// First view of the flow: connects to the game server set in the config, signs in, then
    /// plays quick, creates a room, joins one by code or from the public list.
    /// </summary>
    internal sealed class MultiplayerPMainView : ViewController<MultiplayerPMainView>
    {
        private XUIText m_Status;
        private CreateRoomModal m_CreateRoomModal;
        private RoomListModal m_RoomListModal;
        /// <summary>
        /// The request to send once signed in.
        /// </summary>
        private Action m_PendingRequest;

        protected sealed override void OnViewCreation()
        {
            Templates.FullRectLayoutMainView(
                Templates.TitleBar("Multiplayer+"),
                XUIPrimaryButton.Make("Quick play", () => Request(NetworkManager.MenuQuickPlayRequest)),
                XUIPrimaryButton.Make("Create room", OnCreateRoomButton),
                XUIPrimaryButton.Make("Join by code", OnJoinByCodeButton),
                XUISecondaryButton.Make("Public rooms", OnRoomListButton),
                XUIText.Make(" ").Bind(ref m_Status)
            ).BuildUI(transform);

            // The modals are made once and reused; InterceptBack reads their active state.
            m_CreateRoomModal = CreateModal<CreateRoomModal>();
            m_RoomListModal = CreateModal<RoomListModal>();
        }

        protected sealed override void OnViewActivation()
        {
            NetworkManager.OnStatusChange += NetworkManager_OnStatusChange;
            // Auth, creation and join failures share one handler, so each clears the pending
            // request the same way.
            NetworkManager.OnAuthFailed += NetworkManager_OnFailed;
            NetworkManager.OnAuthBanned += NetworkManager_OnBanned;
            NetworkManager.OnRoomCreationFailed += NetworkManager_OnFailed;
            NetworkManager.OnRoomJoinFailed += NetworkManager_OnFailed;
            NetworkManager.OnRoomJoined += NetworkManager_OnRoomJoined;
        }

        protected sealed override void OnViewDeactivation()
        {
            NetworkManager.OnStatusChange -= NetworkManager_OnStatusChange;
            NetworkManager.OnAuthFailed -= NetworkManager_OnFailed;
            NetworkManager.OnAuthBanned -= NetworkManager_OnBanned;
            NetworkManager.OnRoomCreationFailed -= NetworkManager_OnFailed;
            NetworkManager.OnRoomJoinFailed -= NetworkManager_OnFailed;
            NetworkManager.OnRoomJoined -= NetworkManager_OnRoomJoined;
        }

        /// <summary>
        /// Back closes an open modal first; true when it did.
        /// </summary>
        internal bool InterceptBack()
        {
            // Only these two modals count, so Back does not close the keyboard, loading or message
            // modals here.
            if (!m_CreateRoomModal.gameObject.activeSelf && !m_RoomListModal.gameObject.activeSelf)
                return false;

            CloseAllModals();
            return true;
        }

        private void OnCreateRoomButton()
        {
            ShowModal(m_CreateRoomModal);
            // The chosen room type is captured in a closure, so the request can wait for sign-in.
            m_CreateRoomModal.Init(p_RoomType => Request(() => NetworkManager.MenuCreateRoomRequest(p_RoomType)));
        }

        private void OnJoinByCodeButton()
        {
            // Spaces around the typed code are trimmed before it is sent.
            ShowKeyboardModal(string.Empty, p_Code => Request(() => NetworkManager.MenuJoinRoomRequest(p_Code.Trim())));
        }

        private void OnRoomListButton()
        {
            // The load balancer answers at the game server's address.
            var l_Server = MPConfig.Instance.Server;
            Constants.LoadBalancerEndpoint = $"http://{l_Server.Host}:{l_Server.Port}";
            ShowModal(m_RoomListModal);
            m_RoomListModal.Init((Room p_Room) =>
            {
                // A null room sends nothing.
                if (p_Room != null)
                    Request(() => NetworkManager.MenuJoinRoomRequest(p_Room.code));
            });
        }

        /// <summary>
        /// Sends the request at once when signed in, else connects first and sends it once signed
        /// in.
        /// </summary>
        private void Request(Action p_Request)
        {
            // Any status other than Authed, including Connected and Authing, takes the connect
            // path below.
            if (NetworkManager.Status == ENetworkStatus.Authed)
            {
                p_Request();
                return;
            }

            var l_Server = MPConfig.Instance.Server;
            // An empty host or port 0 counts as unset; nothing is stored and no connection is
            // tried.
            if (string.IsNullOrEmpty(l_Server.Host) || l_Server.Port == 0)
            {
                ShowMessageModal("<color=red>No game server is set in the config!");
                return;
            }

            // A later call before sign-in replaces the stored request, so only the last one is
            // sent.
            m_PendingRequest = p_Request;
            ShowLoadingModal("Connecting...");
            NetworkManager.ConnectToServer(l_Server.Host, l_Server.Port);
        }

        private void NetworkManager_OnStatusChange(ENetworkStatus p_Status)
        {
            switch (p_Status)
            {
                case ENetworkStatus.Connected:
                    // Sign-in starts here rather than in Request, so it runs only once the
                    // connection is up.
                    NetworkManager.Auth();
                    break;

                case ENetworkStatus.Authed:
                    CloseAllModals();
                    // The field is cleared before the request runs, so a status change that the
                    // request causes cannot send it twice.
                    var l_Request = m_PendingRequest;
                    m_PendingRequest = null;
                    l_Request?.Invoke();
                    break;

                case ENetworkStatus.FailedToConnect:
                    m_PendingRequest = null;
                    CloseAllModals();
                    ShowMessageModal("<color=red>Can't connect to the game server!");
                    break;
            }
            m_Status.SetText(p_Status.ToString());
        }

        private void NetworkManager_OnRoomJoined()
        {
            CloseAllModals();
            MultiplayerPViewFlowCoordinator.Instance().SwitchToRoomView();
        }

        private void NetworkManager_OnFailed(string p_Error)
        {
            m_PendingRequest = null;
            CloseAllModals();
            ShowMessageModal($"<color=red>{p_Error}");
        }

        /// <summary>
        /// A ban reuses the failure path with the reason prefixed; for example, reason "x" shows
        /// "Banned: x" in red.
        /// </summary>
        private void NetworkManager_OnBanned(string p_Reason) => NetworkManager_OnFailed($"Banned: {p_Reason}");
    }
}
