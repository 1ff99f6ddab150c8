/*
 * Puts a small curved floating tab bar beside the active screen container. It switches between the
 * lobby scoreboard and, when the flow coordinator can restore it, the global leaderboard. The
 * screen and its controller are static and built lazily by the first Show; later Shows only
 * refresh and reactivate it, and Hide just deactivates it. Selecting a tab calls into the flow
 * coordinator. Refresh keeps the tab list and the highlighted tab in step with the coordinator and
 * with whether the room scoreboard view is in the view hierarchy.
 */
using System.Linq;
using HMUI;
using UnityEngine;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.FloatingScreen;
using BeatSaberPlus.SDK.UI;

namespace BeatSaberPlus_Multiplayer.UI
{
    internal class MultiplayerPLeaderboardSwitcher : ResourceViewController<MultiplayerPLeaderboardSwitcher>
    {
        #region Local_Variables
        /// <summary>
        /// One screen is shared by every caller and stays until destroyed; Show builds it only
        /// while this field is null.
        /// </summary>
        private static FloatingScreen m_FloatingScreen = null;
        private static MultiplayerPLeaderboardSwitcher m_FloatingScreenController = null;

        [UIObject("LeaderboardSwitcher")] private GameObject m_LeaderboardSwitcher;

        [UIObject("TabSelector")] private GameObject m_TabSelector;
        private HMUI.TextSegmentedControl m_TabSelector_TabSelectorControl;
        #endregion

        #region Texts
        /// <summary>
        /// Tab labels carry rich-text tags. In both arrays, index 0 is the lobby scoreboard and
        /// index 1 the global leaderboard, matching OnTabSelected.
        /// </summary>
        private static string[] m_SingleTabs = new string[]
        {
            /*000*/ $"<b><color=yellow>Lobby</color></b>",
        };

        private static string[] m_MultiTabs = new string[]
        {
            /*000*/ $"<b><color=yellow>Lobby</color></b>",
            /*001*/ $"<b><color=yellow>Global</color></b>",
        };
        #endregion

        internal static void Show()
        {
            // Create screen if needed
            if (m_FloatingScreen == null)
            {
                // This returns null when no active object named ScreenContainer exists; the
                // SetParent call below then throws, and the catch drops the screen.
                GameObject gameObject = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "ScreenContainer" && x.activeInHierarchy);
                try
                {
                    Vector2 windowSize = new Vector2(120f, 7f);
                    Vector3 screenPos = new Vector3(140f, -45, 0);
                    Vector3 rotation = new Vector3(0, 0, 0);
                    m_FloatingScreen = FloatingScreen.CreateFloatingScreen(windowSize, false, Vector3.zero, Quaternion.identity);
                    m_FloatingScreen.GetComponent<Canvas>().sortingOrder = 6;
                    m_FloatingScreen.GetComponent<CurvedCanvasSettings>().SetRadius(150);
                    m_FloatingScreen.transform.localScale = 0.8f * Vector3.one;
                    m_FloatingScreen.gameObject.SetActive(true);
                    m_FloatingScreen.transform.SetParent(gameObject.transform);
                    m_FloatingScreen.transform.localPosition = screenPos;
                    m_FloatingScreen.transform.localScale = Vector3.one;
                    m_FloatingScreen.ScreenRotation = Quaternion.Euler(rotation);

                    m_FloatingScreenController = BeatSaberUI.CreateViewController<MultiplayerPLeaderboardSwitcher>();
                    m_FloatingScreen.SetRootViewController(m_FloatingScreenController, AnimationType.None);
                    m_FloatingScreen.GetComponentInChildren<Canvas>().sortingOrder = 4;
                }
                catch (System.Exception exc)
                {
                    Logger.Instance.Error("[BeatSaberPlus_Multiplayer.UI][MultiplayerLevelInfo.Show] Failed to CreateFloatingPlayer");
                    Logger.Instance.Error(exc);
                    // A half-built screen is dropped, so the next Show builds it again.
                    if (m_FloatingScreen)
                        UnityEngine.GameObject.Destroy(m_FloatingScreen.gameObject);
                    m_FloatingScreen = null;
                }
            }

            if (m_FloatingScreen != null)
            {
                // Refresh(false) rebuilds the tabs only when their count no longer matches, then
                // resyncs the selected tab.
                m_FloatingScreenController.Refresh(false);
                m_FloatingScreen.gameObject.SetActive(true);
            }
        }

        internal static void Hide()
        {
            if (m_FloatingScreen != null)
                m_FloatingScreen.gameObject.SetActive(false);
        }

        protected sealed override void OnViewCreation()
        {
            m_LeaderboardSwitcher.GetComponentInChildren<ImageView>().color = new Color(0, 0, 0, 0.0f);

            // Songs tabs
            m_TabSelector_TabSelectorControl = BeatSaberPlus.SDK.UI.TextSegmentedControl.Create(m_TabSelector.transform as RectTransform, false);
            m_TabSelector_TabSelectorControl.didSelectCellEvent += OnTabSelected;

            // Refresh
            Refresh(true);
        }

        private void OnTabSelected(SegmentedControl p_SegmentControl, int p_TabIndex)
        {
            MultiplayerPViewFlowCoordinator l_Instance = ViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance();
            // Tab 0, or any tab while the leaderboard can't be restored, opens the scoreboard. A
            // tab-1 click in that case also moves the highlight back to tab 0, so it matches what
            // is shown.
            if (p_TabIndex == 0 || !l_Instance.CanRestoreLeaderboard)
            {
                if (p_TabIndex == 1)
                    m_TabSelector_TabSelectorControl.SelectCellWithNumber(0);
                MultiplayerPViewFlowCoordinator.Instance().ShowScoreboard();
            }
            else
                MultiplayerPViewFlowCoordinator.Instance().RestoreLeaderboard();
        }

        private void Refresh(bool p_Force)
        {
            // There is nothing to sync before this view's UI exists or while no room scoreboard
            // controller exists.
            if (!UICreated || !ViewController<MultiplayerPRoomScoreBoard>.Instance) return;

            // Update pages
            string[] l_Tabs = MultiplayerPViewFlowCoordinator.Instance().CanRestoreLeaderboard ? m_MultiTabs : m_SingleTabs;

            // Refresh tabs
            if (p_Force || m_TabSelector_TabSelectorControl.NumberOfCells() != l_Tabs.Length)
            {
                // The rich-text flag is set after ReloadData, on the text components the control
                // then holds, so the tags in the labels render instead of showing as plain text.
                m_TabSelector_TabSelectorControl.SetTexts(l_Tabs);
                m_TabSelector_TabSelectorControl.ReloadData();

                // **HACK**: Make tabs rich text
                foreach (TMPro.TextMeshProUGUI l_Text in m_TabSelector_TabSelectorControl.GetComponentsInChildren<TMPro.TextMeshProUGUI>())
                    l_Text.richText = true;
            }

            // The highlight follows the view actually shown: tab 0 while the room scoreboard is in
            // the hierarchy, tab 1 otherwise. Comparing against selectedCellNumber first avoids
            // reselecting the current tab.
            var l_IsInScoreboard = ViewController<MultiplayerPRoomScoreBoard>.Instance.isInViewControllerHierarchy;
            if (l_IsInScoreboard && m_TabSelector_TabSelectorControl.selectedCellNumber != 0)
                m_TabSelector_TabSelectorControl.SelectCellWithNumber(0);
            else if (!l_IsInScoreboard && m_TabSelector_TabSelectorControl.selectedCellNumber != 1)
                m_TabSelector_TabSelectorControl.SelectCellWithNumber(1);
        }
    }
}
