using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.Utils;
using CP_SDK.UI.Data;

namespace BeatSaberPlus_Multiplayer.UI.Data
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// One row of the room's player list, shown through a PlayerListCell.
    /// </summary>
    internal class PlayerListItem : IListItem
    {
        internal uint PlayerLUID { get; }
        internal bool IsLocalPlayer => NetworkManager.SelfPlayer?.LUID == PlayerLUID;
        internal bool IsHost => NetworkManager.RoomData?.HostLUID == PlayerLUID;

        internal PlayerListItem(uint p_PlayerLUID)
        {
            PlayerLUID = p_PlayerLUID;
        }

        /// <summary>
        /// The host first, then the local player, then by name.
        /// </summary>
        internal string GetSortKey()
        {
            NetworkManager.TryGetPlayer(PlayerLUID, out PlayerData l_Player);
            return (IsHost ? "2" : IsLocalPlayer ? "1" : "0") + (l_Player?.UserName ?? string.Empty);
        }

        public override void OnShow() => Refresh();

        internal void Refresh()
        {
            if (!(Cell is PlayerListCell l_Cell) || !NetworkManager.TryGetPlayer(PlayerLUID, out PlayerData l_Player))
                return;

            l_Cell.Name.SetText(PlayerNameFormatter.Format(l_Player, true));
            l_Cell.Status.SetText(l_Player.Spectate ? "Spectating" : l_Player.State == EPlayerState.None ? (l_Player.IsReady ? "Ready" : "Not ready") : l_Player.State.ToString());
        }

        /// <summary>
        /// The local player's own status: ready or not.
        /// </summary>
        internal void OnStatusButton()
        {
            if (IsLocalPlayer && NetworkManager.RoomData?.State == ERoomState.SelectingSong && !IsHost)
                NetworkManager.RoomPlayerSetReady(!NetworkManager.SelfPlayer.IsReady);
        }

        internal void OnContextPanelButton()
        {
            CP_SDK_BS.UI.ViewController<MultiplayerPRoomMainView>.Instance?.ShowContextModal(PlayerLUID);
        }
    }
}
