/*
 * Keeps avatar copies of the other room players in the menu and during arena gameplay, and sends
 * the local headset and controller poses to the network while IK sync is on. Scene events, Show
 * and QueueAvatarsUpdate only raise a queued flag. Update drains that flag at most once every 0.2
 * seconds of real time through UpdateAvatars. UpdateAvatars takes a copy of the room's players,
 * picks the menu circle layout or the arena line layout, and then creates, moves or removes one
 * avatar per player through UpdateAvatarsAvatar. Avatars are cloned from a stripped copy of the
 * game's avatar editor preview and tracked by LUID in m_Avatars; removed ones fade out and are
 * destroyed by a coroutine started through MTCoroutineStarter.
 */
using BeatSaber.BeatAvatarSDK;
using BeatSaberPlus_Multiplayer.Components;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.Utils;
using CP_SDK;
using CP_SDK.Config;
using IPA.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace BeatSaberPlus_Multiplayer.Managers
{
    // The SDK's singleton, not the game's global one of the same name.
    using CP_SDK.Unity;
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// Unity drives it through Awake, Update and OnDestroy; every other entry point is called from
    /// outside or from the queued update pass.
    /// </summary>
    internal class AvatarManager : PersistentSingleton<AvatarManager>
    {
        // Public

        /// <summary>
        /// Realtime since startup, on the last Unity Update call
        /// </summary>
        internal static float LastRealtimeSinceStartup
        {
            // Written at the start of each Update, so between frames it can lag the real clock by
            // up to one frame.
            get { return m_LastRealtimeSinceStartup; }
        }

        // Private
        private static int[] s_ArenaLinePlacementOffset = { 3, 4, 2, 5, 1, 6, 0, 7 };
        /// <summary>
        /// Arena slot tables, indexed by position inside one line: slot i uses column
        /// s_ArenaLinePlacementOffset[i] and z offset s_ArenaLinePlacementOffsetDepth[i]. Columns
        /// fill from the middle outward in pairs (3,4, then 2,5, ...), and each pair sits 1.4
        /// further back. Both arrays must keep the same length, since that length (8) is the number
        /// of slots per line.
        /// </summary>
        private static float[] s_ArenaLinePlacementOffsetDepth = { 0.0f, 0.0f, -1.4f, -1.4f, -2.8f, -2.8f, -4.2f, -4.2f };
        /// <summary>
        /// Static backing field, so every reader sees the value from the last Update of the single
        /// manager.
        /// </summary>
        private static float m_LastRealtimeSinceStartup = 0f;

        /// <summary>
        /// Live avatars, with at most one per LUID because AddOrReplaceAvatar removes any existing
        /// entry first; FindAvatar searches this list linearly.
        /// </summary>
        private List<RemotePlayerAvatarController> m_Avatars = new List<RemotePlayerAvatarController>();
        /// <summary>
        /// Reused copy of the room's players, refilled under the network lock on each update pass
        /// so the layout code works on a copy.
        /// </summary>
        private List<PlayerData> m_RoomPlayersBuffer = new List<PlayerData>();
        /// <summary>
        /// Arena-only subset of m_RoomPlayersBuffer: other, non-spectating players whose state is
        /// Playing.
        /// </summary>
        private List<PlayerData> m_OtherPlayersBuffer = new List<PlayerData>();
        /// <summary>
        /// Taken from the game's avatar editor and pushed into each clone's visual controller
        /// before it applies the avatar data.
        /// </summary>
        private AvatarPartsModel m_AvatarPartsModel = null;
        /// <summary>
        /// Inactive source object cloned by CreateAvatar; rebuilt on every menu scene load and
        /// lazily by UpdateAvatars.
        /// </summary>
        private GameObject m_AvatarTemplate = null;
        /// <summary>
        /// Current IK state; EnableIK and DisableIK flip it, and CreateAvatar passes it to each new
        /// avatar.
        /// </summary>
        private bool m_DoIKSync = false;
        /// <summary>
        /// Local tracking transforms; Update searches for them again whenever one is destroyed or
        /// inactive.
        /// </summary>
        private Transform m_LocalHMD = null;
        private Transform m_LocalLeftHand = null;
        private Transform m_LocalRightHand = null;
        /// <summary>
        /// True while an update pass is still pending, including when the previous pass stopped
        /// early.
        /// </summary>
        private bool m_UpdateAvatarQueued = false;
        /// <summary>
        /// When true, avatars snap to their targets and all new avatars are created in one pass; it
        /// is cleared once a pass completes.
        /// </summary>
        private bool m_UpdateAvatarInstant = false;
        /// <summary>
        /// Earliest realtime at which the next update pass may run.
        /// </summary>
        private float m_UpdateAvatatNext = 0f;

        // Private Methods
        private void Awake()
        {
            // Called directly so the parts model and template exist without waiting for the next
            // menu load event.
            Logic_OnMenuSceneLoaded();

            // Each hand is the first active VRController on that XR node, or null when none is
            // found.
            m_LocalHMD = Camera.main?.transform;
            m_LocalLeftHand = Resources.FindObjectsOfTypeAll<VRController>().Where(x => x.gameObject.activeInHierarchy && x.node == UnityEngine.XR.XRNode.LeftHand)?.FirstOrDefault()?.transform;
            m_LocalRightHand = Resources.FindObjectsOfTypeAll<VRController>().Where(x => x.gameObject.activeInHierarchy && x.node == UnityEngine.XR.XRNode.RightHand)?.FirstOrDefault()?.transform;

            // Removing the handler before adding it keeps it registered once even if Awake runs
            // again.
            CP_SDK_BS.Game.Logic.OnMenuSceneLoaded -= Logic_OnMenuSceneLoaded;
            CP_SDK_BS.Game.Logic.OnMenuSceneLoaded += Logic_OnMenuSceneLoaded;

            // Avatar Logic
            ChatPlexSDK.OnGenericSceneChange -= ChatPlexSDK_OnGenericSceneChange;
            ChatPlexSDK.OnGenericSceneChange += ChatPlexSDK_OnGenericSceneChange;
        }

        /// <summary>
        /// Unhooks both events so a destroyed manager receives no more callbacks.
        /// </summary>
        private void OnDestroy()
        {
            CP_SDK_BS.Game.Logic.OnMenuSceneLoaded -= Logic_OnMenuSceneLoaded;
            ChatPlexSDK.OnGenericSceneChange -= ChatPlexSDK_OnGenericSceneChange;
        }

        /// <summary>
        /// Runs on every menu scene load: destroys the old template and builds a new one from the
        /// current scene's objects.
        /// </summary>
        private void Logic_OnMenuSceneLoaded()
        {
            if (m_AvatarTemplate)
                DestroyImmediate(m_AvatarTemplate);

            var l_AvatarEditor = Resources.FindObjectsOfTypeAll<BeatSaber.BeatAvatarAdapter.AvatarEditor.BeatAvatarEditorViewController>().FirstOrDefault();
            m_AvatarPartsModel = l_AvatarEditor._avatarPartsModel;
            // With the field cleared here, the check below always passes and SetupAvatarTemplate
            // runs.
            m_AvatarTemplate = null;

            // Load Templates
            if (!m_AvatarTemplate)
                SetupAvatarTemplate();
        }

        // Avatar Logic
        private void ChatPlexSDK_OnGenericSceneChange(EGenericScene p_Scene)
        {
            // We do not have a room / are in a room
            if (NetworkManager.RoomData == null)
                return;

            // Menu always shows avatars. Game shows them only when the local Arena setting is on
            // and the room does not set ForceDisableArenaMode; otherwise they are hidden.
            if (p_Scene == EGenericScene.Menu)
                Show();
            else if (p_Scene == EGenericScene.Game)
            {
                RoomData l_Room = NetworkManager.RoomData;

                if (JsonConfig<MPConfig>.Instance.RoomQuickSettings.Arena && (l_Room.RoomFlags & ERoomFlag.ForceDisableArenaMode) == 0)
                    Show();
                else
                    Hide();
            }
        }

        /// <summary>
        /// Show our players avatars
        /// </summary>
        internal void Show()
        {
            // We are not connected
            if (NetworkManager.RoomData == null)
                return;

            // Queues an instant pass first, so existing avatars snap to fresh slots right after
            // being reactivated.
            QueueAvatarsUpdate(true);

            int l_Count = m_Avatars.Count;
            for (int l_I = 0; l_I < l_Count; l_I++)
                m_Avatars[l_I].gameObject.SetActive(true);
        }

        /// <summary>
        /// Queue an avatars update
        /// </summary>
        /// <param name="p_Instant">Should we update instantly</param>
        internal void QueueAvatarsUpdate(bool p_Instant)
        {
            // Does nothing while DisplayAvatar is off. Each call overwrites the instant flag, so
            // QueueAvatarsUpdate(true) followed by QueueAvatarsUpdate(false) before the next pass
            // gives an animated update.
            if (!JsonConfig<MPConfig>.Instance.Avatar.DisplayAvatar)
                return;

            m_UpdateAvatarQueued   = true;
            m_UpdateAvatarInstant  = p_Instant;
        }

        /// <summary>
        /// Fast avatar hide during gameplay
        /// </summary>
        /// <param name="p_PlayerLUID">Player LUID</param>
        internal void FastAvatarHide(uint p_PlayerLUID)
        {
            if (!JsonConfig<MPConfig>.Instance.Avatar.DisplayAvatar)
                return;

            // Scaling to zero hides the avatar but keeps it active and registered in m_Avatars,
            // unlike Hide or RemoveAvatar.
            if (FindAvatar(p_PlayerLUID, out RemotePlayerAvatarController l_AvatarController))
                l_AvatarController.transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Hide our players avatars
        /// </summary>
        internal void Hide()
        {
            // Stopping the relocation coroutines freezes avatars where they are; they are only
            // deactivated, not destroyed.
            StopAllCoroutines();

            int l_Count = m_Avatars.Count;
            for (int l_I = 0; l_I < l_Count; l_I++)
                m_Avatars[l_I].gameObject.SetActive(false);
        }

        /// <summary>
        /// Clear our players avatars
        /// </summary>
        internal void Clear()
        {
            // Delayed-destroy coroutines run through MTCoroutineStarter, so this StopAllCoroutines
            // only stops relocations.
            StopAllCoroutines();

            ClearAvatars();
        }

        internal void EnableIK()
        {
            // Guard so repeated calls skip the loop; avatars created later get the flag in
            // CreateAvatar.
            if (m_DoIKSync)
                return;

            m_DoIKSync = true;

            int l_Count = m_Avatars.Count;
            for (int l_I = 0; l_I < l_Count; l_I++)
                m_Avatars[l_I].SetIKEnabled(true);
        }

        /// <summary>
        /// Mirror of EnableIK, with the same guard.
        /// </summary>
        internal void DisableIK()
        {
            if (!m_DoIKSync)
                return;

            m_DoIKSync = false;

            int l_Count = m_Avatars.Count;
            for (int l_I = 0; l_I < l_Count; l_I++)
                m_Avatars[l_I].SetIKEnabled(false);
        }

        private void Update()
        {
            m_LastRealtimeSinceStartup = Time.realtimeSinceStartup;

            if (m_UpdateAvatarQueued)
            {
                // Throttles passes to one every 0.2 seconds. The return value keeps the queue
                // alive, so a non-instant pass that creates one avatar at t=10.0 returns true and
                // the next runs after 10.2; five new players therefore appear about 0.2 seconds
                // apart.
                if (m_LastRealtimeSinceStartup > m_UpdateAvatatNext)
                {
                    m_UpdateAvatarQueued    = UpdateAvatars();
                    m_UpdateAvatatNext      = m_LastRealtimeSinceStartup + 0.2f;
                }
            }

            // If local avatar IK is enabled
            if (m_DoIKSync && NetworkManager.RoomData != null)
            {
                // Transforms can go stale across scene changes, so each one is looked up again
                // once it is missing or inactive.
                if (!m_LocalHMD || !m_LocalHMD.gameObject.activeInHierarchy)
                    m_LocalHMD = Camera.main?.transform;
                if (!m_LocalLeftHand || !m_LocalLeftHand.gameObject.activeInHierarchy)
                    m_LocalLeftHand = Resources.FindObjectsOfTypeAll<VRController>().Where(x => x.gameObject.activeInHierarchy && x.node == UnityEngine.XR.XRNode.LeftHand)?.FirstOrDefault()?.transform;
                if (!m_LocalRightHand || !m_LocalRightHand.gameObject.activeInHierarchy)
                    m_LocalRightHand = Resources.FindObjectsOfTypeAll<VRController>().Where(x => x.gameObject.activeInHierarchy && x.node == UnityEngine.XR.XRNode.RightHand)?.FirstOrDefault()?.transform;

                // Send if all in place
                if (m_LocalHMD && m_LocalLeftHand && m_LocalRightHand)
                    NetworkManager.Logic_LocalPlayerIK_Set(m_LocalHMD.position, m_LocalHMD.rotation, m_LocalLeftHand.position, m_LocalLeftHand.rotation, m_LocalRightHand.position, m_LocalRightHand.rotation);
            }
        }

        /// <summary>
        /// Ignores LUIDs that have no avatar, such as players hidden by the display limit.
        /// </summary>
        internal void OnPlayerNameChanged(uint p_LUID, string p_Name)
        {
            if (!FindAvatar(p_LUID, out RemotePlayerAvatarController l_RemotePlayerAvatar))
                return;

            l_RemotePlayerAvatar.SetName(p_Name);
        }

        /// <summary>
        /// Returns early if a template already exists or no AvatarTweenController is loaded;
        /// UpdateAvatars then retries on later passes.
        /// </summary>
        private void SetupAvatarTemplate()
        {
            if (m_AvatarTemplate)
                return;

            GameObject l_TemplateOrigin = Resources.FindObjectsOfTypeAll<BeatSaber.BeatAvatarAdapter.AvatarEditor.AvatarTweenController>().FirstOrDefault()?.gameObject;
            if (!l_TemplateOrigin)
                return;

			// The copy is parented to this manager and kept inactive; CreateAvatar activates each
			// clone.
			m_AvatarTemplate = Instantiate(l_TemplateOrigin.gameObject);
            m_AvatarTemplate.transform.SetParent(transform, false);
            m_AvatarTemplate.transform.localScale = Vector3.one;
            m_AvatarTemplate.SetActive(false);

            // These components are destroyed on the template, so no clone carries them.
            var l_Kernel        = m_AvatarTemplate.GetComponent<Zenject.DefaultGameObjectKernel>();
            var l_GOContext     = m_AvatarTemplate.GetComponent<Zenject.GameObjectContext>();
            var l_ZBinding      = m_AvatarTemplate.GetComponent<Zenject.ZenjectBinding>();
            var l_ZSMBInjector  = m_AvatarTemplate.GetComponent<Zenject.ZenjectStateMachineBehaviourAutoInjecter>();
            var l_Animator      = m_AvatarTemplate.GetComponent<DeactivateAnimatorOnInputFocusCapture>();
            var l_AvatarTween   = m_AvatarTemplate.GetComponent<BeatSaber.BeatAvatarAdapter.AvatarEditor.AvatarTweenController>();

            // Destroy components
            if (l_Kernel)           DestroyImmediate(l_Kernel);
            if (l_GOContext)        DestroyImmediate(l_GOContext);
            if (l_ZBinding)         DestroyImmediate(l_ZBinding);
            if (l_ZSMBInjector)     DestroyImmediate(l_ZSMBInjector);
            if (l_Animator)         DestroyImmediate(l_Animator);
            if (l_AvatarTween)      DestroyImmediate(l_AvatarTween);

            // All colliders in the template's hierarchy are removed as well.
            foreach (Collider l_Collider in m_AvatarTemplate.GetComponentsInChildren<Collider>())
                DestroyImmediate(l_Collider);
        }

        /// <summary>
        /// Clones the template at the given pose, applies the player's look, then attaches and
        /// initializes the avatar controller with IK, name and saber visibility.
        /// </summary>
        private RemotePlayerAvatarController CreateAvatar(PlayerData p_Player, Vector3 p_Position, Quaternion p_Rotation, AvatarData p_AvatarData)
        {
            GameObject l_Avatar = Instantiate(m_AvatarTemplate.gameObject);
            l_Avatar.transform.SetParent(transform, false);
            l_Avatar.transform.SetPositionAndRotation(p_Position, p_Rotation);
            l_Avatar.SetActive(true);

            BeatAvatarVisualController l_BeatAvatarVisualController = l_Avatar.GetComponentInChildren<BeatAvatarVisualController>();
            if (l_BeatAvatarVisualController)
            {
                // The parts model goes into the private field through reflection before
                // UpdateAvatarVisual uses it.
                l_BeatAvatarVisualController.SetField("_avatarPartsModel", m_AvatarPartsModel);
                l_BeatAvatarVisualController.UpdateAvatarVisual(p_AvatarData);
            }

            RemotePlayerAvatarController l_AvatarController = l_Avatar.AddComponent<RemotePlayerAvatarController>();
            l_AvatarController.Init(p_Player.LUID, PlayerNameFormatter.Format(p_Player, false));
            l_AvatarController.SetIKEnabled(m_DoIKSync);
            l_AvatarController.OnRelocated();
            l_AvatarController.PresentAvatar();
            l_AvatarController.SetNameVisibile(true);
            l_AvatarController.SetSabersVisible(false);

            return l_AvatarController;
        }

        /// <summary>
        /// Returns true when the pass must run again, either because prerequisites were missing or
        /// because it stopped early after creating an avatar.
        /// </summary>
        private bool UpdateAvatars()
        {
            RoomData    l_Room              = NetworkManager.RoomData;
            PlayerData  l_SelfPlayer        = NetworkManager.SelfPlayer;
            EGenericScene  l_ActiveScene    = ChatPlexSDK.ActiveGenericScene;

            // We do not have a room / are in a room
            if (l_Room == null)
                return false;

            bool l_ModArena = JsonConfig<MPConfig>.Instance.RoomQuickSettings.Arena && (l_Room.RoomFlags & ERoomFlag.ForceDisableArenaMode) == 0;

            // In gameplay without arena mode nothing is placed; the pass stays pending and keeps
            // the current instant flag.
            if (!l_ModArena && l_ActiveScene == EGenericScene.Game)
            {
                QueueAvatarsUpdate(m_UpdateAvatarInstant);
                return true;
            }

            // Without a template nothing can be created, so the pass builds one and retries on the
            // next throttled pass.
            if (!m_AvatarTemplate)
            {
                SetupAvatarTemplate();
                QueueAvatarsUpdate(m_UpdateAvatarInstant);
                return true;
            }

            // Make a local copy of the players we want to display
            {
                m_RoomPlayersBuffer.Clear();

                // The network list is copied under its lock, and the rest of the pass works on the
                // copy.
                lock (NetworkManager.RoomPlayersLUnsafe)
                {
                    int l_Count = NetworkManager.RoomPlayersLUnsafe.Count;
                    for (int l_I = 0; l_I < l_Count; l_I++)
                        m_RoomPlayersBuffer.Add(NetworkManager.RoomPlayersLUnsafe[l_I]);
                }

                //! Force remove spectating people (Based on settings)
                {
                    bool l_IsTournament = l_Room?.RoomType == ERoomType.Tournament;
                    // Spectators are dropped when the room sets ForceHideSpectatingAvatars or is a
                    // tournament. After a RemoveAt, the index and count step back so the shifted
                    // element is checked: for [A, S, S, B], both S entries go and B is still
                    // visited.
                    if (((l_Room.RoomFlags & ERoomFlag.ForceHideSpectatingAvatars) != 0) || l_IsTournament)
                    {
                        int l_Count = m_RoomPlayersBuffer.Count;
                        for (int l_I = 0; l_I < l_Count; l_I++)
                        {
                            if (m_RoomPlayersBuffer[l_I].Spectate)
                            {
                                m_RoomPlayersBuffer.RemoveAt(l_I);
                                l_I--;
                                l_Count--;
                            }
                        }
                    }
                }
            }

            // Scenes other than arena gameplay and menu fall through, leaving the avatars
            // untouched.
            if (l_ModArena && l_ActiveScene == EGenericScene.Game)
            {
                if (UpdateAvatarsPlaying(l_Room, l_SelfPlayer))
                    return true;
            }
            else if (l_ActiveScene == EGenericScene.Menu)
            {
                if (UpdateAvatarsMenu(l_Room, l_SelfPlayer))
                    return true;
            }

            // Reached only when the layout finished, so the instant flag lasts until a full pass
            // completes.
            m_UpdateAvatarInstant = false;
            return false;
        }

        /// <summary>
        /// Places the other players on a circle in front of the local player. The radius is at
        /// least 6 and grows with player count, and points sit at half the radius from a center
        /// pushed forward by that same half. With 4 players: radius 6, center z=3.3, step π/2.
        /// Player 1 lands at angle 0 → (3,0,3.3), player 2 at π/2 → (0,0,6.3), and player 3 at π →
        /// (-3,0,3.3).
        /// </summary>
        private bool UpdateAvatarsMenu(RoomData p_Room, PlayerData p_SelfPlayer)
        {
            int     l_PlayersCount      = m_RoomPlayersBuffer.Count;

            float   l_MultiplayerAvatarWidth    = 2.734485f;
            float   l_CircumferenceNeeded       = l_PlayersCount * l_MultiplayerAvatarWidth;

            float   l_CircleRadius              = Mathf.Max(6.0f, l_CircumferenceNeeded / Mathf.PI);
            float   l_Pi                        = Mathf.PI;
            float   l_2Pi                       = 2.0f * l_Pi;
            float   l_FPi                       = 3.0f * l_Pi / 2.0f;
            float   l_BAngle                    = l_2Pi / l_PlayersCount;
            Vector3 l_CircleOrigin              = new Vector3(0.0f, 0.0f, 0.3f + l_CircleRadius / 2.0f);

            StopAllCoroutines();
            RemoveAvatarsIfNotIn(m_RoomPlayersBuffer);

            // The loop starts at 1 because offset 0 is the local player, whose slot at angle 3π/2
            // would be nearest the origin.
            int l_SelfPlayerIndex = m_RoomPlayersBuffer.IndexOf(p_SelfPlayer);
            for (int l_I = 1; l_I < l_PlayersCount; l_I++)
            {
                int     l_LI        = (l_SelfPlayerIndex + l_I) % l_PlayersCount;
                PlayerData OPlayer  = m_RoomPlayersBuffer[l_LI];
                // Display uses ring distance from the local player. With 10 players, the local
                // player at index 0 and AmountToDisplay 4, distances up to 2 pass, so indexes 1,
                // 2, 8 and 9 are shown and the others are removed.
                bool    l_Display   = Mathf.Min(Mathf.Abs(l_SelfPlayerIndex - l_LI), l_PlayersCount - Mathf.Abs(l_SelfPlayerIndex - l_LI)) <= JsonConfig<MPConfig>.Instance.Avatar.AmountToDisplay / 2;
                float   OAngle      = (l_FPi + l_BAngle * l_I) % l_2Pi;
                Vector3 OPosition   = new Vector3(Mathf.Cos(OAngle) * (l_CircleRadius / 2.0f), 0.0f, Mathf.Sin(OAngle) * (l_CircleRadius / 2.0f)) + l_CircleOrigin;
                // Each avatar faces the circle center; a yaw within 0.01 of zero is replaced by a
                // 180-degree turn.
                Quaternion OForward = Quaternion.LookRotation(Vector3.RotateTowards(Vector3.forward, l_CircleOrigin - OPosition, 4.0f * l_Pi, 0.1f));
                if (Mathf.Abs(0.0f - OForward.eulerAngles.y) < 0.01f)
                    OForward = Quaternion.Euler(0.0f, 180.0f, 0.0f);

                // A true result ends this pass early; the remaining players are handled on the
                // next one.
                if (UpdateAvatarsAvatar(OPlayer, l_Display, p_Room.State, OPosition, OForward, true, 0.5f))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Arena layout for other players who are playing. Players fill lines of 8 slots, and each
        /// further line sits 1 higher and 1.5 further away. The origin x is -((7 × 1.472415) + 12)
        /// / 2 ≈ -11.153, which centers the row including a 12-unit gap between columns 3 and 4.
        /// </summary>
        private bool UpdateAvatarsPlaying(RoomData p_Room, PlayerData p_SelfPlayer)
        {
            m_OtherPlayersBuffer.Clear();
            for (int l_I = 0; l_I < m_RoomPlayersBuffer.Count; l_I++)
            {
                PlayerData l_OPlayer = m_RoomPlayersBuffer[l_I];
                if (l_OPlayer == p_SelfPlayer)
                    continue;
                if (l_OPlayer.Spectate)
                    continue;
                if (l_OPlayer.State != EPlayerState.Playing)
                    continue;

                m_OtherPlayersBuffer.Add(l_OPlayer);
            }

            float   l_AvatarDistance    = 12.0f;
            float   l_AvatarWidthMargin = 1.472415f;
            float   l_AvatarOffsetHeight = 1.0f;
            Vector3 l_LineStep          = new Vector3(0, l_AvatarOffsetHeight, 1.5f);
            int     l_PositionsCount    = s_ArenaLinePlacementOffset.Length;
            float   l_Depth             = 12.0f;
            Vector3 l_PlacementOrigin   = new Vector3((((l_PositionsCount - 1) * l_AvatarWidthMargin) + l_AvatarDistance) / -2.0f, 0, l_Depth);

            StopAllCoroutines();
            RemoveAvatarsIfNotIn(m_OtherPlayersBuffer);

            //!Add new ones & update the old ones
            int l_OPlayersCount = m_OtherPlayersBuffer.Count;
            for (int l_I = 0; l_I < l_OPlayersCount; l_I++)
            {
                PlayerData l_OPlayer = m_OtherPlayersBuffer[l_I];

                // Compute positions
                int l_Line              = l_I / l_PositionsCount;
                int l_IInLine           = l_I - (l_Line * l_PositionsCount);
                int l_PlacementOffset   = s_ArenaLinePlacementOffset[l_IInLine];

                Vector3 l_OPosition             = (l_Line * l_LineStep) + new Vector3(l_PlacementOffset * l_AvatarWidthMargin, 0.0f, s_ArenaLinePlacementOffsetDepth[l_IInLine]);
                // Zero-based index, so exactly AmountToDisplay players count as displayed here.
                bool l_HasControllers           = l_I < JsonConfig<MPConfig>.Instance.Avatar.AmountToDisplay;
                // Columns 4 to 7 move past the gap. Index 0 (column 3) ends at x ≈ 4.417 − 11.153
                // = −6.736, and index 1 (column 4) at 5.890 + 12 − 11.153 = 6.736, which keeps the
                // row symmetric at z=12.
                if (l_PlacementOffset >= l_PositionsCount / 2)
                    l_OPosition.x += l_AvatarDistance;
                l_OPosition                     += l_PlacementOrigin;

                // Arena avatars turn toward the world origin, with the same zero-yaw replacement
                // as the menu.
                Quaternion l_Forward            = Quaternion.LookRotation(Vector3.RotateTowards(Vector3.forward, -l_OPosition, 4.0f * Mathf.PI, 0.1f));
                if (Mathf.Abs(0.0f - l_Forward.eulerAngles.y) < 0.01f)
                    l_Forward = Quaternion.Euler(0.0f, 180.0f, 0.0f);

                // Update !
                if (UpdateAvatarsAvatar(l_OPlayer, l_HasControllers, p_Room.State, l_OPosition, l_Forward, false, 0.0f))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Moves, removes or creates one player's avatar. Sabers show only while the room is
        /// Playing and the player is neither spectating nor Finished. It returns true only after
        /// creating an avatar in non-instant mode, which limits each animated pass to one new
        /// avatar.
        /// </summary>
        private bool UpdateAvatarsAvatar(PlayerData p_Player, bool p_ShouldDisplay, ERoomState p_RoomState, Vector3 p_Position, Quaternion p_Rotation, bool p_NameVisible, float p_AnimateTime)
        {
            bool l_SabersVisible = p_RoomState == ERoomState.Playing && !p_Player.Spectate && p_Player.State != EPlayerState.Finished;
            // The second check also rejects an entry whose Unity object has already been
            // destroyed.
            if (FindAvatar(p_Player.LUID, out RemotePlayerAvatarController l_AvatarO) && l_AvatarO)
            {
                if (p_ShouldDisplay)
                {
                    l_AvatarO.SetNameVisibile(p_NameVisible);
                    l_AvatarO.SetSabersVisible(l_SabersVisible);
                    // In instant mode the time is 0, so the coroutine snaps the avatar straight to
                    // the target. Otherwise it animates for p_AnimateTime.
                    StartCoroutine(Coroutine_Relocate(l_AvatarO, p_Position, p_Rotation, m_UpdateAvatarInstant ? 0.0f : p_AnimateTime));
                }
                else
                    RemoveAvatar(l_AvatarO.PlayerLUID);
            }
            else if (p_ShouldDisplay)
            {
                // A new avatar is created directly at its slot, with no relocation animation.
                RemotePlayerAvatarController l_RemoteAvatar = CreateAvatar(p_Player, p_Position, p_Rotation, p_Player.AvatarData.ToGame());
                l_RemoteAvatar.SetSabersVisible(l_SabersVisible);
                AddOrReplaceAvatar(p_Player.LUID, l_RemoteAvatar);

                if (!m_UpdateAvatarInstant)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An inactive avatar is destroyed at once. An active one runs its hide presentation, waits
        /// one second of real time, and is then destroyed if it still exists.
        /// </summary>
        private IEnumerator Coroutine_DelayedDestroy(RemotePlayerAvatarController p_Avatar)
        {
            if (!p_Avatar.gameObject.activeSelf)
            {
                Destroy(p_Avatar.gameObject);
                yield break;
            }

            p_Avatar.HideAvatar();
            yield return new WaitForSecondsRealtime(1.0f);

            // The object may have been destroyed elsewhere during the wait.
            if (p_Avatar && p_Avatar.gameObject)
                Destroy(p_Avatar.gameObject);
        }

        /// <summary>
        /// Interpolates from the current pose to the target over p_Time seconds of real time,
        /// updating the avatar every frame. With p_Time 0.5, at 0.25 seconds the avatar is halfway;
        /// with p_Time 0 the loop is skipped and it snaps.
        /// </summary>
        private IEnumerator Coroutine_Relocate(RemotePlayerAvatarController p_Avatar, Vector3 p_Position, Quaternion p_Rotation, float p_Time = 0.5f)
        {
            WaitForEndOfFrame   l_Waiter        = new WaitForEndOfFrame();
            float               l_StartTime     = Time.realtimeSinceStartup;
            Vector3             l_StartPosition = p_Avatar.transform.position;
            Quaternion          l_StartRotation = p_Avatar.transform.rotation;

            while (Time.realtimeSinceStartup - l_StartTime < p_Time)
            {
                float       l_LerpProgress      = (Time.realtimeSinceStartup - l_StartTime) / p_Time;
                Vector3     l_Position          = Vector3.Lerp(l_StartPosition, p_Position, l_LerpProgress);
                Quaternion  l_Rotation          = Quaternion.LerpUnclamped(l_StartRotation, p_Rotation, l_LerpProgress);

                p_Avatar.transform.SetPositionAndRotation(l_Position, l_Rotation);
                p_Avatar.OnRelocated();
                yield return l_Waiter;
            }

            // The final set lands exactly on the target, since the last loop frame stops short of
            // progress 1.
            p_Avatar.transform.SetPositionAndRotation(p_Position, p_Rotation);
            p_Avatar.OnRelocated();
        }

        /// <summary>
        /// Any existing avatar with the same LUID is removed and destroyed before the new one is
        /// registered.
        /// </summary>
        private void AddOrReplaceAvatar(uint p_PlayerLUID, RemotePlayerAvatarController p_Avatar)
        {
            if (FindAvatar(p_PlayerLUID, out RemotePlayerAvatarController l_AvatarO))
                RemoveAvatar(p_PlayerLUID);

            m_Avatars.Add(p_Avatar);
        }

        /// <summary>
        /// Returns the first match in m_Avatars, or false with a null result.
        /// </summary>
        private bool FindAvatar(uint p_PlayerLUID, out RemotePlayerAvatarController p_Avatar)
        {
            p_Avatar = null;

            int l_Count = m_Avatars.Count;
            for (int l_I = 0; l_I < l_Count; l_I++)
            {
                if (m_Avatars[l_I].PlayerLUID == p_PlayerLUID)
                {
                    p_Avatar = m_Avatars[l_I];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes and destroys every avatar whose LUID is absent from the given list, stepping the
        /// index back after each RemoveAt so no entry is skipped.
        /// </summary>
        private void RemoveAvatarsIfNotIn(List<PlayerData> p_PlayerList)
        {
            int l_Count = m_Avatars.Count;
            int l_PlayerCount = p_PlayerList.Count;
            for (int l_I = 0; l_I < l_Count; l_I++)
            {
                RemotePlayerAvatarController l_Avatar = m_Avatars[l_I];
                bool l_Found = false;

                for (int l_J = 0; l_J < l_PlayerCount; l_J++)
                {
                    if (p_PlayerList[l_J].LUID == l_Avatar.PlayerLUID)
                    {
                        l_Found = true;
                        break;
                    }
                }

                if (!l_Found)
                {
                    m_Avatars.RemoveAt(l_I);
                    MTCoroutineStarter.Start(Coroutine_DelayedDestroy(l_Avatar));
                    l_I--;
                    l_Count--;
                }
            }
        }

        /// <summary>
        /// Does nothing for an unknown LUID; otherwise the avatar is unregistered and then faded
        /// and destroyed.
        /// </summary>
        private void RemoveAvatar(uint p_PlayerLUID)
        {
            if (!FindAvatar(p_PlayerLUID, out RemotePlayerAvatarController l_AvatarO))
                return;

            m_Avatars.Remove(l_AvatarO);
            MTCoroutineStarter.Start(Coroutine_DelayedDestroy(l_AvatarO));
        }

        /// <summary>
        /// All destroy coroutines are started before the list is cleared, and each one keeps its
        /// own reference.
        /// </summary>
        private void ClearAvatars()
        {
            int l_Count = m_Avatars.Count;
            for (int l_I = 0; l_I < l_Count; l_I++)
                MTCoroutineStarter.Start(Coroutine_DelayedDestroy(m_Avatars[l_I]));

            m_Avatars.Clear();
        }
    }
}
