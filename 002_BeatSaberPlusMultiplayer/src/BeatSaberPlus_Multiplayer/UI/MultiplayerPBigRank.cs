/*
 * Floats the local player's rank among non-spectating room players in front of the player during
 * multiplayer play, optionally with the accuracy gap to a neighbour. Awake builds a hidden
 * world-space canvas under a child container and subscribes to scene changes. Entering the
 * multiplayer scene with room data and the ShowRank setting activates the object, attaches a
 * PlayerTransformsFollower and starts a delayed lookup of the HUD rotation object. Update then
 * refreshes the text twice a second, copies that object's rotation, and deactivates everything
 * once the scene or room data is gone. The menu scene resets the position and removes the
 * follower.
 */
using System.Collections;
using System.Linq;
using BeatSaberMarkupLanguage;
using BeatSaberPlus.SDK.Game;
using BeatSaberPlus_Multiplayer.Components;
using BeatSaberPlus_Multiplayer.Network;
using HMUI;
using UnityEngine;
using static BeatSaberPlus.SDK.Game.Logic;
using static BeatSaberPlus.SDK.Unity.GameObject;

namespace BeatSaberPlus_Multiplayer.UI
{
    internal class MultiplayerPBigRank : PersistentSingleton<MultiplayerPBigRank>
    {
        // Values for config to adjust int the future
        private const float HEADER_FONT_SIZE = 8f;
        private static readonly Vector3 POSITION = new Vector3(0f, 2f, 10f);
        private static readonly Vector3 ROTATION = new Vector3(0f, 0f, 0f);
        private static readonly Vector3 SCALE = 0.2f * Vector3.one;
        private static readonly Vector2 CANVAS_SIZE = new Vector2(100, 50);
        private static readonly Vector2 HEADER_POSITION = new Vector2(0f, 15f);
        private static readonly Vector2 HEADER_SIZE = new Vector2(100f, 20f);

        // Local variables
        private Canvas m_Canvas = null;
        private TMPro.TMP_Text m_HeaderText = null;
        private GameObject m_FlyingGameHUDRotation = null;
        /// <summary>
        /// Real time of the last text refresh; because it starts at 0, the first Update after
        /// activation refreshes at once.
        /// </summary>
        private float m_LastUpdate = 0f;

        private void Awake()
        {
            // Object parents
            gameObject.name = "BSP_MP_BigRank";
            gameObject.transform.position = Vector3.zero;
            gameObject.transform.eulerAngles = Vector3.zero;
            gameObject.transform.localScale = Vector3.one;

            // Misc Container
            GameObject l_Container = new GameObject();
            // The offset and small scale live on this child, so anything that moves or turns the
            // root, such as the rotation copy in Update, carries the text along at this local
            // offset.
            l_Container.transform.SetParent(gameObject.transform);
            l_Container.transform.localPosition = POSITION;
            l_Container.transform.eulerAngles = ROTATION;
            l_Container.transform.localScale = SCALE;

            // Canvas
            m_Canvas = l_Container.AddComponent<Canvas>();
            m_Canvas.renderMode = RenderMode.WorldSpace;
            m_Canvas.sortingOrder = 100;
            l_Container.AddComponent<CanvasRenderer>();
            l_Container.AddComponent<CurvedCanvasSettings>().SetRadius(0);

            // Header
            m_HeaderText = BeatSaberUI.CreateText(m_Canvas.transform as RectTransform, "", HEADER_POSITION);
            m_HeaderText.fontSize = HEADER_FONT_SIZE;
            m_HeaderText.alignment = TMPro.TextAlignmentOptions.Midline;
            RectTransform l_CanvasRectTransform = m_Canvas.transform as RectTransform;
            l_CanvasRectTransform.SetParent(m_Canvas.transform, false);
            l_CanvasRectTransform.sizeDelta = CANVAS_SIZE;
            RectTransform l_HeaderRectTransform = m_HeaderText.transform as RectTransform;
            l_HeaderRectTransform.anchoredPosition = HEADER_POSITION;
            l_HeaderRectTransform.sizeDelta = HEADER_SIZE;

            // Register for events
            Logic.OnSceneChange += Logic_OnSceneChange;

            // Dont destroy on load & Hide
            DontDestroyOnLoad(gameObject);
            gameObject.SetActive(false);

            // Fix HMD only layer
            ChangerLayerRecursive(gameObject, LayerMask.NameToLayer("UI"));
        }

