/*
 * Produces two strings for one scoreboard row. The first is a two-line rich-text entry with rank,
 * name, accuracy, status flags, modifier tags and a right-aligned score; the second is a tooltip
 * with misses and max combo. A status icon appears only while the room is playing: spectating,
 * finished, or still playing. Modifier tags come from the player in free-modifier or tournament
 * rooms, and from the room otherwise. A shared static StringBuilder and a lazily built number
 * format are reused across calls, so calls must run one at a time.
 */
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BeatSaberPlus_Multiplayer.Utils
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// Player score board formatter
    /// </summary>
    internal static class PlayerScoreBoardFormatter
    {
        /// <summary>
        /// String builder
        /// </summary>
        private static System.Text.StringBuilder    m_Builder = new System.Text.StringBuilder(1000);
        /// <summary>
        /// Built on the first Format call and reused after that.
        /// </summary>
        private static NumberFormatInfo             m_NumberFormat = null;

        /// <summary>
        /// The 1% line height makes the right-aligned score on the next line land almost on the
        /// same row as the left-aligned text.
        /// </summary>
        private const string SELF_PREFIX    = "<line-height=1%><color=#008eff>";
        private const string NORMAL_PREFIX  = "<line-height=1%>";

        /// <summary>
        /// Format a player data
        /// </summary>
        /// <param name="p_Player">Player</param>
        /// <param name="p_IsLocalPlayer">Is local player</param>
        /// <param name="p_Rank">Rank</param>
        /// <param name="p_Text">Output text</param>
        /// <param name="p_Tooltip">Output tooltip</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Format(PlayerData p_Player, bool p_IsLocalPlayer, uint p_Rank, out string p_Text, out string p_Tooltip)
        {
            if (m_NumberFormat == null)
            {
                // The invariant format is read-only, so it is cloned before the separator is
                // changed. With a space separator, a score of 1234567 formatted as "#,0" becomes
                // "1 234 567".
                m_NumberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                m_NumberFormat.NumberGroupSeparator = " ";
            }

            var l_RoomData              = NetworkManager.RoomData;
            // The four text branches below differ only in their icon. Accuracy is formatted with
            // "#,0.##" in the current culture, so 95.456 prints as 95.46 and 100 prints as 100.
            var l_RoomStateReady        = l_RoomData.State == ERoomState.Playing;
            var l_PlayerStateReady      = p_Player.State == EPlayerState.Finished;
            // A NaN accuracy counts as 0. The ratio is scaled to a percent: 0.95 gives 95.
            var l_PlayerAccuracy        = (float.IsNaN(p_Player.Accuracy) ? 0f : p_Player.Accuracy) * 100f;
            var l_FreeMods              = (l_RoomData.RoomFlags & ERoomFlag.FreeModifiers) != 0;
            // Free-modifier and tournament rooms show each player's own modifiers; other rooms
            // show the room's modifiers for every player.
            var l_MultiplayerTournament = l_RoomData.RoomType == ERoomType.Tournament;

            /// Merge modifiers
            var l_MergedMods            = l_FreeMods || l_MultiplayerTournament ? p_Player.Modifiers.GetTagList(false) : l_RoomData.Modifiers.GetTagList(false);

            /// Reset
            m_Builder.Clear();

            /// Add color
            m_Builder.Append(p_IsLocalPlayer ? SELF_PREFIX : NORMAL_PREFIX);

            /// Build text
            if (l_RoomStateReady && p_Player.Spectate)
                m_Builder.AppendFormat("<color=blue>💤 </color><align=\"left\">{0}<pos=10%>{1} - (<size=90%><color=#f3945b>{2:#,0.##}%</color></size>) <color=#9b9a9c><size=80%>", p_Rank, p_Player.FancyUserName, l_PlayerAccuracy);
            else if (l_RoomStateReady && l_PlayerStateReady)
                m_Builder.AppendFormat("<color=green>✔ </color><align=\"left\">{0}<pos=10%>{1} - (<size=90%><color=#f3945b>{2:#,0.##}%</color></size>) <color=#9b9a9c><size=80%>", p_Rank, p_Player.FancyUserName, l_PlayerAccuracy);
            else if (l_RoomStateReady && !l_PlayerStateReady)
                m_Builder.AppendFormat("<color=yellow>▶ </color><align=\"left\">{0}<pos=10%>{1} - (<size=90%><color=#f3945b>{2:#,0.##}%</color></size>) <color=#9b9a9c><size=80%>", p_Rank, p_Player.FancyUserName, l_PlayerAccuracy);
            else
                m_Builder.AppendFormat("<align=\"left\">{0}<pos=10%>{1} - (<size=90%><color=#f3945b>{2:#,0.##}%</color></size>) <color=#9b9a9c><size=80%>", p_Rank, p_Player.FancyUserName, l_PlayerAccuracy);

            // Deleted and Failed can both appear, and DELETED comes first.
            if (p_Player.Deleted)
                m_Builder.Append("<color=red>DELETED</color> ");

            if (p_Player.Failed)
                m_Builder.Append("<color=orange>FAILED</color> ");

            // The modifier tags sit inside the grey 80% size span opened by the branch above.
            m_Builder.Append(l_MergedMods);
            // The score sits on its own right-aligned line in a monospace span, formatted with the
            // space-separated number format.
            m_Builder.AppendFormat("</size></color></align>\n<line-height=100%><align=\"right\"><mspace=0.50em><#c354fd>{0}</mspace><space=0.2em></align>", p_Player.Score.ToString("#,0", m_NumberFormat));

            // The text is captured before the builder is cleared for the tooltip; clearing first
            // would lose it.
            p_Text = m_Builder.ToString();

            /// Build tooltip
            m_Builder.Clear();
            // Example: MissCount 3 and MaxCombo 120 give "3 Note(s) missed" and "120 Max combo" on
            // two lines.
            m_Builder.Append(p_Player.MissCount);
            m_Builder.Append(" Note(s) missed\n");
            m_Builder.Append(p_Player.MaxCombo);
            m_Builder.Append(" Max combo");
            p_Tooltip = m_Builder.ToString();
        }
    }
}
