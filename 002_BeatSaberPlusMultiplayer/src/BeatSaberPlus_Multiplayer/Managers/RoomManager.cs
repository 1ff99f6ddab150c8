/*
 * Keeps the local client in step with a multiplayer room by reacting to the network manager's room
 * and status events. It copies the room's modifiers into the game's player data, drives the
 * countdown overlay and the view flow, and starts the selected map when the room moves from
 * warm-up to playing. State transitions are found by comparing each room update with the last
 * state cached here, so the order of updates matters. On warm-up, the selected level is looked up
 * locally, or fetched by hash from the map service and downloaded. It is then loaded and finalized
 * in a coroutine that reports readiness, while download progress goes back to the room through the
 * throttled IProgress implementation.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.UI;
using BeatSaberPlus_Multiplayer.UI.Overlays;
using BS_Utils.Gameplay;
using CP_SDK;
using CP_SDK.Config;
using CP_SDK.Misc;
using CP_SDK_BS.Game;
using CP_SDK_BS.Game.BeatMaps;
using CP_SDK_BS.UI;
using UnityEngine;
using Time = CP_SDK.Misc.Time;

namespace BeatSaberPlus_Multiplayer.Managers
{
    // The SDK's singleton, not the game's global one of the same name.
    using CP_SDK.Unity;
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// Persistent singleton that holds per-session room state. The fields below cache the last seen
    /// room values so each update can tell what changed. It implements IProgress&lt;float&gt; so it
    /// can be passed as the progress sink to the song download.
    /// </summary>
    internal class RoomManager : PersistentSingleton<RoomManager>, IProgress<float>
    {
        /// <summary>
        /// Static guard that is set while this class refreshes the modifiers panel itself. Any
        /// change event raised during that refresh is then ignored instead of being sent back to
        /// the room as a player choice.
        /// </summary>
        private static bool s_PreventNextGameplayModifiersPanelController_didChangeGameplayModifiersEvent = false;
        /// <summary>
        /// Whether the title shows the room code or asterisks. It is hidden again whenever the room
        /// code changes and on Reset.
        /// </summary>
        private bool m_IsCodeVisible = false;
        /// <summary>
        /// Last room state seen. Each update compares against it to detect transitions such as
        /// SelectingSong to WarmingUp, and it starts at the enum default.
        /// </summary>
        private ERoomState m_LastRoomState;
        private uint m_LastRoomPlayerCount;
        private int m_LastRoomMaxPlayerCount;
        /// <summary>
        /// Room code from the last update, used both to detect a code change and to show the code
        /// in the title.
        /// </summary>
        private string m_LastRoomCode = "";
        private string m_LastRoomTitle = "";
        /// <summary>
        /// Level selected by the room when warm-up began. Later callbacks compare their level ID,
        /// characteristic and difficulty against it, and drop results that belong to an older
        /// selection. It is reset to default on the return to song selection.
        /// </summary>
        private Level m_RoomSongToLoad;
        /// <summary>
        /// Cancels the song download in progress. It is cancelled and cleared on Reset, on exit and
        /// on the return to song selection.
        /// </summary>
        private CancellationTokenSource m_DownloadCancellationTokenSource;
        /// <summary>
        /// Level and data that finished loading and passed every check. Both must be non-null for
        /// the map to start at the Playing transition.
        /// </summary>
        private BeatmapLevel m_LoadedLevel;
        private IBeatmapLevelData m_LoadedLevelData;
        /// <summary>
        /// Unix milliseconds of the last progress report sent, used to limit reports to one per 250
        /// ms.
        /// </summary>
        private long m_LastDownloadReport;

        /// <summary>
        /// Subscribes every room and status handler. Each handler is removed before it is added, so
        /// calling this twice does not register it twice. The modifiers panel is hooked only if one
        /// exists among loaded objects at this moment.
        /// </summary>
        internal void OnEnterMultiplayer()
        {
            Network.NetworkManager.OnRoomStopSong -= NetworkManager_OnRoomStopSong;
            Network.NetworkManager.OnRoomPlayerLeaved -= NetworkManager_OnRoomPlayerLeaved;
            Network.NetworkManager.OnRoomPlayerSpectateUpdated -= NetworkManager_OnRoomPlayerSpectateUpdated;
            Network.NetworkManager.OnRoomPlayerJoined -= NetworkManager_OnRoomPlayerJoined;
            Network.NetworkManager.OnRoomJoined -= NetworkManager_OnRoomJoined;
            Network.NetworkManager.OnRoomUpdated -= NetworkManager_OnRoomUpdated;
            Network.NetworkManager.OnKickedFromRoom -= NetworkManager_OnKickedFromRoom;
            Network.NetworkManager.OnStatusChange -= NetworkManager_OnStatusChange;
            Network.NetworkManager.OnStatusChange += NetworkManager_OnStatusChange;
            Network.NetworkManager.OnKickedFromRoom += NetworkManager_OnKickedFromRoom;
            Network.NetworkManager.OnRoomUpdated += NetworkManager_OnRoomUpdated;
            Network.NetworkManager.OnRoomJoined += NetworkManager_OnRoomJoined;
            Network.NetworkManager.OnRoomPlayerJoined += NetworkManager_OnRoomPlayerJoined;
            Network.NetworkManager.OnRoomPlayerSpectateUpdated += NetworkManager_OnRoomPlayerSpectateUpdated;
            Network.NetworkManager.OnRoomPlayerLeaved += NetworkManager_OnRoomPlayerLeaved;
            Network.NetworkManager.OnRoomStopSong += NetworkManager_OnRoomStopSong;
            GameplayModifiersPanelController l_GameplayModifiersPanelController = Resources.FindObjectsOfTypeAll<GameplayModifiersPanelController>().FirstOrDefault();
            if (l_GameplayModifiersPanelController)
            {
                l_GameplayModifiersPanelController.didChangeGameplayModifiersEvent -= GameplayModifiersPanelController_didChangeGameplayModifiersEvent;
                l_GameplayModifiersPanelController.didChangeGameplayModifiersEvent += GameplayModifiersPanelController_didChangeGameplayModifiersEvent;
            }
        }

        /// <summary>
        /// Cancels any pending download, hides the code and hides level info. Unlike
        /// OnExitMultiplayer, it leaves the network subscriptions and the connection in place.
        /// </summary>
        internal void Reset()
        {
            m_DownloadCancellationTokenSource?.Cancel();
            m_DownloadCancellationTokenSource = null;

            m_IsCodeVisible = false;
            LevelInfos.Hide();
        }

        /// <summary>
        /// Tears down a session. The panel and network handlers are unhooked in the reverse order
        /// of OnEnterMultiplayer, then avatars are cleared, overlays are told the room was left,
        /// the countdown stops, the connection closes and the config is saved.
        /// </summary>
        internal void OnExitMultiplayer()
        {
            m_DownloadCancellationTokenSource?.Cancel();
            m_DownloadCancellationTokenSource = null;

            GameplayModifiersPanelController l_GameplayModifiersPanelController = Resources.FindObjectsOfTypeAll<GameplayModifiersPanelController>().FirstOrDefault();
            if (l_GameplayModifiersPanelController)
                l_GameplayModifiersPanelController.didChangeGameplayModifiersEvent -= GameplayModifiersPanelController_didChangeGameplayModifiersEvent;

            Network.NetworkManager.OnRoomStopSong -= NetworkManager_OnRoomStopSong;
            Network.NetworkManager.OnRoomPlayerLeaved -= NetworkManager_OnRoomPlayerLeaved;
            Network.NetworkManager.OnRoomPlayerSpectateUpdated -= NetworkManager_OnRoomPlayerSpectateUpdated;
            Network.NetworkManager.OnRoomPlayerJoined -= NetworkManager_OnRoomPlayerJoined;
            Network.NetworkManager.OnRoomJoined -= NetworkManager_OnRoomJoined;
            Network.NetworkManager.OnRoomUpdated -= NetworkManager_OnRoomUpdated;
            Network.NetworkManager.OnKickedFromRoom -= NetworkManager_OnKickedFromRoom;
            Network.NetworkManager.OnStatusChange -= NetworkManager_OnStatusChange;

            AvatarManager.Instance?.Clear();

            OverlayIntegrationManager.OnRoomLeaved();

            CountdownOverlay.Instance.StopCountdown();
            Network.NetworkManager.Close();
            // Score submission may have been disabled under the "MP+" key when a map started with
            // scores off. Removing it here keeps that disable from outlasting the session.
            ScoreSubmission.RemoveProlongedDisable("MP+");
            JsonConfig<MPConfig>.Instance.Save();
        }

        /// <summary>
        /// Flips visibility and rebuilds the title at once, so the code appears or disappears
        /// without waiting for the next room update.
        /// </summary>
        internal void ToggleRoomCode()
        {
            m_IsCodeVisible = !m_IsCodeVisible;
            RebuildTitle();
        }

        /// <summary>
        /// Builds the flow title from the current room's type and privacy plus the cached code and
        /// player counts. For example, a public room with 3 of 8 players and a hidden code ends in
        /// "*****" followed by "3/8", with the "/8" part dimmed by the alpha tag.
        /// </summary>
        private void RebuildTitle()
        {
            RoomData l_Room = Network.NetworkManager.RoomData;

            // Starting from null works because C# string concatenation treats null as empty.
            string l_Topic = null;
            if ((l_Room.RoomFlags & ERoomFlag.Private) != 0)
                l_Topic += $"MP+ <color=yellow>{l_Room.RoomType}</color> PRIVATE ";
            else
                l_Topic += $"MP+ <color=yellow>{l_Room.RoomType}</color> PUBLIC ";

            // A hidden code is masked by five asterisks whatever its real length.
            if (!m_IsCodeVisible)
                l_Topic += $"<color=green><b>*****</b></color> <color=yellow>";
            else
                l_Topic += $"<color=green><b>{m_LastRoomCode}</b></color> <color=yellow>";

            l_Topic += $"{m_LastRoomPlayerCount}<alpha=#88>/{m_LastRoomMaxPlayerCount}";

            if (l_Topic != m_LastRoomTitle)
                HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance().ReplaceTitle(l_Topic);
        }

        /// <summary>
        /// Routes a disconnect that was noticed outside the event path through the same handler, so
        /// the same view checks and message apply.
        /// </summary>
        internal void HandleLateDisconnect()
        {
            NetworkManager_OnStatusChange(ENetworkStatus.Disconnected);
        }

        /// <summary>
        /// Acts only on a disconnect while the multiplayer flow is in the hierarchy, not on its
        /// main view, and not during gameplay. In that case it shows a message and returns to the
        /// initial view. Other statuses are ignored.
        /// </summary>
        private void NetworkManager_OnStatusChange(ENetworkStatus p_Status)
        {
            MultiplayerPViewFlowCoordinator l_FlowCoordinator = HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance();
            if (l_FlowCoordinator.IsInMainView || !l_FlowCoordinator.IsFlowCoordinatorInHierarchy(l_FlowCoordinator) || p_Status != ENetworkStatus.Disconnected || ChatPlexSDK.ActiveGenericScene == EGenericScene.Playing)
                return;

            ViewController<MultiplayerPMainView>.Instance.ShowMessageModal("Disconnected!");
            l_FlowCoordinator.SwitchToInitialView();
        }

        /// <summary>
        /// Shows the kick reason and returns to the initial view, unless the flow is already on its
        /// main view.
        /// </summary>
        private void NetworkManager_OnKickedFromRoom(string p_Reason)
        {
            if (HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance().IsInMainView)
                return;

            ViewController<MultiplayerPMainView>.Instance.ShowMessageModal($"Kicked: { p_Reason }");
            HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance().SwitchToInitialView();
        }

        /// <summary>
        /// Main sync step for each room update. In order, it imposes the room's modifiers unless
        /// they are free, toggles avatar IK, starts or stops the countdown, tracks the code and
        /// counts, handles a state transition, rebuilds the title and then adjusts the visible
        /// view. The transition block must run before m_LastRoomState is overwritten, or no
        /// transition would be seen.
        /// </summary>
        private void NetworkManager_OnRoomUpdated()
        {
            MultiplayerPViewFlowCoordinator l_FlowCoordinator = HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance();
            RoomData l_Room = Network.NetworkManager.RoomData;
            PlayerData l_Self = Network.NetworkManager.SelfPlayer;
            // When SelfPlayer is null, l_Self?.LUID is null and the comparison is false, so the
            // player is not treated as host.
            bool l_IsHost = l_Room.HostLUID == l_Self?.LUID;

            // First() throws if no PlayerDataModel exists, so this step requires the game's player
            // data model to be loaded.
            global::PlayerData l_NativePlayerData = Resources.FindObjectsOfTypeAll<PlayerDataModel>().First().playerData;
            bool l_FreeModifiers = (l_Room.RoomFlags & ERoomFlag.FreeModifiers) != 0;
            bool l_IsTournament = l_Room.RoomType == ERoomType.Tournament;
            // When modifiers are imposed, the player keeps their own pro mode, small cubes and
            // strict angles, and everything else comes from the room. The BattleSaber flag forces
            // small cubes off. Packed masks are compared so player data and the panel are
            // rewritten only when something differs.
            if (!l_FreeModifiers)
            {
                Modifiers l_Modifiers = Modifiers.FromGame(l_NativePlayerData.gameplayModifiers);
                int l_ModifiersMask = l_Modifiers.GetAsPacked();
                Modifiers l_RoomModifiers = l_Room.Modifiers;
                l_RoomModifiers.proMode = l_Modifiers.proMode;
                l_RoomModifiers.smallCubes = l_Modifiers.smallCubes;
                l_RoomModifiers.strictAngles = l_Modifiers.strictAngles;
                if ((l_Room.RoomFlags & ERoomFlag.BattleSaber) != 0)
                    l_RoomModifiers.smallCubes = false;
                if (l_ModifiersMask != l_RoomModifiers.GetAsPacked())
                {
                    try
                    {
                        GameplayModifiers l_GameModifiers = l_RoomModifiers.ToGame();
                        l_NativePlayerData.SetGameplayModifiers(l_GameModifiers);

                        GameplayModifiersPanelController l_GameplayModifiersPanelController = Resources.FindObjectsOfTypeAll<GameplayModifiersPanelController>().FirstOrDefault();
                        // The panel is updated only when it exists and already holds modifiers. A
                        // failing Refresh is swallowed so the steps after it still run.
                        if (l_GameplayModifiersPanelController && l_GameplayModifiersPanelController.gameplayModifiers != null)
                        {
                            l_GameplayModifiersPanelController?.SetData(l_GameModifiers);
                            try
                            {
                                (l_GameplayModifiersPanelController as IRefreshable).Refresh();
                            }
                            catch { }
                        }

                        // In a tournament room, a non-host sends the adjusted modifiers back to
                        // the room.
                        if (l_IsTournament && !l_IsHost)
                            Network.NetworkManager.RoomSetModifiers(l_RoomModifiers);
                    } catch(Exception e) {
                        Logger.Instance.Error("[Managers][RoomManager.NetworkManager_OnRoomUpdated] Error:");
                        Logger.Instance.Error(e);
                    }
                }
            }

            if((l_Room.RoomFlags & ERoomFlag.IKEnabled) != 0)
                AvatarManager.Instance.EnableIK();
            else AvatarManager.Instance.DisableIK();

            // The countdown runs only when the room has a state time and is neither in results nor
            // playing. Seconds are the gap between that time in local ms and now. For example,
            // 5400 ms left gives (int)5.4 = 5. A time already passed gives a negative count.
            if (l_Room.StateTime.Raw() != 0 && l_Room.State != ERoomState.Results && l_Room.State != ERoomState.Playing)
            {
                long l_Millis = l_Room.StateTime.ToLocaleTimeMS() - Time.UnixTimeNowMS();
                bool l_WarmingUp = l_Room.State == ERoomState.WarmingUp;
                CountdownOverlay.Instance.StartCountdown((int)(l_Millis / 1000f), l_WarmingUp);
            }
            else CountdownOverlay.Instance.StopCountdown();

            // On a new code, overlays get the code, or an empty string in tournament rooms, and
            // the code is hidden again.
            if (l_Room.RoomCode != m_LastRoomCode)
            {
                OverlayIntegrationManager.OnRoomCodeChanged(l_Room.RoomType == ERoomType.Tournament ? string.Empty : l_Room.RoomCode);
                m_LastRoomCode = l_Room.RoomCode;
                m_IsCodeVisible = false;
            }

            m_LastRoomPlayerCount = Network.NetworkManager.RoomPlayerCount;
            m_LastRoomMaxPlayerCount = l_Room.MaxPlayers;
            // Only the transitions below have effects, and any other change just records the new
            // state. SelectingSong to WarmingUp loads the selected map. Any other state to
            // SelectingSong leaves the map, may clear ready after results, and drops all loaded
            // song state and any download. Entering Results leaves the map. WarmingUp to Playing
            // starts it.
            if (l_Room.State != m_LastRoomState)
            {
                if (m_LastRoomState == ERoomState.SelectingSong && l_Room.State == ERoomState.WarmingUp)
                {
                    LoadRoomSong();
                    // The argument makes setup editable only for host, free-modifier or tournament
                    // rooms while selecting a song. Here the state is WarmingUp, so it evaluates
                    // to false.
                    l_FlowCoordinator.ShowGamePlaySetup(l_IsHost || l_FreeModifiers || l_IsTournament ? (l_Room.State == ERoomState.SelectingSong) : false);
                }
                else if (m_LastRoomState != ERoomState.SelectingSong && l_Room.State == ERoomState.SelectingSong)
                {
                    ExitCurrentMap();
                    // After results, the ready flag is cleared unless the player's lobby setting
                    // keeps them ready.
                    if (m_LastRoomState == ERoomState.Results && !JsonConfig<MPConfig>.Instance.Lobby.StayReady)
                        Network.NetworkManager.RoomPlayerSetReady(false);

                    LevelInfos.Hide();
                    CountdownOverlay.Instance.StopCountdown();
                    m_DownloadCancellationTokenSource?.Cancel();
                    m_DownloadCancellationTokenSource = null;
                    m_LoadedLevel = null;
                    m_LoadedLevelData = null;
                    m_RoomSongToLoad = default;

                    // The state is SelectingSong here, so setup becomes editable for the host and
                    // in free-modifier or tournament rooms.
                    l_FlowCoordinator.ShowGamePlaySetup(l_IsHost || l_FreeModifiers || l_IsTournament ? (l_Room.State == ERoomState.SelectingSong) : false);
                }
                else if (m_LastRoomState != ERoomState.Results && l_Room.State == ERoomState.Results)
                {
                    ExitCurrentMap();
                }
                else if (m_LastRoomState == ERoomState.WarmingUp && l_Room.State == ERoomState.Playing)
                {
                    // Play song
                    CountdownOverlay.Instance.StopCountdown();
                    l_FlowCoordinator.ShowScoreboard();
                    // The map starts only if loading finished, the player is not spectating and
                    // the characteristic resolves. Otherwise the player is left on the scoreboard.
                    if (m_LoadedLevel != null && m_LoadedLevelData != null && !l_Self.Spectate && 
                        Levels.TryGetBeatmapCharacteristicSOBySerializedName(m_RoomSongToLoad.CharacteristicSO, out BeatmapCharacteristicSO l_CharacteristicSO))
                    {
                        BeatmapDifficulty l_BeatmapDifficulty = (BeatmapDifficulty)m_RoomSongToLoad.Diff;
                        PlayerSpecificSettings l_PlayerSpecificSettings = l_NativePlayerData.playerSpecificSettings;
                        // Null is passed as the color scheme when the player does not override the
                        // default colors.
                        ColorScheme l_ColorScheme = l_NativePlayerData.colorSchemesSettings.overrideDefaultColors ? l_NativePlayerData.colorSchemesSettings.GetSelectedColorScheme() : null;
                        // The room's modifiers are used unless modifiers are free or the room is a
                        // tournament, in which case the player's own apply. BattleSaber still
                        // forces small cubes off either way.
                        GameplayModifiers l_GameplayModifiers = l_Room.Modifiers.ToGame();
                        if (l_FreeModifiers || l_IsTournament) l_GameplayModifiers = l_NativePlayerData.gameplayModifiers;
                        if ((l_Room.RoomFlags & ERoomFlag.BattleSaber) != 0)
                            l_GameplayModifiers._smallCubes = false;

                        // The gameplay manager is given a start time 2000 ms after the room's
                        // Playing state time, converted to local time.
                        GameplayManager.Instance.MapStartTime = Time.FromUnixTimeMS(l_Room.StateTime.ToLocaleTimeMS() + 2000);

                        // With the Scores quick setting off, submission is disabled under "MP+".
                        // Otherwise any earlier disable under that key is removed.
                        if (!JsonConfig<MPConfig>.Instance.RoomQuickSettings.Scores)
                            ScoreSubmission.ProlongedDisableSubmission("MP+");
                        else ScoreSubmission.RemoveProlongedDisable("MP+");

                        // When the map ends, the Cinema selection is cleared and the flow shows
                        // the level result.
                        Levels.StartBeatmapLevel(m_LoadedLevel, l_CharacteristicSO, l_BeatmapDifficulty, m_LoadedLevelData, l_NativePlayerData.overrideEnvironmentSettings, l_ColorScheme, l_GameplayModifiers, l_PlayerSpecificSettings, (p_Transition, p_LevelPlayResult) =>
                        {
                            BeatSaberCinema.SetSelectedLevel(null);

                            l_FlowCoordinator.SwitchToLevelResult(p_Transition, p_LevelPlayResult);
                        });
                    }
                }

                // The new state is recorded only after transition handling, and avatars are
                // refreshed once per change.
                m_LastRoomState = l_Room.State;
                AvatarManager.Instance.QueueAvatarsUpdate(false);
            }
            RebuildTitle();

            // View adjustments are skipped when the multiplayer flow is not in the hierarchy.
            if (!l_FlowCoordinator.IsFlowCoordinatorInHierarchy(l_FlowCoordinator))
                return;

            // Outside the results view, setup is refreshed on every update with the same
            // editability rule. In the results view, warm-up or a return to song selection switch
            // to the room view, and playing shows the scoreboard.
            if(!l_FlowCoordinator.IsInResultsView)
                l_FlowCoordinator.ShowGamePlaySetup(l_IsHost || l_FreeModifiers || l_IsTournament ? (l_Room.State == ERoomState.SelectingSong) : false);
            else
            {
                if (l_Room.State == ERoomState.WarmingUp && !l_FlowCoordinator.IsInRoomView)
                    l_FlowCoordinator.SwitchToRoomView();
                else
                if (l_Room.State == ERoomState.SelectingSong && l_FlowCoordinator.IsInResultsView)
                    l_FlowCoordinator.SwitchToRoomView();
                else
                if (l_Room.State == ERoomState.Playing)
                    l_FlowCoordinator.ShowScoreboard();
            }
        }

        /// <summary>
        /// Refreshes avatars. With AutoJoinHostChat on, it joins each of the host's live channels
        /// not yet joined, labelled with the host's name. Names longer than 15 characters keep
        /// their first 12 plus "...", so a 20-character name becomes 15 characters.
        /// </summary>
        private void NetworkManager_OnRoomJoined()
        {
            AvatarManager.Instance.QueueAvatarsUpdate(false);

            if (JsonConfig<MPConfig>.Instance.Lobby.AutoJoinHostChat && (Network.NetworkManager.TryGetPlayer(Network.NetworkManager.RoomData.HostLUID, out PlayerData l_PlayerHost)))
            {
                if (l_PlayerHost.LiveChannels?.Count > 0)
                {
                    string l_Name = l_PlayerHost.UserName.Length > 15 ? l_PlayerHost.UserName.Substring(0, 12) + "..." : l_PlayerHost.UserName;

                    foreach (var l_LiveChannel in l_PlayerHost.LiveChannels)
                    {
                        if (!Multiplayer.Instance.IsInChatTempChannel(l_LiveChannel.Item1, l_LiveChannel.Item2))
                            Multiplayer.Instance.JoinChatTempChannel(l_PlayerHost.LUID, l_LiveChannel.Item1, l_LiveChannel.Item2, l_Name);
                    }
                }
            }
        }

        /// <summary>
        /// Join and spectate changes refresh avatars only in the menu scene.
        /// </summary>
        private void NetworkManager_OnRoomPlayerJoined(PlayerData p_Player)
        {
            if (ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu)
                return;

            AvatarManager.Instance.QueueAvatarsUpdate(false);
        }

        private void NetworkManager_OnRoomPlayerSpectateUpdated(PlayerData p_Player)
        {
            if (ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu)
                return;

            AvatarManager.Instance.QueueAvatarsUpdate(false);
        }

        /// <summary>
        /// Outside the menu, the leaving player's avatar is hidden at once instead of running a
        /// full update. In either scene, their temporary chat channels are left.
        /// </summary>
        private void NetworkManager_OnRoomPlayerLeaved(PlayerData p_Player)
        {
            if (ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu)
                AvatarManager.Instance.FastAvatarHide(p_Player.LUID);
            else AvatarManager.Instance.QueueAvatarsUpdate(false);
            Multiplayer.Instance.LeaveAllUserChatTempChannels(p_Player.LUID);
        }

        /// <summary>
        /// A stop from the room leaves the running map through the pause menu path.
        /// </summary>
        private void NetworkManager_OnRoomStopSong()
        {
            ExitCurrentMap();
        }

        /// <summary>
        /// Handles the player editing modifiers in the panel. It does nothing while this class
        /// refreshes the panel or when there is no room. For a non-host without free modifiers,
        /// edits are replaced by the room's modifiers except the three personal ones, then written
        /// to player data and the panel. The result is sent to the room when needed.
        /// </summary>
        private void GameplayModifiersPanelController_didChangeGameplayModifiersEvent()
        {
            if (s_PreventNextGameplayModifiersPanelController_didChangeGameplayModifiersEvent)
                return;

            RoomData l_Room = Network.NetworkManager.RoomData;
            if (l_Room == null)
                return;

            try
            {
                PlayerData l_Self = Network.NetworkManager.SelfPlayer;

                bool l_IsHost = l_Room.HostLUID == l_Self?.LUID;
                bool l_FreeModifiers = (l_Room.RoomFlags & ERoomFlag.FreeModifiers) != 0;
                GameplayModifiersPanelController l_GameplayModifiersPanelController = Resources.FindObjectsOfTypeAll<GameplayModifiersPanelController>().FirstOrDefault();
                Modifiers l_Modifiers = Modifiers.FromGame(l_GameplayModifiersPanelController.gameplayModifiers);
                if (!l_FreeModifiers && !l_IsHost)
                {
                    Modifiers l_RoomModifiers = l_Room.Modifiers;
                    l_RoomModifiers.proMode = l_Modifiers.proMode;
                    l_RoomModifiers.smallCubes = l_Modifiers.smallCubes;
                    l_RoomModifiers.strictAngles = l_Modifiers.strictAngles;
                    l_Modifiers = l_RoomModifiers;

                    Resources.FindObjectsOfTypeAll<PlayerDataModel>().First().playerData.SetGameplayModifiers(l_Modifiers.ToGame());
                    l_GameplayModifiersPanelController?.SetData(l_Modifiers.ToGame());

                    // The guard covers only the Refresh call. It is cleared afterwards in every
                    // case because exceptions from Refresh are caught.
                    s_PreventNextGameplayModifiersPanelController_didChangeGameplayModifiersEvent = true;
                    try
                    {
                        (l_GameplayModifiersPanelController as IRefreshable).Refresh();
                    }
                    catch { }
                    s_PreventNextGameplayModifiersPanelController_didChangeGameplayModifiersEvent = false;
                }

                // Sent when the host's choice differs from the room's modifiers, or when the
                // result differs from the modifiers recorded for this player.
                if ((l_IsHost && l_Modifiers.GetAsPacked() != l_Room.Modifiers.GetAsPacked())
                    || (l_Self != null && l_Modifiers.GetAsPacked() != l_Self.Modifiers.GetAsPacked()))
                    Network.NetworkManager.RoomSetModifiers(l_Modifiers);
            }
            catch (Exception e) {
                Logger.Instance.Error("[Managers][RoomManager.GameplayModifiersPanelController_didChangeGameplayModifiersEvent] Error:");
                Logger.Instance.Error(e);
            }
        }
        /// <summary>
        /// Resolves the room's selected level into loaded data, ending in
        /// LoadRoomSong_LoadedCallback or a download error. An installed level is checked for the
        /// difficulty and loaded. A custom level with cached details is downloaded, then songs are
        /// reloaded. An unknown custom level is looked up by hash, cached, and retried. A hash
        /// already recorded as not found fails at once.
        /// </summary>
        private void LoadRoomSong()
        {
            m_RoomSongToLoad = Network.NetworkManager.RoomData.SelectedLevel;

            if(!Levels.TryGetBeatmapCharacteristicSOBySerializedName(m_RoomSongToLoad.CharacteristicSO, out BeatmapCharacteristicSO l_CharacteristicSO))
            {
                Network.NetworkManager.RoomPlayerMapDownloadError();
                return;
            }

            string l_LevelID = m_RoomSongToLoad.LevelID;
            if (Levels.TryGetBeatmapLevelForLevelID(l_LevelID, out BeatmapLevel l_Level))
            {
                if (Levels.BeatmapLevel_HasDifficulty(l_Level, l_CharacteristicSO, (BeatmapDifficulty)m_RoomSongToLoad.Diff))
                    Levels.LoadBeatmapLevelDataByLevelID(l_LevelID, LoadRoomSong_LoadedCallback);
                else
                    Network.NetworkManager.RoomPlayerMapDownloadError();
            }
            else if (Levels.LevelID_IsCustom(l_LevelID) && Levels.TryGetHashFromLevelID(l_LevelID, out string l_LevelHash))
            {
                if (Multiplayer.MapDetails.TryGetValue(l_LevelHash, out MapDetail l_MapDetails) && l_MapDetails != null)
                {
                    MapVersion l_MapVersion = l_MapDetails.SelectMapVersion();
                    // Picks from the chosen version the difficulty whose serialized name converts
                    // to the room's Diff value under the room's characteristic. It is null if
                    // either the characteristic or the difficulty is missing.
                    MapDifficulty l_MapDifficulty = l_MapVersion.GetDifficultiesPerBeatmapCharacteristicSOSerializedName(m_RoomSongToLoad.CharacteristicSO)?.FirstOrDefault(x => m_RoomSongToLoad.Diff == (int)Levels.BeatmapDifficultySerializedNameToBeatmapDifficulty(x.difficulty));
                    if (l_MapDifficulty != null)
                    {
                        m_DownloadCancellationTokenSource = new CancellationTokenSource();
                        // Passing this as the progress receiver sends download progress to Report
                        // below. On success, a song reload continues in
                        // LoadRoomSong_OnDownloadedSongLoaded.
                        BeatMapsClient.DownloadSong(l_MapDetails, l_MapVersion, m_DownloadCancellationTokenSource.Token, (l_IsSuccess, l_SongReloadingExpectedPath) =>
                        {
                            if (l_IsSuccess)
                                Levels.ReloadSongs(false, LoadRoomSong_OnDownloadedSongLoaded);
                            else
                                Network.NetworkManager.RoomPlayerMapDownloadError();
                        }, this);
                    }
                    else
                        Network.NetworkManager.RoomPlayerMapDownloadError();
                }
                else if (Multiplayer.NotFoundMapDetails.ContainsKey(l_LevelHash))
                    Network.NetworkManager.RoomPlayerMapDownloadError();
                else
                {
                    BeatMapsClient.GetOnlineByHash(l_LevelHash, (p_Valid, p_Details) =>
                    {
                        // The lookup is rejected if it failed, returned nothing, or the selected
                        // version's uppercased hash does not match. Only a valid reply without
                        // details marks the hash as not found, so a failed request is tried online
                        // again next time. The error is reported only if the room still selects
                        // this level.
                        if (!p_Valid || p_Details == null || p_Details.SelectMapVersion().hash.ToUpper() != l_LevelHash)
                        {
                            if (p_Valid && p_Details == null)
                                Multiplayer.NotFoundMapDetails.TryAdd(l_LevelHash, true);

                            if (Network.NetworkManager.RoomData.SelectedLevel.LevelID == l_LevelID)
                                Network.NetworkManager.RoomPlayerMapDownloadError();
                            return;
                        }

                        Multiplayer.MapDetails.TryAdd(l_LevelHash, p_Details);

                        if (Network.NetworkManager.RoomData.SelectedLevel.LevelID == l_LevelID)
                            MTMainThreadInvoker.Enqueue(() => { LoadRoomSong(); });
                    });
                }
            }
            else Network.NetworkManager.RoomPlayerMapDownloadError();
        }

        /// <summary>
        /// Runs after songs reload. It continues only while the room is still warming up, checks
        /// again that the level and difficulty exist, then loads the data. Any exception is
        /// reported to the room as a download error.
        /// </summary>
        private void LoadRoomSong_OnDownloadedSongLoaded()
        {
            try
            {
                RoomData l_Room = Network.NetworkManager.RoomData;
                if (l_Room == null || l_Room.State != ERoomState.WarmingUp)
                    return;

                if (Levels.TryGetBeatmapLevelForLevelID(m_RoomSongToLoad.LevelID, out BeatmapLevel l_Level) 
                    && Levels.TryGetBeatmapCharacteristicSOBySerializedName(m_RoomSongToLoad.CharacteristicSO, out BeatmapCharacteristicSO l_CharacteristicSO)
                    && Levels.BeatmapLevel_HasDifficulty(l_Level, l_CharacteristicSO, (BeatmapDifficulty)m_RoomSongToLoad.Diff))
                {
                    // The returned task is discarded because the result arrives through the
                    // callback.
                    _ = Levels.LoadBeatmapLevelDataByLevelID(m_RoomSongToLoad.LevelID, LoadRoomSong_LoadedCallback).ConfigureAwait(false);
                }
                else
                    Network.NetworkManager.RoomPlayerMapDownloadError();
            }
            catch (Exception l_Exception)
            {
                Network.NetworkManager.RoomPlayerMapDownloadError();
                Logger.Instance.Error("[Managers][RoomManager.LoadRoomSong_OnDownloadedSongLoaded] Error:");
                Logger.Instance.Error(l_Exception);
            }
        }

        /// <summary>
        /// Sends progress at most once per 250 ms, but values at or above 0.99 always go out so
        /// completion is not dropped. With reports at 0, 100 and 300 ms, the first and third are
        /// sent. Nothing is sent when there is no room.
        /// </summary>
        void IProgress<float>.Report(float p_Value)
        {
            if (Network.NetworkManager.RoomData == null || (p_Value < 0.99f && (Time.UnixTimeNowMS() - m_LastDownloadReport) < 250))
                return;
            Network.NetworkManager.RoomPlayerMapDownloading(p_Value);
            m_LastDownloadReport = Time.UnixTimeNowMS();
        }

        /// <summary>
        /// Final check on loaded data. A result is dropped silently when the room is gone, no
        /// longer warming up, or the level ID differs from the selection. A null level, unknown
        /// characteristic or missing beatmap key is a download error. The first custom requirement
        /// without a matching capability reports missing mods and stops.
        /// </summary>
        private void LoadRoomSong_LoadedCallback(BeatmapLevel p_LoadedLevel, IBeatmapLevelData p_LoadedLevelData)
        {
            RoomData l_Room = Network.NetworkManager.RoomData;

            if (l_Room == null)
                return;

            if (l_Room.State != ERoomState.WarmingUp || (p_LoadedLevel != null && p_LoadedLevel.levelID != m_RoomSongToLoad.LevelID))
                return;

            BeatmapKey l_LoadedBeatmapLevelKey = default;
            if (p_LoadedLevel == null || !Levels.TryGetBeatmapCharacteristicSOBySerializedName(m_RoomSongToLoad.CharacteristicSO, out BeatmapCharacteristicSO l_CharacteristicSO)
                || !Levels.BeatmapLevel_TryGetBeatmapKey(p_LoadedLevel, l_CharacteristicSO, (BeatmapDifficulty)m_RoomSongToLoad.Diff, ref l_LoadedBeatmapLevelKey))
            {
                Network.NetworkManager.RoomPlayerMapDownloadError();
                return;
            }

            if(Levels.TryGetCustomRequirementsFor(p_LoadedLevel, l_CharacteristicSO, (BeatmapDifficulty)m_RoomSongToLoad.Diff, out var l_Requirements))
            {
                foreach(var l_Rq in l_Requirements)
                {
                    if(!Levels.HasMappingCapability(l_Rq))
                    {
                        Network.NetworkManager.RoomPlayerMapMissingMods();
                        return;
                    }
                }
            }

            // Stored here so the WarmingUp to Playing transition can start the map.
            m_LoadedLevel = p_LoadedLevel;
            m_LoadedLevelData = p_LoadedLevelData;
            StartCoroutine(Coroutine_LoadRoomSong_Finalize(p_LoadedLevel, m_RoomSongToLoad.CharacteristicSO, m_RoomSongToLoad.Diff, l_LoadedBeatmapLevelKey));
        }

        /// <summary>
        /// Reports ready first, then waits until the cover callback runs; the cover may be null.
        /// The room may have moved on during the wait, so it stops if the state or selection
        /// changed. Otherwise it saves the characteristic and difficulty as the last selected, and
        /// shows level info, the leaderboard and the Cinema selection.
        /// </summary>
        private IEnumerator Coroutine_LoadRoomSong_Finalize(BeatmapLevel p_LoadedLevel, string p_CharacteristicSO, byte p_Difficulty, BeatmapKey p_BeatmapKey)
        {
            RoomData l_Room = Network.NetworkManager.RoomData;
            if (l_Room == null)
                yield break;

            MultiplayerPViewFlowCoordinator l_FlowCoordinator = HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance();
            Sprite l_Cover = null;
            bool l_TaskRunned = false;

            Network.NetworkManager.RoomPlayerMapReady();

            Levels.TryLoadBeatmapLevelCoverAsync(p_LoadedLevel, (_, x) =>
            {
                l_Cover = x;
                l_TaskRunned = true;
            });
            yield return new WaitUntil(() => { return l_TaskRunned; });

            if (l_Room.State != ERoomState.WarmingUp || p_LoadedLevel.levelID != m_RoomSongToLoad.LevelID || p_CharacteristicSO != m_RoomSongToLoad.CharacteristicSO || p_Difficulty != m_RoomSongToLoad.Diff)
            {
                yield break;
            }

            try
            {
                global::PlayerData l_NativePlayerData = Resources.FindObjectsOfTypeAll<PlayerDataModel>().First().playerData;
                // A failure while saving these choices is logged and does not stop the info and
                // leaderboard from showing.
                l_NativePlayerData.SetLastSelectedBeatmapCharacteristic(p_BeatmapKey.beatmapCharacteristic);
                l_NativePlayerData.SetLastSelectedBeatmapDifficulty(p_BeatmapKey.difficulty);
            }
            catch (Exception l_Exception)
            {
                Logger.Instance.Error("[Managers][RoomManager.Coroutine_LoadRoomSong_Finalize] Error:");
                Logger.Instance.Error(l_Exception);
            }

            LevelInfos.Show(p_LoadedLevel, l_Cover, p_BeatmapKey.beatmapCharacteristic, p_BeatmapKey.difficulty);
            l_FlowCoordinator.ShowLeaderboard(p_BeatmapKey);

            BeatSaberCinema.SetSelectedLevel(p_LoadedLevel);
        }

        /// <summary>
        /// Leaves a running map by invoking the pause controller's menu-button handler. It does
        /// nothing when no PauseController is loaded.
        /// </summary>
        private void ExitCurrentMap()
        {
            PauseController l_PauseController = Resources.FindObjectsOfTypeAll<PauseController>().FirstOrDefault();
            if (l_PauseController)
                l_PauseController.HandlePauseMenuManagerDidPressMenuButton();
        }
    }
}
