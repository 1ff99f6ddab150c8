/*
 * Shows the player's in-game rank as world-space text while playing in a multiplayer room. Awake
 * builds a hidden, persistent root with a child canvas and one text element, and subscribes to
 * scene changes. When the Playing scene starts, the handler turns the overlay on if the room and
 * settings allow it, attaches a player follower, and starts a delayed lookup of the game's HUD
 * rotation transform. Update copies new rank text from NetworkManager when its update counter
 * changes and copies that HUD's rotation to the root. The overlay hides itself once play or the
 * room ends; the Menu scene also resets it.
 */
using BeatSaberPlus_Multiplayer.Components;
using BeatSaberPlus_Multiplayer.Network;
using CP_SDK;
using CP_SDK.Unity.Extensions;
using UnityEngine;
using CP_SDK.UI.Components;
using System.Collections;
using System.Linq;
using CP_SDK_BS.UI;
using static CP_SDK.UI.UISystem;

namespace BeatSaberPlus_Multiplayer.UI.Overlays
{
    // The SDK's singleton, not the game's global one of the same name.
    using CP_SDK.Unity;
    internal class RankOverlay : PersistentSingleton<RankOverlay>
    {
        const float HEADER_FONT_SIZE = 8f;
        /// <summary>
        /// Offset of the canvas from the root, in the root's local space: 1.8 up and 10 forward.
        /// </summary>
        static readonly Vector3 POSITION    = new Vector3(0, 1.8f, 10);
        static readonly Vector3 ROTATION    = new Vector3(0, 0, 0);
        static readonly Vector3 SCALE       = 0.2f * Vector3.one;

        static readonly Vector2 CANVAS_SIZE = new Vector2(100, 50);
        static readonly Vector2 HEADER_POSITION = new Vector2(0, 15);
        static readonly Vector2 HEADER_SIZE = new Vector2(100, 20);

        Transform   m_Transform         = null;
        Canvas      m_Canvas            = null;
        CText       m_HeaderText        = null;
        Transform   m_FlyingGameHUDRotation  = null;
        /// <summary>
        /// The last RankIndicator_Last value already shown. Because it starts at 0, a counter still
        /// at 0 leaves the current text in place.
        /// </summary>
        long        m_LastUpdate        = 0;

        void Awake()
        {
            gameObject.name = "[UI.Overlays.BigRankOverlay]";

            // Get refs
            m_Transform     = transform;
            // The root starts at the origin; the visible offset comes from the child canvas.
            m_Transform.position        = Vector3.zero;
            m_Transform.eulerAngles     = Vector3.zero;
            m_Transform.localScale      = Vector3.one;

            // Canvas
            var l_CanvasGO = new GameObject();
            l_CanvasGO.transform.SetParent(m_Transform);
            l_CanvasGO.transform.localPosition  = POSITION;
            l_CanvasGO.transform.eulerAngles    = ROTATION;
            l_CanvasGO.transform.localScale     = SCALE;

            m_Canvas = l_CanvasGO.AddComponent<Canvas>();
            m_Canvas.renderMode = RenderMode.WorldSpace;
            // A high sorting order, so this canvas draws over canvases with a lower order.
            m_Canvas.sortingOrder = 100;

            l_CanvasGO.AddComponent<CanvasRenderer>();
            l_CanvasGO.AddComponent<HMUI.CurvedCanvasSettings>().SetRadius(0);

            // Text
            m_HeaderText = TextFactory.Create("HeaderText", m_Canvas.transform as RectTransform);
            m_HeaderText.TMProUGUI.font = GameFont.GetGameFont();
            m_HeaderText.TMProUGUI.fontSharedMaterial = GameFont.GetGameFontSharedMaterial();
            m_HeaderText.SetFontSize(HEADER_FONT_SIZE);
            // Placeholder text with a reduced line height, a faded denominator and a smaller green
            // second line; it is replaced when play starts.
            m_HeaderText.SetAlign(TMPro.TextAlignmentOptions.Capline).SetText("<line-height=30%>1<alpha=#88>/99\n<size=40%><color=green>+100%");
            m_HeaderText.RTransform.anchoredPosition = HEADER_POSITION;
            m_HeaderText.RTransform.sizeDelta = HEADER_SIZE;

            // Config
            var l_CanvasTransform = m_Canvas.transform as RectTransform;
            l_CanvasTransform.SetParent(m_Canvas.transform, false);
            l_CanvasTransform.sizeDelta = CANVAS_SIZE;

            // Register to scene change
            ChatPlexSDK.OnGenericSceneChange -= ChatPlexSDK_OnGenericSceneChange;
            // Removing the handler before adding it keeps it from being registered twice;
            // OnDestroy removes it again.
            ChatPlexSDK.OnGenericSceneChange += ChatPlexSDK_OnGenericSceneChange;

            // Safer
            DontDestroyOnLoad(gameObject);
            // Hidden until a change to the Playing scene activates it, so Update runs only while
            // the overlay is shown.
            gameObject.SetActive(false);
            gameObject.ChangerLayerRecursive(UILayer);
        }

