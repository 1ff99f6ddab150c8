/*
 * Shows a large pulsing number that counts down seconds on a flat world-space canvas far ahead of
 * the player, with an optional gong sound. Awake builds the canvas, text and audio source once and
 * hides only the canvas. StartCountdown replaces any running countdown with a new coroutine, which
 * updates the digit every frame and hides the canvas when time runs out. StopCountdown ends a
 * countdown early and hides the canvas itself, because a stopped coroutine never reaches its own
 * hide step.
 */
using System.Collections;
using System.Linq;
using BeatSaberMarkupLanguage;
using BeatSaberPlus.SDK.Config;
using HMUI;
using UnityEngine;
using static BeatSaberPlus.SDK.Unity.GameObject;

namespace BeatSaberPlus_Multiplayer.UI
{
    internal class MultiplayerPBigCountdown : PersistentSingleton<MultiplayerPBigCountdown>
    {
        // Values for config to adjust int the future
        private const float HEADER_FONT_SIZE = 14f;

        private static readonly Vector3 POSITION = new Vector3(0f, 2.5f, 40f);
        private static readonly Vector3 ROTATION = new Vector3(0f, 0f, 0f);
        private static readonly Vector3 SCALE = 0.8f * Vector3.one;
        private static readonly Vector2 CANVAS_SIZE = new Vector2(100, 50);
        private static readonly Vector2 HEADER_POSITION = new Vector2(0f, 15f);
        private static readonly Vector2 HEADER_SIZE = new Vector2(100f, 20f);

        // Local variables
        private Canvas m_Canvas = null;
        private TMPro.TMP_Text m_HeaderText = null;

        private AudioSource m_AudioSource = null;

        private AudioClip m_Gong = null;

        private void Awake()
        {
            // Object parents
            gameObject.name = "BSP_MP_BigCountdown";
            gameObject.transform.position = POSITION;
            gameObject.transform.eulerAngles = ROTATION;
            gameObject.transform.localScale = SCALE;

            // Canvas
            m_Canvas = gameObject.AddComponent<Canvas>();
            m_Canvas.renderMode = RenderMode.WorldSpace;
            (m_Canvas.transform as RectTransform).sizeDelta = CANVAS_SIZE;
            gameObject.AddComponent<CanvasRenderer>();
            gameObject.AddComponent<CurvedCanvasSettings>().SetRadius(0);

            // Header
            m_HeaderText = BeatSaberUI.CreateText(m_Canvas.transform as RectTransform, "", HEADER_POSITION);
            RectTransform l_HeaderRectTransform = m_HeaderText.transform as RectTransform;
            l_HeaderRectTransform.SetParent(m_Canvas.transform, false);
            l_HeaderRectTransform.anchoredPosition = HEADER_POSITION;
            l_HeaderRectTransform.sizeDelta = HEADER_SIZE;
            m_HeaderText.fontSize = HEADER_FONT_SIZE;
            m_HeaderText.alignment = TMPro.TextAlignmentOptions.Midline;

            // Sounds
            m_AudioSource = gameObject.AddComponent<AudioSource>();
            // The clip is looked up by name among all loaded clips and stays null when none
            // matches; the coroutine then skips the sound.
            m_Gong = Resources.FindObjectsOfTypeAll<AudioClip>().FirstOrDefault(x => x.name == "MultiplayerLobbyGong");

            // Dont destroy on load & Hide
            DontDestroyOnLoad(gameObject);
            // Only the canvas is hidden, not the GameObject, so the object stays active and
            // StartCountdown can still start coroutines on it.
            m_Canvas.enabled = false;

            // Fix HMD only layer
            ChangerLayerRecursive(gameObject, LayerMask.NameToLayer("UI"));
        }

        internal void StartCountdown(int p_Seconds, bool p_PlayGong)
        {
            StopAllCoroutines();
            // The coroutine runs two seconds longer than asked, so 5 becomes 7. The gong needs
            // both the Lobby.PlaySound setting and the caller's flag.
            StartCoroutine(Coroutine_Countdown(p_Seconds + 2, JsonConfig<MPConfig>.Instance.Lobby.PlaySound && p_PlayGong));
        }

        internal void StopCountdown()
        {
            StopAllCoroutines();
            m_Canvas.enabled = false;
        }

        private IEnumerator Coroutine_Countdown(int p_Seconds, bool p_PlayGong)
        {
            m_Canvas.enabled = true;
            if (p_PlayGong && m_Gong)
                m_AudioSource.PlayOneShot(m_Gong, 0.8f);

            // The target is cut to a whole second, so each digit change comes at the same moment
            // the pulse below restarts. Example: StartCountdown(5) at time 100.3 passes 7 and
            // gives a target of 107; the text reads 6 at first and 0 during the last second.
            int l_Target = (int)(Time.realtimeSinceStartup + p_Seconds);
            WaitForEndOfFrame l_Waiter = new WaitForEndOfFrame();
            while (Time.realtimeSinceStartup < l_Target)
            {
                // l_Time falls from 1 toward 0 within each second, so the scale factor goes from
                // 1.0 down to 0.8 and the alpha from 1.0 down to 0.4. At 100.3, l_Time is 0.7, the
                // scale 0.94 and the alpha 0.82.
                float l_Time = 1f - (Time.realtimeSinceStartup - (int)(Time.realtimeSinceStartup));
                float l_Scale = 0.8f + (l_Time * 0.2f);
                float l_Alpha = 0.4f + (l_Time * 0.6f);
                m_HeaderText.text = ((int)(l_Target - Time.realtimeSinceStartup)).ToString();
                m_HeaderText.transform.localScale = SCALE * l_Scale;
                m_HeaderText.color = Color.white.ColorWithAlpha(l_Alpha);
                yield return l_Waiter;
            }
            m_Canvas.enabled = false;
        }
    }
}