        private void Logic_OnSceneChange(SceneType p_Scene)
        {
            switch (p_Scene)
            {
                // Hide on menu
                case SceneType.Menu:
                    {
                        gameObject.SetActive(false);
                        // Returns the root to the origin and drops the follower; the Multiplayer
                        // branch adds a follower again only if none is present.
                        gameObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

                        var follower = gameObject.GetComponent<PlayerTransformsFollower>();
                        if (follower)
                            Destroy(follower);

                        break;
                    }
                // Show on multiplayer
                case SceneType.Multiplayer:
                    {
                        if (BSPNetworkManager.Instance?.RoomData != null
                            && BeatSaberPlus.SDK.Config.JsonConfig<MPConfig>.Instance.GamePlay.ShowRank)
                        {
                            gameObject.SetActive(true);
                            if (!gameObject.GetComponent<PlayerTransformsFollower>())
                                gameObject.AddComponent<PlayerTransformsFollower>();
                            // Placeholder text that shows until the first refresh in Update
                            // replaces it.
                            m_HeaderText.text = "1<alpha=#88>/20";
                            // The coroutine is started on the shared starter rather than on this
                            // object, so it keeps running even if Update deactivates this object
                            // before the one-second wait ends.
                            PersistentSingleton<SharedCoroutineStarter>.instance.StartCoroutine(Coroutine_FlyingGameHUDRotation());

                        }
                        break;
                    }
            }
        }

        private void Update()
        {
            // Get network manager
            var l_BspNetworkManager = BSPNetworkManager.Instance;

            // Check scene and room
            if (ActiveScene != SceneType.Multiplayer || !m_Canvas || l_BspNetworkManager?.RoomData == null)
            {
                // Deactivating also stops further Update calls, so the display stays off until the
                // Multiplayer branch of Logic_OnSceneChange turns it back on.
                gameObject.SetActive(false);
                return;
            }

            // Rank
            if (m_Canvas.enabled)
            {
                // Every 500 ms
                if (Time.realtimeSinceStartup - m_LastUpdate > 0.5f)
                {
                    var l_Players = l_BspNetworkManager.RoomPlayers.Values;
                    var l_Self = l_BspNetworkManager.SelfPlayer;
                    // Rank is 1 plus the number of non-spectators with strictly higher accuracy,
                    // so tied players share a rank. The total counts every non-spectating entry of
                    // RoomPlayers. l_Player_Acc_Higher ends as the lowest accuracy above the local
                    // player and l_Player_Acc_Lower as the highest below; each keeps its start
                    // value of 1 or 0 when no such player exists.
                    var l_Rank = 1;
                    var l_Players_Total = 0;
                    float l_Player_Acc_Lower = 0f;
                    float l_Player_Acc_Higher = 1f;
                    foreach (var l_Player in l_Players)
                    {
                        if (l_Player.Spectate)
                            continue;

                        if (l_Player.Accuracy > l_Self.Accuracy && l_Player.Accuracy < l_Player_Acc_Higher)
                            l_Player_Acc_Higher = l_Player.Accuracy;
                        if (l_Player.Accuracy < l_Self.Accuracy && l_Player.Accuracy > l_Player_Acc_Lower)
                            l_Player_Acc_Lower = l_Player.Accuracy;
                        l_Players_Total++;
                        if (l_Self.Accuracy < l_Player.Accuracy)
                            l_Rank++;
                    }

                    if (BeatSaberPlus.SDK.Config.JsonConfig<MPConfig>.Instance.GamePlay.ShowAccDiff)
                    {
                        // Behind the leader, the red figure is the negative gap to the player just
                        // ahead: an own 0.92 against 0.95 gives -3.00%. In first place, the green
                        // figure is the lead over the player just behind: 0.95 against 0.90 gives
                        // +5.00%. With nobody below, the lower bound stays 0 and the full own
                        // accuracy is shown.
                        if (l_Rank != 1)
                            m_HeaderText.text = $"<line-height=30%>{l_Rank}<alpha=#88>/{l_Players_Total}\n<size=40%><color=red>{(l_Self.Accuracy - l_Player_Acc_Higher) * 100f:0.00}%";
                        else
                            m_HeaderText.text = $"<line-height=30%>{l_Rank}<alpha=#88>/{l_Players_Total}\n<size=40%><color=green>+{(l_Self.Accuracy - l_Player_Acc_Lower) * 100f:0.00}%";
                    }
                    else
                        m_HeaderText.text = $"{l_Rank}<alpha=#88>/{l_Players_Total}";

                    // The time is stamped only after a refresh, so the text changes at most once
                    // every half second of real time.
                    m_LastUpdate = Time.realtimeSinceStartup;
                }
            }

            // The null test plus the Unity bool test skip both a missing and a destroyed object;
            // while it exists, the whole display turns with it.
            if (m_FlyingGameHUDRotation != null &&  m_FlyingGameHUDRotation)
                transform.rotation = m_FlyingGameHUDRotation.transform.rotation;

        }

        private IEnumerator Coroutine_FlyingGameHUDRotation()
        {
            // Waits one real second, unaffected by time scale, before searching. FirstOrDefault
            // leaves the field null when nothing is found, and Update then leaves the rotation
            // alone.
            yield return new WaitForSecondsRealtime(1f);
            m_FlyingGameHUDRotation = Resources.FindObjectsOfTypeAll<FlyingGameHUDRotation>().FirstOrDefault()?.gameObject;
        }
    }
}