        void OnDestroy()
        {
            ChatPlexSDK.OnGenericSceneChange -= ChatPlexSDK_OnGenericSceneChange;
        }

        void Update()
        {
            // Leaving play, losing the canvas or leaving the room deactivates the overlay, which
            // stops Update until the next change to the Playing scene.
            if (ChatPlexSDK.ActiveGenericScene != EGenericScene.Playing || !m_Canvas || NetworkManager.RoomData == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // Check for status update
            long lastUpdate = NetworkManager.RankIndicator_Last;
            // The text is copied only when the counter moves, not on every frame.
            if (lastUpdate != m_LastUpdate)
            {
                m_HeaderText.TMProUGUI.text = NetworkManager.RankIndicator_Text;
                m_LastUpdate = lastUpdate;
            }

            // Update rotation so it faces the player
            if (m_FlyingGameHUDRotation != null)
                m_Transform.rotation = m_FlyingGameHUDRotation.rotation;
        }

        private void ChatPlexSDK_OnGenericSceneChange(EGenericScene p_Scene)
        {
            switch (p_Scene)
            {
                case EGenericScene.Menu:
                {
                    gameObject.SetActive(false);
                    // Resetting the pose and removing the follower returns the root to its state
                    // after Awake, ready for the next map.
                    gameObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                    var l_Follower = gameObject.GetComponent<PlayerTransformsFollower>();
                    if (l_Follower) Destroy(l_Follower);
                    break;
                }

                case EGenericScene.Playing:
                {
                    // If not in a room, disabled in settings or by the host then don't bother
                    if (NetworkManager.RoomData == null || !MPConfig.Instance.GamePlay.ShowRank || (NetworkManager.RoomData.RoomFlags & Network.Types.ERoomFlag.ForceDisableInGameRank) != 0)
                        break;

                    gameObject.SetActive(true);
                    // Added only if missing, so repeated Playing changes never stack followers.
                    if (!gameObject.GetComponent<PlayerTransformsFollower>())
                        gameObject.AddComponent<PlayerTransformsFollower>();

                    // Set some default text
                    m_HeaderText.SetText("1<alpha=#88>/20");

                    // Wait for FlyingGameHUDRotation to get defined
                    MTCoroutineStarter.Start(Coroutine_FlyingGameHUDRotation());
                    break;
                }
            }
        }

        private IEnumerator Coroutine_FlyingGameHUDRotation()
        {
            // Waits one real-time second before searching. FirstOrDefault and the null-conditional
            // accesses leave the reference null if no FlyingGameHUDRotation exists.
            yield return new WaitForSecondsRealtime(1);
            m_FlyingGameHUDRotation = Resources.FindObjectsOfTypeAll<FlyingGameHUDRotation>().FirstOrDefault()?.gameObject?.transform;
        }
    }
}
