using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.Utils;
using CP_SDK.UI.Data;

namespace BeatSaberPlus_Multiplayer.UI.Data
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// One scoreboard row: a player's rank and score, shown through a TextListCell.
    /// </summary>
    internal class ScoreBoardListItem : TextListItem
    {
        internal uint PlayerLUID { get; }
        internal uint Rank { get; set; }

        private uint m_Score;
        private float m_Accuracy;
        private bool m_Deleted;
        private bool m_Failed;
        private EPlayerState m_State;

        internal ScoreBoardListItem(PlayerData p_Player) : base(string.Empty)
        {
            PlayerLUID = p_Player.LUID;
        }

        /// <summary>
        /// Higher is better: a deleted score sorts below every kept one, then by score.
        /// </summary>
        internal long GetSortKey() => (m_Deleted ? 0L : 1L << 32) | m_Score;

        /// <summary>
        /// Takes the player's values; true when one that the row shows changed.
        /// </summary>
        internal bool UpdateFrom(PlayerData p_Player)
        {
            bool l_Changed = m_Score != p_Player.Score || m_Accuracy != p_Player.Accuracy || m_Deleted != p_Player.Deleted || m_Failed != p_Player.Failed || m_State != p_Player.State;
            m_Score     = p_Player.Score;
            m_Accuracy  = p_Player.Accuracy;
            m_Deleted   = p_Player.Deleted;
            m_Failed    = p_Player.Failed;
            m_State     = p_Player.State;
            return l_Changed;
        }

        internal void Refresh(PlayerData p_Player)
        {
            UpdateFrom(p_Player);
            PlayerScoreBoardFormatter.Format(p_Player, p_Player.LUID == NetworkManager.SelfPlayer?.LUID, Rank, out string l_Text, out _);
            SetText(l_Text);
        }
    }
}
