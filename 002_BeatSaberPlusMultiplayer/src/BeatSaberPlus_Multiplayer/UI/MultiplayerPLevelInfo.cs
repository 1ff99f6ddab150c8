/*
 * Shows read-only details of a chosen level, including its cover, characteristic and difficulty,
 * on a floating panel above the active screen container. Show builds the static screen and
 * controller on first use, or again after Destroy or a failed build, then fills the panel and
 * activates it. Hide only deactivates the panel, while Destroy removes it so the next Show builds
 * a fresh one.
 */
using System.Linq;
using BeatSaberPlus.SDK.UI;
using HMUI;
using UnityEngine;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.FloatingScreen;

namespace BeatSaberPlus_Multiplayer.UI
{
    internal class MultiplayerPLevelInfo : ResourceViewController<MultiplayerPLevelInfo>
    {
        #region Local_Variables
        /// <summary>
        /// Shared by all calls. It is cleared by Destroy and by a failed build, and either one
        /// makes the next Show build again.
        /// </summary>
        private static FloatingScreen m_FloatingScreen = null;
        private static MultiplayerPLevelInfo m_FloatingScreenController = null;

        [UIObject("SongInfoPanel")] private GameObject m_SongInfoPanel;
        private LevelDetail m_SongInfo_Detail;
        #endregion

        internal static void Show(IBeatmapLevel p_BeatMap, Sprite p_Cover, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty)
        {
            // Create screen if needed
            if (!m_FloatingScreen)
            {
                // This is null when no active ScreenContainer exists; SetParent then throws, and
                // the catch drops the half-built screen.
                GameObject gameObject = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "ScreenContainer" && x.activeInHierarchy);
                try
                {
                    Vector2 windowSize = new Vector2(75f, 40f);
                    Vector3 screenPos = new Vector3(0f, 75f, 0);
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

                    m_FloatingScreenController = BeatSaberUI.CreateViewController<MultiplayerPLevelInfo>();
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
                // Relies on OnViewCreation having already built m_SongInfo_Detail for this
                // controller; the panel content is replaced on every Show.
                m_FloatingScreenController.m_SongInfo_Detail.FromSongCore(p_BeatMap, p_Cover, p_Characteristic, p_Difficulty);
                m_FloatingScreen.gameObject.SetActive(true);
            }
        }

        internal static void Hide()
        {
            if (m_FloatingScreen != null)
                m_FloatingScreen.gameObject.SetActive(false);
        }

        internal static void Destroy()
        {
            if (m_FloatingScreen)
                UnityEngine.GameObject.Destroy(m_FloatingScreen.gameObject);
            m_FloatingScreen = null;
        }

        protected sealed override void OnViewCreation()
        {
            m_SongInfoPanel.GetComponentInChildren<ImageView>().color = new Color(0, 0, 0, 0.65f);

            // The detail view is built once per controller inside the panel, with its favorite,
            // practice and play controls turned off, so it only displays the level.
            m_SongInfo_Detail = new LevelDetail(m_SongInfoPanel.transform);
            m_SongInfo_Detail.SetFavoriteToggleEnabled(false);
            m_SongInfo_Detail.SetPracticeButtonEnabled(false);
            m_SongInfo_Detail.SetPlayButtonEnabled(false);
            m_SongInfo_Detail.SetActive(true);
        }
    }
}
