/*
 * Shows a multiplayer room's lobby. The top bar holds an action button, setting toggles and a
 * level-select button, with a player list and a status line below. While the view is active it
 * listens to NetworkManager room events. RefreshRoom copies the room state and flags into the
 * controls, then RefreshPlayers matches the list items to a snapshot of the room's players. Toggle
 * edits go through OnSettingChanged, which sends a network request or changes local config only
 * when a value differs from the room or config, and m_PreventChanges stops it while the view sets
 * toggles itself.
 */
using CP_SDK;
using CP_SDK.Unity.Extensions;
using CP_SDK.UI.Components;
using CP_SDK.UI.Data;
using CP_SDK.XUI;
using CP_SDK_BS.UI;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.UI.Data;
using BeatSaberPlus_Multiplayer.UI.Modals;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;

namespace BeatSaberPlus_Multiplayer.UI
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// View controller for one room. It depends on NetworkManager.RoomData and
    /// NetworkManager.SelfPlayer, and most handlers return early or skip work when these are not
    /// set.
    /// </summary>
    internal class MultiplayerPRoomMainView : ViewController<MultiplayerPRoomMainView>
    {
        /// <summary>
        /// One item per player LUID now shown in m_PlayerList, kept in step with it by
        /// RefreshPlayers; 20 is only the starting capacity, not a limit.
        /// </summary>
        private List<PlayerListItem> m_Players = new(20);
        /// <summary>
        /// Snapshot of the room's players, cleared and refilled at the start of each RefreshPlayers
        /// so the two passes there work on a fixed list.
        /// </summary>
        private List<PlayerData> m_RoomPlayersBuffer = new(20);

        /// <summary>
        /// Its text and clickability depend on whether the local player hosts the room and on the
        /// room state; RefreshRoom, RefreshPlayer and OnActionButton all change it.
        /// </summary>
        private XUIPrimaryButton    m_ActionButton;
        private XUIToggle           m_SpectateToggle;
        private XUIToggle           m_ScoreSubmissionToggle;
        private XUIToggle           m_ArenaToggle;
        private XUIPrimaryButton    m_BattleSaberButton;
        private XUIToggle           m_BattleSaberToggle;
        private XUIToggle           m_DemocracyToggle;
        private XUIToggle           m_FreeModifiersToggle;
        private XUIPrimaryButton    m_SelectSongButton;
        /// <summary>
        /// Virtual list whose items are the PlayerListItem objects held in m_Players.
        /// </summary>
        private XUIVVList           m_PlayerList;
        /// <summary>
        /// Status line rewritten by every successful RefreshRoom with the special-features state
        /// and the room tags.
        /// </summary>
        private XUIText             m_BottomStatus;

        private ContextModal        m_ContextModal;
        /// <summary>
        /// Set when the host asks to stop the playing song, so the action button stays disabled;
        /// RefreshRoom clears it once the room is back in SelectingSong.
        /// </summary>
        private bool                m_StopSongRequested     = false;
        /// <summary>
        /// Last room object seen by RefreshRoom; a different reference counts as a new room and
        /// empties the player list.
        /// </summary>
        private RoomData            m_RoomData;
        /// <summary>
        /// True while this view writes the score-submission toggle itself, so the OnSettingChanged
        /// call that follows returns at once instead of acting again.
        /// </summary>
        private bool                m_PreventChanges        = false;

        /// <summary>
        /// On view initialize
        /// </summary>
        protected sealed override void OnViewCreation()
        {
            // Label and toggle columns use the same spacing so each label stays level with its
            // toggle.
            float spacingBetweenColumn = 1;

            // Main Layout
            CP_SDK.XUI.Templates.FullRectLayoutMainView(new IXUIElement[]
            {
                // Box 1
                XUIHLayout.Make(new IXUIElement[]
                {
                    // Ready Button
                    XUIPrimaryButton.Make("Start", OnActionButton).SetWidth(18).SetHeight(12).OnReady(x => x.TextC.SetAlign(TextAlignmentOptions.Center)).Bind(ref m_ActionButton),

                    // Checkbox Layout
                    XUIHLayout.Make(new IXUIElement[]
                    {
                        // Labels
                        XUIVLayout.Make(new IXUIElement[]
                        {
                            XUIText.Make("Spectate").SetColor(ColorU.ToUnityColor("#00FF00")),
                            XUIText.Make("Score Sub.").SetColor(ColorU.ToUnityColor("#00FF00")),
                        }).SetSpacing(spacingBetweenColumn).SetPadding(0).SetWidth(15),

                        // Toggles
                        XUIVLayout.Make(new IXUIElement[]
                        {
                            XUIToggle.Make().SetValue(false, true).OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_SpectateToggle),
                            XUIToggle.Make().SetValue(MPConfig.Instance.RoomQuickSettings.Scores, true).OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_ScoreSubmissionToggle),
                        }).SetSpacing(spacingBetweenColumn).SetPadding(0).SetWidth(15),
                    }),

                    // Checkbox Layout
                    XUIHLayout.Make(new IXUIElement[]
                    {
                        // Labels
                        XUIVLayout.Make(new IXUIElement[]
                        {
                            XUIText.Make("Arena").SetColor(ColorU.ToUnityColor("#00FF00")),
                            XUIText.Make(" "),
                        }).SetSpacing(spacingBetweenColumn).SetPadding(0).SetWidth(18),

                        // Toggles
                        XUIVLayout.Make(new IXUIElement[]
                        {
                            XUIToggle.Make().SetValue(MPConfig.Instance.RoomQuickSettings.Arena, true).OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_ArenaToggle),
                            XUIText.Make(" "),
                        }).SetSpacing(spacingBetweenColumn).SetPadding(0).SetWidth(18),

                    }).SetSpacing(0).SetPadding(0),

                    // Checkbox Layout
                    XUIHLayout.Make(new IXUIElement[]
                    {
                        // Labels
                        XUIVLayout.Make(new IXUIElement[]
                        {
                            XUIText.Make("Democracy").SetColor(Color.yellow),
                            XUIText.Make("Free mods").SetColor(Color.yellow),
                        }).SetSpacing(spacingBetweenColumn).SetPadding(0).SetWidth(15),

                        // Toggles
                        XUIVLayout.Make(new IXUIElement[]
                        {
                            XUIToggle.Make().SetValue(false, true).OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_DemocracyToggle),
                            XUIToggle.Make().SetValue(false, true).OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_FreeModifiersToggle),
                        }).SetSpacing(spacingBetweenColumn).SetPadding(0).SetWidth(15),
                    }),

                    // Select Level Button
                    XUIPrimaryButton.Make("Select\nLevel", OnSelectSongButton).SetWidth(18).SetHeight(12).OnReady(x => x.TextC.SetAlign(TextAlignmentOptions.Center)).Bind(ref m_SelectSongButton),
                }).SetWidth(145).SetPadding(0).SetSpacing(0).SetBackground(true).OnReady(x => x.CSizeFitter.horizontalFit = x.CSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.Unconstrained).OnReady(x => x.HOrVLayoutGroup.childForceExpandWidth = true).OnReady(x => x.HOrVLayoutGroup.childForceExpandHeight = true),

                // Box 2
                XUIVLayout.Make(new IXUIElement[]
                {
                    XUIVVList.Make().SetListCellPrefab(ListCellPrefabs<PlayerListCell>.Get()).Bind(ref m_PlayerList),
                })
                .SetSpacing(0).SetPadding(2, 0, 1, 0).SetWidth(145).SetHeight(80).SetBackground(true).OnReady(x => x.CSizeFitter.horizontalFit = x.CSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.Unconstrained).OnReady(x => x.HOrVLayoutGroup.childForceExpandWidth = true).OnReady(x => x.HOrVLayoutGroup.childForceExpandHeight = true),

                XUIText.Make("   ").SetColor(Color.yellow).SetAlign(TextAlignmentOptions.Center).Bind(ref m_BottomStatus),
            })
            .SetPadding(0).SetSpacing(0).SetBackground(true, hideWhenTransparentColor: true)
            .BuildUI(transform);

            // Create Modals
            m_ContextModal = CreateModal<ContextModal>();
        }

        /// <summary>
        /// On view activation
        /// </summary>
        protected sealed override void OnViewActivation()
        {
            // Subscribe events
            NetworkManager.OnRoomMapError -= NetworkManager_OnRoomMapError;
            NetworkManager.OnRoomPlayerUpdated -= NetworkManager_OnRoomPlayerUpdated;
            NetworkManager.OnRoomUpdated -= NetworkManager_OnRoomUpdated;
            NetworkManager.OnRoomSystemMessage -= NetworkManager_OnRoomSystemMessage;
            // Each handler was removed just above, so a second activation without a deactivation
            // still leaves one subscription per event, not two.
            NetworkManager.OnRoomMapError += NetworkManager_OnRoomMapError;
            NetworkManager.OnRoomPlayerUpdated += NetworkManager_OnRoomPlayerUpdated;
            NetworkManager.OnRoomUpdated += NetworkManager_OnRoomUpdated;
            NetworkManager.OnRoomSystemMessage += NetworkManager_OnRoomSystemMessage;

            // Refresh stuffs
            RefreshRoom();
        }

        /// <summary>
        /// On view deactivation
        /// </summary>
        protected override void OnViewDeactivation()
        {
            // Unsubscribe events
            NetworkManager.OnRoomMapError -= NetworkManager_OnRoomMapError;
            // With the view hidden, room events no longer reach its handlers, so they stop
            // refreshing the controls or opening modals.
            NetworkManager.OnRoomPlayerUpdated -= NetworkManager_OnRoomPlayerUpdated;
            NetworkManager.OnRoomUpdated -= NetworkManager_OnRoomUpdated;
            NetworkManager.OnRoomSystemMessage -= NetworkManager_OnRoomSystemMessage;
        }

        /// <summary>
        /// Show confirm exit modal
        /// </summary>
        internal void ShowConfirmExit(Action<bool> p_Callback)
        {
            // Other modals are closed first so the confirmation is the only one shown; the
            // callback gets the user's answer.
            CloseAllModals();
            ShowConfirmationModal("<b><color=yellow>Do you really want to quit this room?", p_Callback);
        }

        ////////////////////////////// Events //////////////////////////////

        /// <summary>
        /// Triggered on settings changed
        /// </summary>
        private void OnSettingChanged()
        {
            // All five toggles call this on any change, so each check below compares a control
            // with the room or config and acts only on a real difference.
            if (m_PreventChanges)
                return;

            RoomData roomData = NetworkManager.RoomData;
            PlayerData self = NetworkManager.SelfPlayer;

            // Spectate is sent only when it differs from the server's view of the local player, so
            // a refresh that writes the same value sends nothing; with no self player it is
            // skipped.
            if (self != null && m_SpectateToggle.Element.GetValue() != self.Spectate)
            {
                // Changed spectation
                NetworkManager.RoomPlayerSetSpectate(m_SpectateToggle.Element.GetValue());
            }

            // Score submission is a local config value. The toggle is first set back to the config
            // value on the main thread, and only a confirmed modal flips the config. Example:
            // Scores is true and the user unchecks it; the toggle reverts to checked, the modal
            // asks to disable, and on confirm Scores becomes false and the toggle is unchecked.
            if (MPConfig.Instance.RoomQuickSettings.Scores != m_ScoreSubmissionToggle.Element.GetValue())
            {
                // Changed score submission
                CP_SDK.Unity.MTMainThreadInvoker.Enqueue(() =>
                    {
                        // The guard makes the change raised by this write return early instead of
                        // opening a second confirmation.
                        m_PreventChanges = true;
                        m_ScoreSubmissionToggle.SetValue(MPConfig.Instance.RoomQuickSettings.Scores, true);
                        m_PreventChanges = false;
                    }
                );

                CloseAllModals();
                ShowConfirmationModal(MPConfig.Instance.RoomQuickSettings.Scores ? "<color=yellow><b>Do you really want to disable score submission?" : "<color=yellow><b>Do you really want to enable score submission?", (bool p_Confirm) =>
                {
                    // On cancel nothing more is needed, since the queued write already put the
                    // toggle back to the config value.
                    if (!p_Confirm)
                        return;

                    // The config is flipped, not set from the toggle, because the toggle has been
                    // set back to the old value by now.
                    MPConfig.Instance.RoomQuickSettings.Scores = !MPConfig.Instance.RoomQuickSettings.Scores;
                    m_PreventChanges = true;
                    m_ScoreSubmissionToggle.SetValue(MPConfig.Instance.RoomQuickSettings.Scores, true);
                    m_PreventChanges = false;
                });
            }

            // Arena is written straight to config on every settings change, with no confirmation
            // and no network call.
            MPConfig.Instance.RoomQuickSettings.Arena = m_ArenaToggle.Element.GetValue();

            // The room flag is the reference value, so a request is sent only when the toggle
            // disagrees with it. The toggle keeps the requested value until a later RefreshRoom
            // rewrites it from the flags.
            if (m_DemocracyToggle.Element.GetValue() != ((roomData.RoomFlags & ERoomFlag.Democracy) != 0))
            {
                // Changed democracy
                NetworkManager.RoomSetDemocracy(m_DemocracyToggle.Element.GetValue());
            }

            // Same pattern as democracy, using the FreeModifiers room flag.
            if (m_FreeModifiersToggle.Element.GetValue() != ((roomData.RoomFlags & ERoomFlag.FreeModifiers) != 0))
            {
                // Changed mod restrictions
                NetworkManager.RoomSetFreeModifiers(m_FreeModifiersToggle.Element.GetValue());
            }
        }

        /// <summary>
        /// Refresh room
        /// </summary>
        private void RefreshRoom()
        {
            // The early return below leaves the whole method, so the second try block (modal and
            // player refresh) also runs only once the UI exists and a room is set. Each block logs
            // its own exceptions, so a failure in the first still lets the player list update.
            try
            {
                RoomData roomData = NetworkManager.RoomData;

                // UI was not created yet or no room - ignore refresh
                if (!UICreated || roomData == null)
                    return;

                PlayerData self = NetworkManager.SelfPlayer;
                // The local player is host only when a self player exists and its LUID matches the
                // room's HostLUID; otherwise every control uses the non-host rules.
                bool isOwner = self != null && roomData.HostLUID == self.LUID;

                // This is a reference comparison, so any new RoomData object counts as a room
                // change.
                if (m_RoomData != roomData)
                {
                    m_RoomData = roomData;

                    // Clear if room changed
                    m_Players.Clear();
                    // Both the item list and the visible list are emptied, so the RefreshPlayers
                    // call at the end builds every player item again for the new room.
                    m_PlayerList.SetListItems(null);

                    // Shown once per room change, and only for FitBeat rooms that carry the
                    // ShowHealthWarning flag.
                    if (NetworkManager.RoomData.RoomType == ERoomType.FitBeat && (NetworkManager.RoomData.RoomFlags & ERoomFlag.ShowHealthWarning) != 0)
                    {
                        // Show health warning
                        CloseAllModals();
                        ShowMessageModal("<color=yellow><align=\"center\">Health warning!\nMaps may contain obstacles. Make sure your play space allows\nfor movement and make sure to stretch and stay hydrated", null);
                    }
                }

                // We are the host
                if (isOwner)
                {
                    // Host button by state: SelectingSong shows Start, WarmingUp shows Cancel,
                    // Playing shows Stop Song, and Results shows a disabled waiting label.
                    switch (roomData.State)
                    {
                        case ERoomState.SelectingSong:
                            m_ActionButton.SetText("Start");
                            m_ActionButton.SetInteractable(true);
                            break;
                        case ERoomState.WarmingUp:
                            m_ActionButton.SetText("Cancel");
                            m_ActionButton.SetInteractable(true);
                            break;
                        case ERoomState.Playing:
                            m_ActionButton.SetText("Stop\nSong");
                            // After a stop request the button stays disabled for the rest of the
                            // Playing state.
                            m_ActionButton.SetInteractable(!m_StopSongRequested);
                            break;
                        case ERoomState.Results:
                            m_ActionButton.SetText("Waiting\nPlayer(s)");
                            m_ActionButton.SetInteractable(false);
                            break;
                        default:
                            // Any other state shows "?" and leaves the button clickable.
                            m_ActionButton.SetText("?");
                            m_ActionButton.SetInteractable(true);
                            break;
                    }
                }
                else
                {
                    // A missing self player counts as not ready.
                    bool isLocalReady = self?.IsReady ?? false;

                    if (roomData.State == ERoomState.Results)
                    {
                        m_ActionButton.SetText("Waiting\nPlayer(s)");
                    }
                    else
                    {
                        m_ActionButton.SetText(isLocalReady ? "Set\nNot Ready" : "Set\nReady");
                    }

                    // Clickable in SelectingSong, or in WarmingUp only while not ready, so a
                    // player can ready up during warm-up but not undo it. Example: WarmingUp and
                    // ready gives false; WarmingUp and not ready gives true.
                    m_ActionButton.SetInteractable(roomData.State == ERoomState.SelectingSong || (roomData.State == ERoomState.WarmingUp && !isLocalReady));
                }

                // This flags are only mutable in our self player
                m_SpectateToggle.SetValue(self?.Spectate ?? false, true);
                // Spectate can only be changed while a song is being chosen.
                m_SpectateToggle.SetInteractable(roomData.State == ERoomState.SelectingSong);
                // When the room forbids arena mode, the toggle is unchecked and locked; otherwise
                // it is unlocked and keeps its value.
                if ((roomData.RoomFlags & ERoomFlag.ForceDisableArenaMode) != 0)
                {
                    m_ArenaToggle.SetInteractable(false);
                    m_ArenaToggle.SetValue(false, false);
                }
                else
                    m_ArenaToggle.SetInteractable(true);

                // This flags are mutable from room owner
                m_DemocracyToggle.SetValue((roomData.RoomFlags & ERoomFlag.Democracy) != 0, true);
                // Only the host may edit these room flags, and only during SelectingSong; everyone
                // else sees them read-only.
                m_DemocracyToggle.SetInteractable(isOwner ? roomData.State == ERoomState.SelectingSong : false);
                m_FreeModifiersToggle.SetValue((roomData.RoomFlags & ERoomFlag.FreeModifiers) != 0, true);
                m_FreeModifiersToggle.SetInteractable(isOwner ? roomData.State == ERoomState.SelectingSong : false);

                // Song selection
                m_SelectSongButton.SetInteractable(roomData.State == ERoomState.SelectingSong);

                // Clearing the flag here lets the host stop the song again the next time the room
                // is Playing.
                if (roomData.State == ERoomState.SelectingSong)
                    m_StopSongRequested = false;

                // The status text depends only on the SpecialFeatures flag, and the room tags are
                // added in both cases.
                if ((roomData.RoomFlags & ERoomFlag.SpecialFeatures) != 0)
                    m_BottomStatus.SetText($"<color=green><b>Special features enabled! <color=white>{roomData.Tags}");
                else m_BottomStatus.SetText($"<color=yellow><b>No supporter in room! <color=white>{roomData.Tags}");
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[UI][MultiplayerPRoomView.RefreshRoom] Error:");
                Logger.Instance.Error(p_Exception);
            }

            // The context modal is refreshed only while it is visible, so its content follows room
            // changes.
            try
            {
                // Refresh context modal
                if (m_ContextModal.gameObject.activeInHierarchy)
                    m_ContextModal.Refresh();

                RefreshPlayers();
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[UI][MultiplayerPRoomView.RefreshRoom] Error:");
                Logger.Instance.Error(p_Exception);
            }
        }

        /// <summary>
        /// Refresh player list
        /// </summary>
        private void RefreshPlayers()
        {
            // The shared player list is copied under its lock so the passes below don't hold the
            // lock. Items are then added, removed and refreshed, and the list is finally sorted in
            // descending order of GetSortKey, because the comparer compares y with x.
            m_RoomPlayersBuffer.Clear();
            lock (NetworkManager.RoomPlayersLUnsafe)
                m_RoomPlayersBuffer.AddRange(NetworkManager.RoomPlayersLUnsafe);

            int playerCount = m_RoomPlayersBuffer.Count;
            // Adding pass: any LUID in the snapshot with no item in m_Players gets a new item;
            // existing items are left for the pass below.
            for (int i = 0; i < playerCount; ++i)
            {
                PlayerData current = m_RoomPlayersBuffer[i];

                // Are we present in our list?
                bool isNew = true;
                {
                    // Here isNew means the LUID is absent from m_Players. It becomes false when a
                    // match exists, and a new item is created only while it stays true.
                    int itemCount = m_Players.Count;
                    for (int j = 0; j < itemCount; ++j)
                    {
                        if (m_Players[j].PlayerLUID == current.LUID)
                        {
                            isNew = false;
                            break;
                        }
                    }
                }

                // Not found - create new item
                if (isNew)
                {
                    // The item is stored in both lists and refreshed at once; the removing pass
                    // below refreshes it a second time because its LUID is in the snapshot.
                    PlayerListItem newItem = new(current.LUID);

                    m_Players.Add(newItem);
                    m_PlayerList.AddListItem(newItem);

                    RefreshPlayer(newItem);
                }
            }

            // Remove players that leaved
            int count = m_Players.Count;
            // Removing pass: items whose LUID is no longer in the snapshot are dropped, and every
            // other item is refreshed.
            for (int i = 0; i < count; ++i)
            {
                PlayerListItem current = m_Players[i];

                // Are we present in room?
                bool found = false;
                for (int j = 0; j < playerCount; ++j)
                {
                    if (m_RoomPlayersBuffer[j].LUID == current.PlayerLUID)
                    {
                        found = true;
                        break;
                    }
                }

                // Not found - remove item
                if (!found)
                {
                    m_PlayerList.RemoveListItem(current);
                    m_Players.Remove(current);

                    // Removal shifts later items down, so i and count both go back by one.
                    // Example: with [A,B,C], removing B at i=1 gives [A,C]; i returns to 0 and
                    // then to 1, so C is checked next, and count drops from 3 to 2.
                    --i;
                    --count;

                    continue;
                }

                RefreshPlayer(current);
            }

            // Resort players
            m_PlayerList.SortListItems((x, y) => ((PlayerListItem)y).GetSortKey().CompareTo(((PlayerListItem)x).GetSortKey()));
        }

        /// <summary>
        /// Refresh player
        /// </summary>
        private void RefreshPlayer(PlayerListItem p_Player)
        {
            // Only runs in the menu scene, and a null item is ignored.
            if (ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu)
                return;

            if (p_Player == null)
                return;

            // Start button override
            if (CanBeUpdated && p_Player.IsLocalPlayer && !p_Player.IsHost && NetworkManager.TryGetPlayer(p_Player.PlayerLUID, out PlayerData data))
            {
                // Sets the action button from the local non-host player's latest data, with the
                // same rules as the non-host branch of RefreshRoom. A player update can then
                // change the button without a full room refresh, provided CanBeUpdated is true.
                bool ready = data.IsReady;
                ERoomState state = NetworkManager.RoomData.State;

                if (state == ERoomState.Results)
                {
                    m_ActionButton.SetText("Waiting\nPlayer(s)");
                }
                else m_ActionButton.SetText(ready ? "Set\nNot Ready" : "Set\nReady");

                // Same rule as RefreshRoom: clickable in SelectingSong, or in WarmingUp while not
                // ready, and disabled in every other case.
                if (state == ERoomState.SelectingSong)
                    m_ActionButton.SetInteractable(true);
                else if (state == ERoomState.WarmingUp && !ready)
                    m_ActionButton.SetInteractable(true);
                else m_ActionButton.SetInteractable(false);
            }

            // The item's own display is refreshed in every case, whatever the checks above decided
            // about the action button.
            p_Player.Refresh();
        }

        /// <summary>
        /// On room map error
        /// </summary>
        private void NetworkManager_OnRoomMapError()
        {
            // Any open modal is closed before the error is shown.
            CloseAllModals();
            ShowMessageModal("<b><color=red>No valid map selected!", null);
        }

        /// <summary>
        /// On room player updated
        /// </summary>
        private void NetworkManager_OnRoomPlayerUpdated(PlayerData p_PlayerData)
        {
            // This should never happen
            if (ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu)
                return;

            // Only existing items with a matching LUID are refreshed. A player with no item yet
            // gets none here and appears at the next RefreshRoom.
            int count = m_Players.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_Players[i].PlayerLUID == p_PlayerData.LUID)
                    RefreshPlayer(m_Players[i]);
            }
        }

        /// <summary>
        /// On room updated
        /// </summary>
        private void NetworkManager_OnRoomUpdated()
        {
            // This should never happen
            if (ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu)
                return;

            // Any room update rebuilds the controls and then the player list.
            RefreshRoom();
        }

        /// <summary>
        /// NetworkManager_OnRoomSystemMessage
        /// </summary>
        private void NetworkManager_OnRoomSystemMessage(string p_SystemMessage)
        {
            // The server's message text is shown as received, after closing any other modal.
            CloseAllModals();
            ShowMessageModal(p_SystemMessage, null);
        }

        ////////////////////////////// XUI UI handlers //////////////////////////////

        /// <summary>
        /// On action button clicked
        /// </summary>
        private void OnActionButton()
        {
            RoomData roomData = NetworkManager.RoomData;
            PlayerData self = NetworkManager.SelfPlayer;
            // With no self player the comparison with a null LUID is false, and the check below
            // then skips everything.
            bool isOwner = roomData.HostLUID == self?.LUID;

            if (self != null)
            {
                // Host clicks either stop the playing song or set the host's ready state; non-host
                // clicks flip the local ready state.
                if (isOwner)
                {
                    // We are the owner

                    if (roomData.State == ERoomState.Playing)
                    {
                        // Only one stop request is sent per song. The button is disabled at once
                        // instead of waiting for the next room refresh.
                        if (!m_StopSongRequested)
                        {
                            // We want to stop song
                            NetworkManager.RoomStopLevel();
                            m_StopSongRequested = true;
                            m_ActionButton.SetInteractable(!m_StopSongRequested);
                        }
                    }
                    else
                    {
                        // Start when selecting a song, cancel otherwise
                        NetworkManager.RoomPlayerSetReady(roomData.State == ERoomState.SelectingSong);
                    }
                }
                else
                {
                    // Ready logic

                    // We are NOT owner of the room

                    NetworkManager.RoomPlayerSetReady(!self.IsReady);
                }
            }
        }

        /// <summary>
        /// On select level button clicked
        /// </summary>
        private void OnSelectSongButton()
        {
            // Level selection opens only while the room is choosing a song; otherwise a short
            // error modal is shown.
            if (NetworkManager.RoomData.State != ERoomState.SelectingSong)
            {
                CloseAllModals();
                ShowMessageModal("<b><color=yellow>Error!", null);
                return;
            }

            // The flow coordinator moves to the room's level-selection screen.
            MultiplayerPViewFlowCoordinator.Instance().SwitchToRoomLevelSelection();
        }

        /// <summary>
        /// Shows context modal
        /// </summary>
        public void ShowContextModal(uint p_PlayerLUID)
        {
            // Other modals are closed first, then the context modal opens and is set up for the
            // given player. While it stays open, RefreshRoom refreshes it.
            CloseAllModals();
            ShowModal(m_ContextModal);

            m_ContextModal.Init(p_PlayerLUID);
        }

        /// <summary>
        /// Enforces a song
        /// </summary>
        public void EnforceSong(string p_LevelID, string p_CharacteristicSO, BeatmapDifficulty p_Difficulty)
            => NetworkManager.RoomPlayerSelect(p_LevelID, p_CharacteristicSO, p_Difficulty);
    }
}
