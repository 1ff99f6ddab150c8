/*
 * Adds a small floating tab strip that switches the multiplayer flow between the lobby scoreboard
 * and a beatmap leaderboard. The strip has a Lobby tab, plus a Global tab when a leaderboard can
 * be restored. Show lazily creates one shared panel and view under the active game screen
 * container, then refreshes and shows it; Hide only deactivates it. Refresh keeps the tab texts
 * and selection in step with the flow coordinator, and OnActiveChanged passes the user's choice
 * back to it.
 */
using BeatSaberPlus_Multiplayer.Network;
using CP_SDK.UI;
using CP_SDK.XUI;
using CP_SDK_BS;
using CP_SDK_BS.UI;
using System.Linq;
using UnityEngine;
using static CP_SDK.UI.UISystem;

namespace BeatSaberPlus_Multiplayer.UI.Overlays
{
    internal class LeaderboardSwitcher : CP_SDK.UI.ViewController<LeaderboardSwitcher>
    {
        internal static void Show()
        {
            if (!m_FloatingPanel)
            {
                // Picks the first active "ScreenContainer" whose grandparent is named "UI". If
                // none matches, the next access throws, the catch below logs it, and the panel
                // stays unset.
                var l_Screen = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x =>
                        x.name == "ScreenContainer" &&
                        x.activeInHierarchy &&
                        x.transform.parent?.parent?.name == "UI"
                    );

                try
                {
                    // Create our panel
                    m_FloatingPanel = FloatingPanelFactory.Create("[UI.Overlays.LeaderboardSwitcher]", l_Screen.transform);
                    m_FloatingPanelView = CreateViewController<LeaderboardSwitcher>();
                    m_FloatingPanel.SetSize(new Vector2(120, 7));
                    m_FloatingPanel.SetTransformDirect(new Vector3(140, -45, 0), new Vector3(0, 0, 0));
                    m_FloatingPanel.SetBackground(false);
                    m_FloatingPanel.SetViewController(m_FloatingPanelView);
                    m_FloatingPanel.transform.localScale = Vector3.one;
                }
                catch (System.Exception e)
                {
                    Logger.Instance.Error("[UI.Overlays][LeaderboardSwitcher.Show] Failed to the floating panel");
                    Logger.Instance.Error(e);
                }
            }

            // Runs on every call, so an existing panel is refreshed against the current flow state
            // before it is shown again.
            if (m_FloatingPanel != null)
            {
                m_FloatingPanelView.Refresh(false);
                m_FloatingPanel.gameObject.SetActive(true);
            }
        }

        internal static void Hide() { if (m_FloatingPanel != null) m_FloatingPanel.gameObject.SetActive(false); }

        /// <summary>
        /// Static, so one panel and one view are shared by all callers and built only on the first
        /// successful Show.
        /// </summary>
        static CP_SDK.UI.Components.CFloatingPanel m_FloatingPanel = null;
        static LeaderboardSwitcher m_FloatingPanelView = null;

        XUITextSegmentedControl m_TextSegmentedControl  = null;
        /// <summary>
        /// Index 0 is Lobby in both tab sets, which OnActiveChanged and Refresh rely on.
        /// </summary>
        static string[] m_SingleTabs    = new[] { "<b><color=yellow>Lobby</color></b>" };
        static string[] m_MultiTabs     = new[] { "<b><color=yellow>Lobby</color></b>", "<b><color=yellow>Global</color></b>" };

        protected sealed override void OnViewCreation()
        {
            XUITextSegmentedControl.Make(m_SingleTabs)
                         .OnActiveChanged(OnActiveChanged, true)
                         .Bind(ref m_TextSegmentedControl)
                             .BuildUI(transform);

            // Forced so the texts are set even when the tab count already matches.
            Refresh(true);
        }

        private void OnActiveChanged(int p_TextIndex)
        {
            // Index 1 means Global. It is honoured only when the coordinator says a leaderboard
            // can be restored.
            var l_Flow = HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance();

            // If player selected Lobby or no leaderboard was defined then bring back the scoreboard
            if (p_TextIndex == 0 || !l_Flow.CanRestoreLeaderboard)
            {
                // Global was picked but there is nothing to restore, so the selection is moved
                // back to Lobby before the scoreboard is shown.
                if (p_TextIndex == 1)
                    m_TextSegmentedControl.SetActiveText(0);

                l_Flow.ShowScoreboard();
                return;
            }

            // Else, restore the beatmap leaderboard
            l_Flow.RestoreLeaderboard();
        }

        private void Refresh(bool p_Force)
        {
            // Does nothing until this view is built and the room scoreboard view exists.
            if (!UICreated || !CP_SDK_BS.UI.ViewController<MultiplayerPRoomScoreBoard>.Instance)
                return;

            // Update text if needed
            var l_AvailableTabs = HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance().CanRestoreLeaderboard ? m_MultiTabs : m_SingleTabs;
            // Texts are replaced only when forced or when the number of tabs must change, for
            // example from one tab to two once a leaderboard becomes restorable.
            if (p_Force || m_TextSegmentedControl.Element.GetTextCount() != l_AvailableTabs.Length)
                m_TextSegmentedControl.SetTexts(l_AvailableTabs);

            // Set proper selection
            bool l_LobbyShown = CP_SDK_BS.UI.ViewController<MultiplayerPRoomScoreBoard>.Instance.isInViewControllerHierarchy;
            // The selection mirrors what is on screen: Lobby (0) while the scoreboard is in the
            // view hierarchy, Global (1) otherwise.
            if (l_LobbyShown && m_TextSegmentedControl.Element.GetActiveText() != 0)
                m_TextSegmentedControl.SetActiveText(0);
            else if (!l_LobbyShown && m_TextSegmentedControl.Element.GetActiveText() != 1)
                m_TextSegmentedControl.SetActiveText(1);
        }
    }
}
