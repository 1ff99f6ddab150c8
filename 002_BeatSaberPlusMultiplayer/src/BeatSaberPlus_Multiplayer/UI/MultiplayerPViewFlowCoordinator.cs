/*
 * Runs the multiplayer menu screens: a main view, a room view, a level picker borrowed from the
 * solo free-play flow, and the game's results screen. Present finds the borrowed level selection
 * and results controllers through Resources and hooks their events; Dismiss unhooks them and
 * restores the results buttons. The Switch methods move between the initial, room, level-selection
 * and results states, and each one sets the overlays, the left and right screens and the
 * ScreenSystem subscriptions. Level selection events record the last pack, level and key and put
 * the leaderboard on the right screen. The action button sends the chosen map to the room,
 * checking custom maps on BeatSaver first.
 */
using BeatSaberPlus_Multiplayer.Managers;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using static BeatSaberPlus_Multiplayer.Patches.PStandardLevelDetailView;
using BeatSaberPlus_Multiplayer.UI.Overlays;
using CP_SDK;
using CP_SDK_BS.Game;
using CP_SDK_BS.Game.BeatMaps;
using CP_SDK_BS.UI;
using HMUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BeatSaberPlus_Multiplayer.UI
{
	// The SDK's singleton, not the game's global one of the same name.
	using CP_SDK.Unity;
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

	/// <summary>
	/// Multiplayer FlowCoordinator
	/// </summary>
	internal sealed class MultiplayerPViewFlowCoordinator : HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>
	{
		/// <summary>
		/// These four controllers are created in the constructor and destroyed in OnDestroy. The
		/// three below belong to the game and are only looked up in Present, so they are never
		/// destroyed here.
		/// </summary>
		private MultiplayerPLeftView m_MultiplayerLeftView;
		private MultiplayerPMainView m_MultiplayerMainView;
		private MultiplayerPRoomMainView m_MultiplayerRoomMainView;
		private MultiplayerPRoomScoreBoard m_MultiplayerRoomScoreBoard;
		/// <summary>
		/// Stays null if Present finds no SoloFreePlayFlowCoordinator. Dismiss checks it before
		/// unhooking.
		/// </summary>
		private LevelSelectionNavigationController m_LevelSelectionNavigationController;
		private PlatformLeaderboardViewController m_PlatformLeaderboardViewController;
		private ResultsViewController m_ResultsViewController;

		/// <summary>
		/// Filled by the level selection handlers. SwitchToRoomLevelSelection passes the pack and
		/// level back into Setup, so the picker reopens where the player left it.
		/// </summary>
		private BeatmapLevelPack m_LastSelectedPack = null;
		private BeatmapLevel m_LastSelectedBeatmapLevel = null;
		private BeatmapKey? m_LastSelectedBeatmapKey = null;
		/// <summary>
		/// Key last passed to ShowLeaderboard. When it is non-null, CanRestoreLeaderboard is true.
		/// Dismiss and SwitchToInitialView clear it.
		/// </summary>
		private BeatmapKey? m_LastLeaderboardData = null;

		/// <summary>
		/// Title of this flow coordinator
		/// </summary>
		public override string Title => "Multiplayer+";
		/// <summary>
		/// Each flag compares against topViewController, so it is true only while that controller
		/// is the top one.
		/// </summary>
		internal bool IsInMainView => (m_MultiplayerMainView == topViewController);
		internal bool IsInRoomView => (m_MultiplayerRoomMainView == topViewController);
		internal bool IsInResultsView => (m_ResultsViewController == topViewController);
		internal bool CanRestoreLeaderboard => (m_LastLeaderboardData != null);
		/// <summary>
		/// The right screen starts empty. The room and selection states fill it later.
		/// </summary>
		protected sealed override (ViewController initialScreen, ViewController leftScreen, ViewController rightScreen) GetInitialViewsController() => (m_MultiplayerMainView, m_MultiplayerLeftView, null);

		/// <summary>
		/// MultiplayerPViewFlowCoordinator constructor
		/// </summary>
		internal MultiplayerPViewFlowCoordinator()
		{
			// Create ViewControllers
			m_MultiplayerLeftView = CreateViewController<MultiplayerPLeftView>();
			m_MultiplayerMainView = CreateViewController<MultiplayerPMainView>();
			m_MultiplayerRoomMainView = CreateViewController<MultiplayerPRoomMainView>();
			m_MultiplayerRoomScoreBoard = CreateViewController<MultiplayerPRoomScoreBoard>();
		}

		/// <summary>
		/// OnDestroy callback
		/// </summary>
		internal void OnDestroy()
		{
			// Destroy ViewControllers
			DestroyViewController(ref m_MultiplayerLeftView);
			DestroyViewController(ref m_MultiplayerMainView);
			DestroyViewController(ref m_MultiplayerRoomMainView);
			DestroyViewController(ref m_MultiplayerRoomScoreBoard);
		}

		/// <summary>
		/// Present the flow coordinator modal/fullscreen
		/// </summary>
        public override void Present(bool p_IgnoreBackuping = false)
        {
			// After the base presents, RoomManager is told that multiplayer was entered.
			// TouchInstance makes sure the overlays and the gameplay manager exist before any room
			// state needs them.
			base.Present(p_IgnoreBackuping);

			PersistentSingleton<RoomManager>.Instance.OnEnterMultiplayer();
			PersistentSingleton<CountdownOverlay>.TouchInstance();
			PersistentSingleton<RankOverlay>.TouchInstance();
			PersistentSingleton<GameplayManager>.TouchInstance();

			// FirstOrDefault returns null when no solo flow coordinator exists. The Unity bool
			// check then skips hooking the level selection.
			SoloFreePlayFlowCoordinator l_SoloFPFC = Resources.FindObjectsOfTypeAll<SoloFreePlayFlowCoordinator>().FirstOrDefault();
			if(l_SoloFPFC)
            {
				m_LevelSelectionNavigationController = l_SoloFPFC.levelSelectionNavigationController;
				m_PlatformLeaderboardViewController = l_SoloFPFC._platformLeaderboardViewController;

				if(m_LevelSelectionNavigationController)
                {
					// Removing each handler before adding it keeps one subscription per event when
					// Present runs again, because removing a handler that is not attached does
					// nothing.
					m_LevelSelectionNavigationController.didChangeDifficultyBeatmapEvent -= HandleLevelSelection_ChangeDifficultyBeatmap;
					m_LevelSelectionNavigationController.didSelectLevelPackEvent -= HandleLevelSelection_SelectPack;
					m_LevelSelectionNavigationController.didPressActionButtonEvent -= HandleLevelSelection_ActionButton;
					m_LevelSelectionNavigationController.didChangeLevelDetailContentEvent -= HandleLevelSelection_ChangeLevelDetailContent;

					m_LevelSelectionNavigationController.didChangeDifficultyBeatmapEvent += HandleLevelSelection_ChangeDifficultyBeatmap;
					m_LevelSelectionNavigationController.didSelectLevelPackEvent += HandleLevelSelection_SelectPack;
					m_LevelSelectionNavigationController.didPressActionButtonEvent += HandleLevelSelection_ActionButton;
					m_LevelSelectionNavigationController.didChangeLevelDetailContentEvent += HandleLevelSelection_ChangeLevelDetailContent;
				}
			}

			// First throws if no ResultsViewController exists. Its continue handler is only
			// attached later, in SwitchToLevelResult.
			m_ResultsViewController = Resources.FindObjectsOfTypeAll<ResultsViewController>().First();
		}

		/// <summary>
		/// Dismiss the flow coordinator
		/// </summary>
		public sealed override void Dismiss() 
		{
			// Undoes what Present and the Switch methods attached, so the borrowed game
			// controllers work normally outside multiplayer.
			PersistentSingleton<RoomManager>.Instance.OnExitMultiplayer();

			if(m_LevelSelectionNavigationController)
            {
				m_LevelSelectionNavigationController.didChangeDifficultyBeatmapEvent -= HandleLevelSelection_ChangeDifficultyBeatmap;
				m_LevelSelectionNavigationController.didSelectLevelPackEvent -= HandleLevelSelection_SelectPack;
				m_LevelSelectionNavigationController.didPressActionButtonEvent -= HandleLevelSelection_ActionButton;
				m_LevelSelectionNavigationController.didChangeLevelDetailContentEvent -= HandleLevelSelection_ChangeLevelDetailContent;
			}

			if(m_ResultsViewController)
            {
				m_ResultsViewController.continueButtonPressedEvent -= ResultsViewController_continueButtonPressedEvent;
				// SwitchToLevelResult hides the restart button. Both buttons are shown again so
				// the game's own results screen is complete.
				m_ResultsViewController._restartButton?.gameObject?.SetActive(true);
				m_ResultsViewController._continueButton?.gameObject?.SetActive(true);
			}

			m_LastLeaderboardData = null;
			CP_SDK.UI.ScreenSystem.OnPresent -= ScreenSystem_OnPresent;
			CP_SDK.UI.ScreenSystem.OnDismiss -= ScreenSystem_OnDismiss;

			// Passes true, paired with the false that SwitchToRoomView passes while a room is
			// open.
			PersistentSingleton<MenuEnvironmentManager>.Instance.PatchMenuEnvironment(true);
			ModuleBase<Multiplayer>.Instance.LeaveAllChatTempChannels();
			base.Dismiss();
		}

		/// <summary>
		/// Called when user press back button
		/// </summary>
		/// <param name="p_TopViewController">Top ViewController</param>
		/// <returns>Continue backing down the navigator</returns>
		protected sealed override bool OnBackButtonPressed(ViewController p_TopViewController)
		{
			// The main view can consume the back press itself through InterceptBack.
			if(p_TopViewController == m_MultiplayerMainView && m_MultiplayerMainView.InterceptBack())
            {
				return true;
            }

			if(p_TopViewController == m_MultiplayerRoomMainView)
            {
				// Leaving a room needs confirmation. True is returned at once while the dialog is
				// open, and only a confirmed answer runs the room branch of OnBackButtonPressedEx.
				// That branch leaves the chat temp channels and returns to the initial view.
				m_MultiplayerRoomMainView.ShowConfirmExit((bool p_Confirm) =>
				{
					if (!p_Confirm)
						return;

					OnBackButtonPressedEx(p_TopViewController);
				});

				return true;
			}

			return OnBackButtonPressedEx(p_TopViewController);
		}
		private bool OnBackButtonPressedEx(ViewController p_TopViewController)
        {
			// Both the results screen and the level picker go back to the room view rather than
			// leaving the room.
			if (p_TopViewController == m_ResultsViewController)
			{
				SwitchToRoomView();
				return true;
			}

			if(p_TopViewController == m_LevelSelectionNavigationController)
            {
				SwitchToRoomView();
				return true;
            }

			if(p_TopViewController == m_MultiplayerRoomMainView)
            {
				ModuleBase<Multiplayer>.Instance.LeaveAllChatTempChannels();
				SwitchToInitialView();
				return true;
			}

			// Reached only for top controllers this class does not manage.
			return false;
		}

		/// <summary>
		/// Hides the room overlays while another SDK screen is presented over this flow.
		/// </summary>
		private void ScreenSystem_OnPresent()
		{
			LeaderboardSwitcher.Hide();
			RoomCodeOverlay.Hide();
		}
		private void ScreenSystem_OnDismiss()
		{
			// Overlays come back only when the top view is the room or the level picker. Results
			// and the main view keep them hidden.
			if (topViewController != m_MultiplayerRoomMainView && topViewController != m_LevelSelectionNavigationController)
				return;

			RoomCodeOverlay.Show();
			LeaderboardSwitcher.Show();
		}

		/// <summary>
		/// Tears down all room state: countdown, avatars, RoomManager, overlay integration, open
		/// modals, both map detail caches, the remembered leaderboard key, and finally the network
		/// connection.
		/// </summary>
		internal void SwitchToInitialView()
		{
			LeaderboardSwitcher.Hide();
			RoomCodeOverlay.Hide();

			PersistentSingleton<CountdownOverlay>.Instance?.StopCountdown();
			PersistentSingleton<AvatarManager>.Instance?.Clear();
			PersistentSingleton<RoomManager>.Instance?.Reset();
			OverlayIntegrationManager.OnRoomLeaved();

			UIPatch.Instance?.CloseAllModals();
			Multiplayer.MapDetails.Clear();
			Multiplayer.NotFoundMapDetails.Clear();

			m_LastLeaderboardData = null;
			NetworkManager.Close();

			SetTitle(Title, ViewController.AnimationType.In);
			showBackButton = true;

			// GetInitialViewsController returns the same tuple on each of the three calls: main
			// view, left view and no right screen.
			ChangeView(GetInitialViewsController().initialScreen, GetInitialViewsController().leftScreen, GetInitialViewsController().rightScreen);
			// The overlay show/hide handlers are only needed inside a room, so they are detached
			// here.
			CP_SDK.UI.ScreenSystem.OnPresent -= ScreenSystem_OnPresent;
			CP_SDK.UI.ScreenSystem.OnDismiss -= ScreenSystem_OnDismiss;

			PersistentSingleton<MenuEnvironmentManager>.Instance.PatchMenuEnvironment(true);
		}
		internal void SwitchToRoomView()
		{
			// Returns early if the room view is already on top, so repeated calls don't rebuild
			// the screens.
			if (topViewController == m_MultiplayerRoomMainView)
				return;

			UIPatch.Instance?.CloseAllModals();

			RoomData l_RoomData = NetworkManager.RoomData;
			// If both RoomData and SelfPlayer are null, null == null makes l_IsHost true.
			bool l_IsHost = (l_RoomData?.HostLUID == NetworkManager.SelfPlayer?.LUID);
			// With no room data, free modifiers defaults to true and tournament defaults to false.
			bool l_FreeModifier = l_RoomData != null ? (l_RoomData.RoomFlags & ERoomFlag.FreeModifiers) != 0 : true;
			bool l_Tournament = l_RoomData != null ? l_RoomData.RoomType == ERoomType.Tournament : false;

			showBackButton = true;
			if (l_RoomData.State == ERoomState.WarmingUp)
			{
				// While warming up, the right screen shows the leaderboard only if it is already
				// in the view hierarchy, and stays empty otherwise. Every other state shows the
				// room scoreboard.
				ChangeView(m_MultiplayerRoomMainView, null, (m_PlatformLeaderboardViewController.isInViewControllerHierarchy ? m_PlatformLeaderboardViewController : null));
			}
			else
			{
				ChangeView(m_MultiplayerRoomMainView, null, m_MultiplayerRoomScoreBoard);
			}

			LeaderboardSwitcher.Show();
			RoomCodeOverlay.Show();
			// Modifiers are editable only in SelectingSong, and only for the host, a room flagged
			// FreeModifiers, or a tournament. For example, a non-host in a plain room always gets
			// false, whatever the state.
			ShowGamePlaySetup(l_IsHost || l_FreeModifier || l_Tournament ? l_RoomData.State == ERoomState.SelectingSong : false);
			// Remove then add keeps exactly one subscription for each handler across repeated room
			// entries.
			CP_SDK.UI.ScreenSystem.OnPresent -= ScreenSystem_OnPresent;
			CP_SDK.UI.ScreenSystem.OnPresent += ScreenSystem_OnPresent;
			CP_SDK.UI.ScreenSystem.OnDismiss -= ScreenSystem_OnDismiss;
			CP_SDK.UI.ScreenSystem.OnDismiss += ScreenSystem_OnDismiss;

			PersistentSingleton<MenuEnvironmentManager>.Instance.PatchMenuEnvironment(false);
			BeatSaberCinema.SetSelectedLevel(null);
		}
		internal void SwitchToRoomLevelSelection()
		{
			if (topViewController == m_LevelSelectionNavigationController)
				return;

			RoomData l_RoomData = NetworkManager.RoomData;
			bool l_IsHost = (l_RoomData?.HostLUID == NetworkManager.SelfPlayer?.LUID);
			bool l_FreeModifier = (l_RoomData.RoomFlags & ERoomFlag.FreeModifiers) != 0;
			bool l_Tournament = l_RoomData != null ? l_RoomData.RoomType == ERoomType.Tournament : false;

			// The last pack and level restore the previous position. The category is taken from
			// the controller's own current value.
			m_LevelSelectionNavigationController.Setup(
				SongPackMask.all,
				BeatmapDifficultyMask.All,
				Array.Empty<BeatmapCharacteristicSO>(),
				false,
				true,
				"Select",
				m_LastSelectedPack,
				m_LevelSelectionNavigationController.selectedLevelCategory,
				m_LastSelectedBeatmapLevel,
				true
			);

			showBackButton = true;
			ChangeView(m_LevelSelectionNavigationController, null, null);
			ShowGamePlaySetup(l_IsHost || l_Tournament || l_FreeModifier ? l_RoomData.State == ERoomState.SelectingSong : false);
			// The switcher is hidden because the right screen now follows the selection events
			// through LevelSelectionChanged.
			LeaderboardSwitcher.Hide();
		}
		internal void SwitchToLevelResult(StandardLevelScenesTransitionSetupDataSO p_TransitionData, LevelCompletionResults p_Results)
		{
			// This runs before the guard, so the switcher is hidden even when results are already
			// showing.
			LeaderboardSwitcher.Hide();

			if (topViewController == m_ResultsViewController)
				return;

			// After a disconnect, no results are shown and RoomManager handles the late disconnect
			// instead.
			if(NetworkManager.Status == BeatSaberPlus_Multiplayer.Network.Types.ENetworkStatus.Disconnected)
            {
				PersistentSingleton<RoomManager>.Instance.HandleLateDisconnect();
				return;
			}

			PlayerDataModel l_PlayerDataModel = Resources.FindObjectsOfTypeAll<PlayerDataModel>().First();

			bool l_IsNewHighscore = false;
			BeatmapKey l_BeatmapKey;

			// Stats change only for a cleared level with at least one good cut. The high score
			// check reads the stored score before ProcessScore updates it. For example, a stored
			// 500000 against a modifiedScore of 510000 gives true.
			if (p_Results.levelEndStateType == LevelCompletionResults.LevelEndStateType.Cleared && p_Results.goodCutsCount >= 1)
			{
				l_BeatmapKey = p_TransitionData.beatmapKey;
				PlayerLevelStatsData l_PlayerLevelStatsData = l_PlayerDataModel.playerData.GetOrCreatePlayerLevelStatsData(ref l_BeatmapKey);
				l_IsNewHighscore = l_PlayerLevelStatsData.highScore < p_Results.modifiedScore;

				l_PlayerDataModel.playerData.playerAllOverallStatsData.UpdateSoloFreePlayOverallStatsData(p_Results, p_TransitionData.beatmapKey.difficulty);
				// The key is reset from the transition data before each by-ref call, so a change
				// made by one callee is not passed on to the next.
				l_BeatmapKey = p_TransitionData.beatmapKey;
				l_PlayerLevelStatsData = l_PlayerDataModel.playerData.GetOrCreatePlayerLevelStatsData(ref l_BeatmapKey);

				l_BeatmapKey = p_TransitionData.beatmapKey;
				LevelCompletionResultsHelper.ProcessScore(
					ref l_BeatmapKey,
					l_PlayerDataModel.playerData,
					l_PlayerLevelStatsData,
					p_Results,
					p_TransitionData.transformedBeatmapData,
					m_PlatformLeaderboardViewController.leaderboardsModel
				);
				l_PlayerDataModel.Save();
			}

			l_BeatmapKey = p_TransitionData.beatmapKey;
			m_ResultsViewController.Init(p_Results, p_TransitionData.transformedBeatmapData, ref l_BeatmapKey, p_TransitionData.beatmapLevel, false, l_IsNewHighscore);
			m_ResultsViewController.continueButtonPressedEvent -= ResultsViewController_continueButtonPressedEvent;
			m_ResultsViewController.continueButtonPressedEvent += ResultsViewController_continueButtonPressedEvent;
			// Restart is hidden and only continue is left. Its handler removes itself and returns
			// to the room.
			m_ResultsViewController._restartButton?.gameObject?.SetActive(false);
			m_ResultsViewController._continueButton?.gameObject?.SetActive(true);

			// The back button is hidden so continue is the only way out of the results screen.
			showBackButton = false;
			ChangeView(m_ResultsViewController, null, null);
			ShowScoreboard();
		}

		internal void ShowGamePlaySetup(bool p_ShowModifiers)
        {
			// First throws if the game has no GameplaySetupViewController.
			var l_GameplaySetupViewController = Resources.FindObjectsOfTypeAll<GameplaySetupViewController>().First();

			if(l_GameplaySetupViewController)
            {
				// It is placed on the left screen only when it is not already shown, which avoids
				// pushing it twice.
				if (!l_GameplaySetupViewController.isInViewControllerHierarchy)
					SetLeftScreenViewController(l_GameplaySetupViewController, ViewController.AnimationType.None);

				// Any exception from Setup is swallowed, and the panel is left as it was.
				try
				{
					l_GameplaySetupViewController.Setup(p_ShowModifiers, true, true, false, PlayerSettingsPanelController.PlayerSettingsPanelLayout.Singleplayer);
				}
				catch(Exception) { }
			}
		}

		internal void ShowLeaderboard(BeatmapKey p_ToDisplay)
        {
			try
			{
				// The key is stored before SetData, so CanRestoreLeaderboard becomes true even if
				// SetData then throws.
				m_LastLeaderboardData = p_ToDisplay;
				m_PlatformLeaderboardViewController.SetData(ref p_ToDisplay);

				SetRightScreenViewController(m_PlatformLeaderboardViewController, ViewController.AnimationType.None);
			}
			catch (Exception l_Exception)
			{
				Logger.Instance.Error("[UI][MultiplayerPViewFlowCoordinator.ShowLeaderboard] Error:");
				Logger.Instance.Error(l_Exception);
			}

			// The switcher is shown even when setting the leaderboard failed.
			LeaderboardSwitcher.Show();
		}

		internal void RestoreLeaderboard()
        {
			try
			{
				// Falls back to a default key when nothing was remembered. CanRestoreLeaderboard
				// lets callers test for this first.
				BeatmapKey l_BeatmapKey = m_LastLeaderboardData ?? default;
				m_PlatformLeaderboardViewController.SetData(ref l_BeatmapKey);

				SetRightScreenViewController(m_PlatformLeaderboardViewController, ViewController.AnimationType.None);
			}
			catch (Exception l_Exception)
			{
				Logger.Instance.Error("[UI][MultiplayerPViewFlowCoordinator.RestoreLeaderboard] Error:");
				Logger.Instance.Error(l_Exception);
			}

			LeaderboardSwitcher.Show();
		}

		internal void ShowScoreboard()
        {
			SetRightScreenViewController(m_MultiplayerRoomScoreBoard, ViewController.AnimationType.None);

			LeaderboardSwitcher.Show();
		}

		internal void ReplaceTitle(string p_Title)
		{
			SetTitle(p_Title, HMUI.ViewController.AnimationType.None);
		}

		/// <summary>
		/// A difficulty change reports the controller's current pack, level and key together.
		/// </summary>
		private void HandleLevelSelection_ChangeDifficultyBeatmap(LevelSelectionNavigationController p_LevelSelectionNavigationController)
        {
			LevelSelectionChanged(
				p_LevelSelectionNavigationController.selectedBeatmapLevelPack,
				p_LevelSelectionNavigationController.beatmapLevel,
				p_LevelSelectionNavigationController.beatmapKey
			);
		}
		/// <summary>
		/// A pack change clears the level and key, so LevelSelectionChanged empties the right
		/// screen.
		/// </summary>
		private void HandleLevelSelection_SelectPack(LevelSelectionNavigationController p_LevelSelectionNavigationController, BeatmapLevelPack p_Pack)
		{
			LevelSelectionChanged(
				p_Pack,
				null,
				null
			);
		}
		private void HandleLevelSelection_ActionButton(LevelSelectionNavigationController p_LevelSelectionNavigationController)
		{
			// Reads the stored controller rather than the event argument. Present makes these the
			// same object.
			BeatmapLevel l_Level = m_LevelSelectionNavigationController.beatmapLevel;
			BeatmapKey l_Key = m_LevelSelectionNavigationController.beatmapKey;
			var l_UI = UIPatch.Instance;

			if (l_Level == null)
            {
				l_UI.ShowMessageModal("<b><color=red>Error!");
				return;
            }

			string l_SelectedLevelID = l_Level.levelID;

			// Only custom level IDs with a hash that can be parsed are checked online. All other
			// levels are sent to the room at once.
			if(Levels.LevelID_IsCustom(l_SelectedLevelID) && Levels.TryGetHashFromLevelID(l_SelectedLevelID, out string l_LevelHash))
            {
				l_UI.ShowLoadingModal("<color=yellow>Verifying map on BeatSaver...");
				BeatMapsClient.GetOnlineByHash(l_LevelHash, (bool p_Valid, MapDetail p_Result) =>
				{
					if (p_Valid && p_Result != null)
					{
						// A successful lookup is cached in MapDetails, keyed by hash.
						// SwitchToInitialView clears this cache.
						if (!Multiplayer.MapDetails.ContainsKey(l_LevelHash))
							Multiplayer.MapDetails.TryAdd(l_LevelHash, p_Result);
					}

					// The lookup callback is moved to the main thread before touching the UI.
					MTMainThreadInvoker.Enqueue(() =>
					{
						// If the player left the level picker while the lookup ran, the result is
						// dropped.
						if (topViewController != m_LevelSelectionNavigationController)
							return;

						string l_LevelID = l_Level.levelID;
						string l_CharacteristicSO = l_Key.beatmapCharacteristic.serializedName;
						BeatmapDifficulty l_Difficulty = l_Key.difficulty;
						if (p_Valid && p_Result != null)
						{
							// The hashes are compared case-insensitively. A match is selected at
							// once, and a mismatch asks for confirmation first.
							if (p_Result.SelectMapVersion().hash.ToLower() == l_LevelHash.ToLower())
							{
								l_UI.CloseAllModals();
								SwitchToRoomView();
								NetworkManager.RoomPlayerSelect(l_LevelID, l_CharacteristicSO, l_Difficulty);
							}
							else
							{
								l_UI.CloseAllModals();
								l_UI.ShowConfirmationModal("<b><color=red>This map version is not the latest on BeatSaver,\n<color=yellow>Select anyway?", (bool x) =>
								{
									if (!x)
										return;

									SwitchToRoomView();
									NetworkManager.RoomPlayerSelect(l_LevelID, l_CharacteristicSO, l_Difficulty);
								});
							}
						}
						else
						{
							l_UI.CloseAllModals();
							l_UI.ShowConfirmationModal("<b><color=red>This map is not available on BeatSaver,\n<color=yellow>Select anyway?", (bool x) =>
							{
								if (!x)
									return;

								SwitchToRoomView();
								NetworkManager.RoomPlayerSelect(l_LevelID, l_CharacteristicSO, l_Difficulty);
							});
						}
					});
				});
			}
			else
            {
				string l_CharacteristicSO = l_Key.beatmapCharacteristic.serializedName;
				BeatmapDifficulty l_Difficulty = l_Key.difficulty;

				l_UI.CloseAllModals();
				SwitchToRoomView();

				NetworkManager.RoomPlayerSelect(l_SelectedLevelID, l_CharacteristicSO, l_Difficulty);
            }
		}

		private void HandleLevelSelection_ChangeLevelDetailContent(LevelSelectionNavigationController p_LevelSelectionNavigationController, StandardLevelDetailViewController.ContentType p_ContentType)
		{
			// Only content that is owned and ready keeps the selection. Any other content type
			// clears it and hides the leaderboard.
			if(p_ContentType == StandardLevelDetailViewController.ContentType.OwnedAndReady)
            {
				LevelSelectionChanged(m_LevelSelectionNavigationController.selectedBeatmapLevelPack, m_LevelSelectionNavigationController.beatmapLevel, m_LevelSelectionNavigationController.beatmapKey);
			}
			else
            {
				LevelSelectionChanged(null, null, null);
			}
		}
		private void LevelSelectionChanged(BeatmapLevelPack p_Pack, BeatmapLevel p_BeatmapLevel, BeatmapKey? p_BeatmapKey)
        {
			m_LastSelectedPack = p_Pack;
			m_LastSelectedBeatmapLevel = p_BeatmapLevel;
			m_LastSelectedBeatmapKey = p_BeatmapKey;

			try
			{
				// A null key empties the right screen. Otherwise the leaderboard is loaded for
				// that key and slid in.
				if (m_LastSelectedBeatmapKey == null)
				{
					SetRightScreenViewController(null, ViewController.AnimationType.Out);
				}
				else
				{
					BeatmapKey l_BeatmapKey = m_LastSelectedBeatmapKey.Value;
					m_PlatformLeaderboardViewController.SetData(ref l_BeatmapKey);
					SetRightScreenViewController(m_PlatformLeaderboardViewController, ViewController.AnimationType.In);
				}
			}
			catch (Exception l_Exception)
			{
				Logger.Instance.Error("[UI][MultiplayerPViewFlowCoordinator.LevelSelectionChanged] Error:");
				Logger.Instance.Error(l_Exception);
			}
		}

		private void ResultsViewController_continueButtonPressedEvent(ResultsViewController obj)
		{
			// This is a one-shot handler: it detaches itself, and SwitchToLevelResult attaches it
			// again for the next results screen.
			m_ResultsViewController.continueButtonPressedEvent -= ResultsViewController_continueButtonPressedEvent;
			SwitchToRoomView();
		}
	}
}
