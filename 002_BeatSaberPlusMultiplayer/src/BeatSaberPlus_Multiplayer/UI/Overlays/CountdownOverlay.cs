/*
 * Shows a large world-space countdown number in front of the player, with an optional gong at its
 * start. Awake builds a hidden canvas with one text element and an audio source, and keeps the
 * object across scene loads. StartCountdown restarts the single coroutine that shows the canvas,
 * updates the number and its pulse every frame against real time, and hides the canvas at the end.
 * StopCountdown cancels that coroutine and hides the canvas at once.
 */
using BeatSaberPlus_Multiplayer.Components;
using CP_SDK;
using CP_SDK.UI.Components;
using CP_SDK.Unity.Extensions;
using CP_SDK.XUI;
using CP_SDK_BS.UI;
using System.Collections;
using System.Linq;
using UnityEngine;
using static CP_SDK.UI.UISystem;

namespace BeatSaberPlus_Multiplayer.UI.Overlays
{
    // The SDK's singleton, not the game's global one of the same name.
    using CP_SDK.Unity;
    internal class CountdownOverlay : PersistentSingleton<CountdownOverlay>
    {
        private const float HEADER_FONT_SIZE = 14f;
        private static readonly Vector3 POSITION = new Vector3(0, 2, 40);
        private static readonly Vector3 ROTATION = new Vector3(0, 0, 0);
        private static readonly Vector3 SCALE = 0.8f * Vector3.one;

        private static readonly Vector2 CANVAS_SIZE = new Vector2(100, 50);
        private static readonly Vector2 HEADER_POSITION = new Vector2(0, 15);
        private static readonly Vector2 HEADER_SIZE = new Vector2(100, 20);

        Canvas          m_Canvas    = null;
        CText m_HeaderText = null;
        AudioSource     m_AudioSource = null;
        AudioClip       m_Gong = null;

        void Awake()
        {
            gameObject.name = "BSP_MP_BigCountdown";

            gameObject.transform.position = POSITION;
            gameObject.transform.eulerAngles = ROTATION;
            gameObject.transform.localScale = SCALE;

            m_Canvas = gameObject.AddComponent<Canvas>();
            m_Canvas.renderMode = RenderMode.WorldSpace;

            gameObject.AddComponent<CanvasRenderer>();
            gameObject.AddComponent<HMUI.CurvedCanvasSettings>().SetRadius(0);

            m_HeaderText = TextFactory.Create("HeaderText", m_Canvas.transform as RectTransform);
            m_HeaderText.TMProUGUI.font = GameFont.GetGameFont();
            m_HeaderText.TMProUGUI.fontSharedMaterial = GameFont.GetGameFontSharedMaterial();
            m_HeaderText.SetFontSize(HEADER_FONT_SIZE);
            m_HeaderText.SetAlign(TMPro.TextAlignmentOptions.Capline).SetText("");
            m_HeaderText.RTransform.anchoredPosition = HEADER_POSITION;
            m_HeaderText.RTransform.sizeDelta = HEADER_SIZE;

            var l_CanvasTransform = m_Canvas.transform as RectTransform;
            l_CanvasTransform.sizeDelta = CANVAS_SIZE;

            m_AudioSource = gameObject.AddComponent<AudioSource>();
            // The gong is looked up once, by name, among the loaded audio clips; if none is found
            // it stays null and countdowns run silently.
            m_Gong = Resources.FindObjectsOfTypeAll<AudioClip>().FirstOrDefault(x => x.name == "MultiplayerLobbyGong");

            DontDestroyOnLoad(gameObject);
            m_Canvas.enabled = false;
            gameObject.ChangerLayerRecursive(LayerMask.NameToLayer("UI"));
        }

        internal void StartCountdown(int p_Seconds, bool p_PlayGong)
        {
            // Stopping first means a second call restarts the count instead of leaving two
            // coroutines writing to the same text.
            StopAllCoroutines();
            // Two seconds are added to the requested length, and the gong plays only when the
            // lobby sound setting is also on.
            StartCoroutine(Coroutine_Countdown(p_Seconds + 2, MPConfig.Instance.Lobby.PlaySound && p_PlayGong));
        }

        internal void StopCountdown()
        {
            StopAllCoroutines();
            m_Canvas.enabled = false;
        }

        IEnumerator Coroutine_Countdown(int p_Seconds, bool p_PlayGong)
        {
            m_Canvas.enabled = true;
            // Errors from playing the clip are swallowed so that a sound failure cannot stop the
            // number from showing.
            try
            {
                if (p_PlayGong && m_Gong)
                {
                    m_AudioSource.PlayOneShot(m_Gong, 0.8f);
                }
            }
            catch (System.Exception) { }

            float l_Current = Time.realtimeSinceStartup;
            // The end is truncated to a whole second of real time, so the number changes on whole
            // seconds. Starting at 100.3 with 7 seconds gives a target of 107 and a first shown
            // value of (int)6.7 = 6.
            int l_Target = (int)(l_Current + p_Seconds);
            var l_Waiter = new WaitForEndOfFrame();

            while (l_Current < l_Target)
            {
                // This falls from 1 toward 0 within each real second. At 100.3 it is 0.7, which
                // gives scale 0.94 and alpha 0.82. Each new number appears full size and bright,
                // then shrinks toward 0.8 and fades toward 0.4.
                float l_Current_Dot = 1.0f - (l_Current - (int)l_Current);
                float l_Scale_K = 0.8f + l_Current_Dot * 0.2f;
                float l_Color_K = 0.4f + l_Current_Dot * 0.6f;

                m_HeaderText.SetText(((int)(l_Target - l_Current)).ToString());
                m_HeaderText.SetColor(Color.white.ColorWithAlpha(l_Color_K));
                m_HeaderText.RTransform.localScale = SCALE * l_Scale_K;

                yield return l_Waiter;
                // Unscaled real time keeps the count running even if game time is paused or
                // slowed.
                l_Current = Time.realtimeSinceStartup;
            }

            m_Canvas.enabled = false;
        }
    }
}
