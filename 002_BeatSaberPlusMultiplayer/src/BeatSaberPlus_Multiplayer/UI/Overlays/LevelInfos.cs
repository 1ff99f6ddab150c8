/*
 * Shows a floating, display-only song detail panel in the menu UI. The panel and its view are
 * static and created on the first Show, then reused: each Show rebinds the level, cover,
 * characteristic and difficulty and activates the panel, and Hide only deactivates it.
 */
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.Unity;
using CP_SDK.Unity.Extensions;
using CP_SDK_BS.UI;
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace BeatSaberPlus_Multiplayer.UI.Overlays
{
    internal class LevelInfos : CP_SDK.UI.ViewController<LevelInfos>
    {
        /// <summary>
        /// Static, so the class has at most one panel at a time; Show creates it and Hide only
        /// toggles its GameObject.
        /// </summary>
        private static CFloatingPanel m_FloatingPanel;
        private static LevelInfos m_FloatingPanelView;

        private LevelDetail m_SongInfo_Detail;

        internal static void Show(BeatmapLevel p_BeatMap, Sprite p_Cover, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty)
        {
            // Panel Creation
            if (!m_FloatingPanel)
            {
                // Searches all loaded objects, inactive ones included, for an active
                // ScreenContainer whose grandparent is named UI. If none matches, reading its
                // transform below throws inside the try, the error is logged and no panel is made.
                GameObject l_Parent = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "ScreenContainer" && x.activeInHierarchy && (x.transform.parent?.parent?.name == "UI"));
                try
                {
                    m_FloatingPanel = CP_SDK.UI.UISystem.FloatingPanelFactory.Create("[UI.Overlays.LevelInfos]", l_Parent.transform);
                    m_FloatingPanelView = CP_SDK.UI.UISystem.CreateViewController<LevelInfos>();

                    // The panel is 75 by 40 units, placed 75 units up with no rotation, then
                    // scaled to 0.8, so it appears as 60 by 32.
                    m_FloatingPanel.SetSize(new Vector2(75f, 40f));
                    m_FloatingPanel.SetTransformDirect(new Vector3(0f, 75f, 0f), new Vector3(0, 0, 0));
                    m_FloatingPanel.SetViewController(m_FloatingPanelView);
                    m_FloatingPanel.SetBackground(true, Color.black.WithAlpha(.8f));

                    // Scale itself
                    m_FloatingPanel.RTransform.localScale = .8f * Vector3.one;
                }
                catch (Exception l_Exception)
                {
                    Logger.Instance.Error("[UI.Overlays][LevelInfos.Show] Failed to create the floating panel");
                    Logger.Instance.Error(l_Exception);
                }
            }
            // Panel View Binding
            if (m_FloatingPanel != null)
            {
                // The detail widget exists only after OnViewCreation has run, hence the
                // null-conditional: before that, binding is skipped and the panel is shown without
                // level data.
                m_FloatingPanelView.m_SongInfo_Detail?.FromGame(p_BeatMap, p_Cover, p_Characteristic, p_Difficulty);

                m_FloatingPanel.gameObject.SetActive(true);
            }
        }

        internal static void Hide()
        {
            if (m_FloatingPanel != null)
            {
                m_FloatingPanel.gameObject.SetActive(false);
            }
        }

        protected sealed override void OnViewCreation()
        {
            // The favorite toggle and both buttons are disabled, leaving the widget as a read-only
            // view of the level.
            m_SongInfo_Detail = new LevelDetail(transform);
            m_SongInfo_Detail.SetFavoriteToggleEnabled(false);
            m_SongInfo_Detail.SetSecondaryButtonEnabled(false);
            m_SongInfo_Detail.SetPrimaryButtonEnabled(false);
            m_SongInfo_Detail.SetActive(true);
        }
    }
}
