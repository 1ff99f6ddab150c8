/*
 * Backs one player list row by LUID alone. Every read looks the player up again in NetworkManager,
 * so once the player is gone the row's text stops updating and its buttons do nothing. Refresh
 * fills the cell, GetSortKey orders the list, and the button handlers hand off to the room view.
 */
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
            // For example, the host "Bob" gives "2Bob", the local player "Al" gives "1Al", and
            // anyone else gets "0" plus the name. The host prefix wins when the local player is
            // the host.
            return (IsHost ? "2" : IsLocalPlayer ? "1" : "0") + (l_Player?.UserName ?? string.Empty);
        }

        public override void OnShow() => Refresh();

        internal void Refresh()
        {
            if (!(Cell is PlayerListCell l_Cell) || !NetworkManager.TryGetPlayer(PlayerLUID, out PlayerData l_Player))
                return;

            // Spectating overrides any state. The ready flag is shown only while the state is
            // None; otherwise the state's enum name is shown.
            string l_State = l_Player.Spectate ? "Spectating" : l_Player.State == EPlayerState.None ? (l_Player.IsReady ? "Ready" : "Not ready") : l_Player.State.ToString();
            l_Cell.Name.SetText(PlayerNameFormatter.Format(l_Player, true));
            l_Cell.Status.SetText(string.IsNullOrEmpty(l_Player.SelectedLevel.LevelID) ? l_State : $"{l_State} | {l_Player.SelectedLevel.LevelID}");
        }

        /// <summary>
        /// The host takes the level this player picked as the room's level.
        /// </summary>
        internal void OnStatusButton()
        {
            if (!NetworkManager.TryGetPlayer(PlayerLUID, out PlayerData l_Player) || string.IsNullOrEmpty(l_Player.SelectedLevel.LevelID))
                return;

            // Only the host may enforce a song, and only while the room is selecting one.
            if (NetworkManager.RoomData?.HostLUID != NetworkManager.SelfPlayer?.LUID || NetworkManager.RoomData.State != ERoomState.SelectingSong)
                return;

            var l_Level = l_Player.SelectedLevel;
            CP_SDK_BS.UI.ViewController<MultiplayerPRoomMainView>.Instance?.EnforceSong(l_Level.LevelID, l_Level.CharacteristicSO, (BeatmapDifficulty)l_Level.Diff);
        }

        internal void OnContextPanelButton()
        {
            CP_SDK_BS.UI.ViewController<MultiplayerPRoomMainView>.Instance?.ShowContextModal(PlayerLUID);
        }
    }
}
