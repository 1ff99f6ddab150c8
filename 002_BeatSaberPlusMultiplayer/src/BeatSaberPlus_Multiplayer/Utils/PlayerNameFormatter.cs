/*
 * Builds the rich-text label for a player in the room list. The label shows bold for the local
 * player, a spectate, ready or not-ready mark, a camera icon when the player has live channels,
 * and a crown and color for host or self, followed by the fancy user name. One static
 * StringBuilder is reused for every call, so calls must not overlap. It returns an empty string
 * when there is no room.
 */
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using System.Runtime.CompilerServices;
using System.Text;

namespace BeatSaberPlus_Multiplayer.Utils
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// Player name formatter
    /// </summary>
    internal static class PlayerNameFormatter
    {
        /// <summary>
        /// String builder
        /// </summary>
        private static StringBuilder m_Builder = new StringBuilder(1000);

        /// <summary>
        /// Format a player data
        /// </summary>
        /// <param name="p_Player">Player</param>
        /// <param name="p_IncludeReadyMark">Include ready mark</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static string Format(PlayerData p_Player, bool p_IncludeReadyMark)
        {
            // Returning early when there is no room means SelfPlayer and HostLUID are never read
            // without one.
            var l_Data                  = NetworkManager.RoomData;
            if (l_Data == null)
                return string.Empty;

            var l_IsLocalPlayer         = p_Player.LUID == NetworkManager.SelfPlayer.LUID;
            var l_IsHost                = p_Player.LUID == NetworkManager.RoomData.HostLUID;
            
            /// Reset
            m_Builder.Clear();

            /// Apply self bold
            if (l_IsLocalPlayer)
                m_Builder.Append("<b>");

            /// Apply ready info
            if (p_Player.Spectate)
                m_Builder.Append("<color=blue>💤</color>");
            else if (p_IncludeReadyMark)
            {
                // The host is always shown as ready. The spectate mark above takes priority and is
                // shown even when p_IncludeReadyMark is false.
                if (p_Player.IsReady || l_IsHost)
                    m_Builder.Append("<color=green>✔</color>");
                else
                    m_Builder.Append("<color=red>❌</color>");
            }

            /// Stream
            if ((p_Player.LiveChannels?.Count ?? 0) > 0)
                m_Builder.Append("<color=orange>🎥 </color>");

            /// Colors
            if (l_IsLocalPlayer)
            {
                // Only the local player and the host get a color tag; any other player's name
                // keeps the default color.
                if (l_IsHost)
                    m_Builder.Append("<color=green>👑 ");
                else
                    m_Builder.Append("<color=green> ");
            }
            else if (l_IsHost)
                m_Builder.Append("<color=yellow>👑 ");

            // The builder's contents are copied into a new string here, so the next call can
            // safely clear the builder.
            m_Builder.Append(p_Player.FancyUserName);

            return m_Builder.ToString();
        }
    }
}
