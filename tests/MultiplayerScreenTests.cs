/*
 * Opens the multiplayer screens from the main menu's button and drives them as a player would:
 * clicking buttons by label, typing codes, picking list rows and answering modals, all against a
 * local GameServer. After each step it checks the network manager's status and room data. Each
 * test gets its own server and host run; the constructor aims the module's config at the server's
 * port. Dispose backs out of the flow, closes the connection, waits for the server to see no
 * client and removes the "RoomSong" level that StartTheRoomSong adds. WaitFor pumps frames while
 * polling, with five seconds as the default; HostARoom and StartTheRoomSong build the setups the
 * room and song tests share.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BeatSaberMarkupLanguage.MenuButtons;
using BeatSaberPlus_Multiplayer;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.UI;
using CP_SDK.UI.Components;
using CP_SDK.UI.Data;
using CP_SDK.UI.Modals;
using BeatSaberPlus_Multiplayer.UI.Data;
using BeatSaberPlus_Multiplayer.UI.Modals;
using BeatSaberPlus_Multiplayer.UI.Overlays;
using MultiplayerServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The multiplayer screens, from the main menu's button, against the game-server stand-in.</summary>
public sealed class MultiplayerScreenTests : IDisposable
{
    private const string MenuButton = "<color=#fafacd><b>Multiplayer+";

    private readonly GameServer _server = new GameServer(0);
    private readonly HostRun _host = new HostRun();

    public MultiplayerScreenTests()
    {
        MPConfig.Instance.Server.Host = "127.0.0.1";
        // Every screen connects through these config values, so they must name this test's server.
        MPConfig.Instance.Server.Port = (ushort)_server.Port;
    }

    public void Dispose()
    {
        // Leaves the room and the screen, as the back button does.
        if (MultiplayerPViewFlowCoordinator.Instance().isActivated)
        {
            MultiplayerPViewFlowCoordinator.Instance().SwitchToInitialView();
            MultiplayerPViewFlowCoordinator.Instance().Dismiss();
        }
        // Closed after the flow is dismissed; the wait ensures the server sees no client before it
        // is disposed.
        NetworkManager.Close();
        WaitFor(() => _server.ConnectedCount == 0);
        // StartTheRoomSong adds this level to the shared levels model; removing it keeps later
        // tests from finding a copy.
        BeatmapLevelsModel.Levels.RemoveAll(l => l.levelID == "RoomSong");
        _host.Dispose();
        _server.Dispose();
    }

    /// <summary>
    /// Checks before each frame, then steps the frame loop and sleeps 5 ms per try; after five
    /// seconds by default the assertion fails.
    /// </summary>
    private static void WaitFor(Func<bool> condition, int seconds = 5)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out");
            FrameLoop.Step();
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Takes the first button, inactive ones included, whose text equals the label exactly; when
    /// none matches First throws and the test fails.
    /// </summary>
    private static void Click(Component view, string label) => view.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == label).Click();

    private static MultiplayerPMainView OpenMultiplayer()
    {
        // The menu button is clicked only after the license check reports ready.
        WaitFor(() => ModLicense.IsReady);
        MenuButtons.instance.Click(MenuButton);
        // IsType both checks and casts the flow's top view right after the click.
        return Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    private static MultiplayerPRoomMainView WaitForRoomView()
    {
        // The screen is awaited first and the status checked after, so a room view shown without
        // the player in a room still fails.
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is MultiplayerPRoomMainView);
        Assert.Equal(ENetworkStatus.InRoom, NetworkManager.Status);
        return (MultiplayerPRoomMainView)MultiplayerPViewFlowCoordinator.Instance().topViewController;
    }

    [Fact]
    public void TheMenuButtonOpensTheMultiplayerScreen()
    {
        MultiplayerPMainView mainView = OpenMultiplayer();

        Assert.True(mainView.isActivated);
        Assert.Equal("Multiplayer+", MultiplayerPViewFlowCoordinator.Instance().title);
        Assert.Equal(ENetworkStatus.Disconnected, NetworkManager.Status);
    }

    [Fact]
    public void CreatesARoomOfTheTypePicked()
    {
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Create room");
        // The create-room modal's button picks the room type, which the room data then reports.
        Click(mainView.ModalHost.ShownModal<CreateRoomModal>(), "Fit Beat");
        WaitForRoomView();

        Assert.Equal(ERoomType.FitBeat, NetworkManager.RoomData.RoomType);
    }

    [Fact]
    public void JoinsARoomByTheCodeTyped()
    {
        string code = _server.OpenRoom("Alice", true);
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Join by code");
        Keyboard keyboard = mainView.ModalHost.ShownModal<Keyboard>();
        // SetValue fills the keyboard, and Enter submits the code as the join request.
        keyboard.SetValue(code);
        keyboard.Enter();
        WaitForRoomView();

        Assert.Equal(code, NetworkManager.RoomData.RoomCode);
    }

    [Fact]
    public void AWrongCodeIsShownInAMessage()
    {
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Join by code");
        Keyboard keyboard = mainView.ModalHost.ShownModal<Keyboard>();
        // A code no room has: the server's refusal comes back as a message while the main view
        // stays on top.
        keyboard.SetValue("NOPE1");
        keyboard.Enter();
        WaitFor(() => mainView.ModalHost.ShownModal<Message>() != null);

        Assert.Contains("Room not found!", mainView.ModalHost.ShownModal<Message>().Text);
        Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    [Fact]
    public void JoinsARoomPickedFromThePublicRooms()
    {
        // Alice's room is private and must stay out of the list, so only Bob's public room shows.
        _server.OpenRoom("Alice", true);
        string code = _server.OpenRoom("Bob", false);
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Public rooms");
        RoomListModal roomList = mainView.ModalHost.ShownModal<RoomListModal>();
        CVVList list = roomList.GetComponentInChildren<CVVList>(true);
        // The list fills asynchronously; once it has items it must hold exactly one.
        WaitFor(() => list.Items.Count > 0);
        Assert.Single(list.Items);
        list.Select(list.Items[0]);
        Click(roomList, "Join");
        WaitForRoomView();

        Assert.Equal(code, NetworkManager.RoomData.RoomCode);
    }

    private static MultiplayerPRoomMainView HostARoom()
    {
        // With no other room on the server, quick play gives a room the player hosts.
        Click(OpenMultiplayer(), "Quick play");
        return WaitForRoomView();
    }

    [Fact]
    public void APlayerSetsThemselfReadyInTheLobby()
    {
        string code = _server.OpenRoom("Alice", false);
        Click(OpenMultiplayer(), "Join by code");
        MultiplayerPMainView mainView = (MultiplayerPMainView)MultiplayerPViewFlowCoordinator.Instance().topViewController;
        Keyboard keyboard = mainView.ModalHost.ShownModal<Keyboard>();
        keyboard.SetValue(code);
        keyboard.Enter();
        MultiplayerPRoomMainView roomView = WaitForRoomView();

        // The label spans two lines; it becomes "Set\nNot Ready" once the server confirms the
        // ready state.
        Click(roomView, "Set\nReady");
        WaitFor(() => roomView.GetComponentsInChildren<CButton>(true).Any(b => b.TextC.TMProUGUI.text == "Set\nNot Ready"));

        Assert.True(NetworkManager.SelfPlayer.IsReady);
    }

    [Fact]
    public void StartingWithoutALevelIsRefused()
    {
        MultiplayerPRoomMainView roomView = HostARoom();

        Click(roomView, "Start");
        WaitFor(() => roomView.ModalHost.ShownModal<Message>() != null);

        Assert.Contains("No valid map selected!", roomView.ModalHost.ShownModal<Message>().Text);
        Assert.Equal(ERoomState.SelectingSong, NetworkManager.RoomData.State);
    }

    [Fact]
    public void TheHostKicksAPlayerFromTheirRow()
    {
        MultiplayerPRoomMainView roomView = HostARoom();
        // JoinRoom returns Carol's LUID, which finds her row in the player list.
        uint carol = _server.JoinRoom(NetworkManager.RoomData.RoomCode, "Carol");
        WaitFor(() => roomView.GetComponentsInChildren<PlayerListCell>(true).Any(c => ((PlayerListItem)c.ListItem).PlayerLUID == carol));

        // The row's context button opens a modal; kicking then asks for confirmation.
        roomView.GetComponentsInChildren<PlayerListCell>(true).First(c => ((PlayerListItem)c.ListItem).PlayerLUID == carol).Context.Click();
        Click(roomView.ModalHost.ShownModal<ContextModal>(), "❌  Kick player");
        roomView.ModalHost.ShownModal<Confirmation>().Answer(true);
        // The list is back to one row, the host's own.
        WaitFor(() => roomView.GetComponentInChildren<CVVList>(true).Items.Count == 1);

        Assert.Equal(1u, NetworkManager.RoomPlayerCount);
        Assert.False(NetworkManager.TryGetPlayer(carol, out _));
    }

    [Fact]
    public void TheHostMakesTheRoomPrivateFromTheCodeOverlay()
    {
        HostARoom();
        RoomCodeOverlay overlay = Resources.FindObjectsOfTypeAll<RoomCodeOverlay>().Single();

        // Both buttons are found up front, one of them hidden; making the room private swaps which
        // one is active.
        CButton makePrivate = overlay.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "🔓");
        CButton makePublic = overlay.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "🔒");

        makePrivate.Click();
        WaitFor(() => makePublic.gameObject.activeSelf);

        Assert.NotEqual(ERoomFlag.None, NetworkManager.RoomData.RoomFlags & ERoomFlag.Private);
        Assert.False(makePrivate.gameObject.activeSelf);
    }

    [Fact]
    public void BackFromTheRoomLeavesItOnceConfirmed()
    {
        MultiplayerPRoomMainView roomView = HostARoom();

        // Back from a room asks for confirmation; answering yes leaves the room and disconnects.
        MultiplayerPViewFlowCoordinator.Instance().PressBackButton();
        roomView.ModalHost.ShownModal<Confirmation>().Answer(true);
        WaitFor(() => _server.ConnectedCount == 0);

        Assert.Equal(ENetworkStatus.Disconnected, NetworkManager.Status);
        Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    [Fact]
    public void TheHostPicksTheRoomsLevelInTheLevelBrowser()
    {
        BeatmapCharacteristicSO standard = Resources.FindObjectsOfTypeAll<BeatmapCharacteristicSO>().First(c => c.serializedName == "Standard");
        BeatmapKey key = new BeatmapKey("RoomSong", standard, BeatmapDifficulty.Expert);
        // The level is built here and only handed to the browser, not added to the levels model.
        BeatmapLevel level = new BeatmapLevel("RoomSong", "Room Song", key);
        MultiplayerPRoomMainView roomView = HostARoom();

        Click(roomView, "Select\nLevel");
        LevelSelectionNavigationController levelBrowser = Assert.IsType<LevelSelectionNavigationController>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
        levelBrowser.SelectLevel(level, key);
        FrameLoop.Step();
        levelBrowser.PressActionButton();
        WaitFor(() => NetworkManager.RoomData.SelectedLevel.LevelID == "RoomSong");

        // The characteristic is compared by serialized name and the difficulty as a byte.
        Assert.Equal(("Standard", (byte)BeatmapDifficulty.Expert), (NetworkManager.RoomData.SelectedLevel.CharacteristicSO, NetworkManager.RoomData.SelectedLevel.Diff));
        Assert.IsType<MultiplayerPRoomMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    [Fact]
    public void ACustomLevelTheMapServiceLacksIsPickedOnceConfirmedOnTheLevelDetailScreen()
    {
        BeatmapCharacteristicSO standard = Resources.FindObjectsOfTypeAll<BeatmapCharacteristicSO>().First(c => c.serializedName == "Standard");
        // A custom level ID, so picking it first asks the map service about its hash.
        const string levelID = "custom_level_ABCDEF0123456789ABCDEF0123456789ABCDEF01";
        BeatmapKey key = new BeatmapKey(levelID, standard, BeatmapDifficulty.Hard);
        MultiplayerPRoomMainView roomView = HostARoom();

        Click(roomView, "Select\nLevel");
        LevelSelectionNavigationController levelBrowser = (LevelSelectionNavigationController)MultiplayerPViewFlowCoordinator.Instance().topViewController;
        levelBrowser.SelectLevel(new BeatmapLevel(levelID, "Local Song", key), key);
        FrameLoop.Step();
        levelBrowser.PressActionButton();
        // The map service is asked first; its answer comes as a question in the modal host over the level detail.
        Confirmation question = null;
        // Only an active confirmation counts; it must sit under the level detail controller, not
        // the room view.
        WaitFor(() => (question = levelBrowser.GetComponentsInChildren<Confirmation>(true).FirstOrDefault(c => c.gameObject.activeSelf)) != null);
        Assert.NotNull(question.GetComponentInParent<StandardLevelDetailViewController>());
        Assert.Contains("not available on BeatSaver", question.Message);
        // Answering yes picks the level anyway and closes the question.
        question.Answer(true);
        WaitFor(() => NetworkManager.RoomData.SelectedLevel.LevelID == levelID);

        Assert.False(question.gameObject.activeSelf);
        Assert.IsType<MultiplayerPRoomMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    /// <summary>The toggle under a label, as the settings lay them out.</summary>
    private static CToggle ToggleUnder(Component view, string label)
    {
        // Finds the label by exact text, then takes its next sibling under the same parent as the
        // toggle. GetComponent gives null when that sibling is no toggle, and a label in last
        // place makes the index run past the array.
        Transform text = view.GetComponentsInChildren<CText>(true).First(t => t.TMProUGUI.text == label).transform;
        Transform[] siblings = text.parent.Cast<Transform>().ToArray();
        return siblings[Array.IndexOf(siblings, text) + 1].GetComponent<CToggle>();
    }

    [Fact]
    public void SettingsAreSavedWhenTheirScreenCloses()
    {
        CP_SDK.UI.ScreenSystem.PresentSettings(CP_SDK.ModuleBase<Multiplayer>.Instance);
        SettingsMainView settings = Resources.FindObjectsOfTypeAll<SettingsMainView>().Single(v => v.gameObject.activeSelf);
        CToggle stayReady = ToggleUnder(settings, "Stay ready between maps");
        // The current value is flipped, so the saved value must differ from the starting one
        // whichever it was.
        bool before = MPConfig.Instance.Lobby.StayReady;

        stayReady.Change(!before);
        // Dismissing the settings is what must write Config.json; the file is read right after,
        // without pumping a frame.
        CP_SDK.UI.ScreenSystem.Dismiss();

        string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(Environment.CurrentDirectory, "UserData", "BeatSaberPlus", "MultiplayerPlus", "Config.json"));
        Assert.Equal(!before, Newtonsoft.Json.Linq.JObject.Parse(saved)["Lobby"]["StayReady"].Value<bool>());
    }

    [Fact]
    public void TheScoreboardListsThePlayersOfTheRoom()
    {
        HostARoom();
        _server.JoinRoom(NetworkManager.RoomData.RoomCode, "Carol");
        // Found before Carol's join arrives; its list then grows to the host and Carol.
        CVVList scoreboard = Resources.FindObjectsOfTypeAll<MultiplayerPRoomScoreBoard>().Single().GetComponentInChildren<CVVList>(true);

        WaitFor(() => scoreboard.Items.Count == 2);

        Assert.Contains(scoreboard.Items, i => ((TextListItem)i).Text.Contains("Carol"));
        Assert.Contains(scoreboard.Items, i => ((TextListItem)i).Text.Contains(CP_SDK_BS.Game.UserPlatform.GetUserName()));
    }

    [Fact]
    public void TheHostTakesTheLevelAPlayerPickedFromTheirRow()
    {
        MultiplayerPRoomMainView roomView = HostARoom();
        uint carol = _server.JoinRoom(NetworkManager.RoomData.RoomCode, "Carol");
        WaitFor(() => NetworkManager.TryGetPlayer(carol, out _));
        // Carol's pick shows as the status text on her row; clicking that status makes the host
        // take her level and difficulty.
        _server.SelectLevel(carol, "CarolsSong", "Standard", (byte)BeatmapDifficulty.Hard);
        PlayerListCell carolsRow = null;
        WaitFor(() => (carolsRow = roomView.GetComponentsInChildren<PlayerListCell>(true).FirstOrDefault(c => ((PlayerListItem)c.ListItem).PlayerLUID == carol)) != null
            && carolsRow.Status.TextC.TMProUGUI.text.Contains("CarolsSong"));

        carolsRow.Status.Click();
        WaitFor(() => NetworkManager.RoomData.SelectedLevel.LevelID == "CarolsSong");

        Assert.Equal((byte)BeatmapDifficulty.Hard, NetworkManager.RoomData.SelectedLevel.Diff);
    }

    [Fact]
    public void QuickPlayFromTheMenuButtonEntersARoom()
    {
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Quick play");
        WaitForRoomView();

        // The player who quick plays into a new room is its host.
        Assert.Equal(NetworkManager.SelfPlayer.LUID, NetworkManager.RoomData.HostLUID);
    }

    /// <summary>The host picks a short level the game has in the level browser and starts it; a player who is given ("Carol") never loads it and keeps the room warming up.</summary>
    private MultiplayerPRoomMainView StartTheRoomSong(string holder, string levelFile = """{ "songName": "Room Song", "songLength": 2.0, "notes": [ { "time": 0.5, "player": "goodCut" }, { "time": 1.0, "player": "goodCut" } ] }""")
    {
        // The level carries its own level file parsed from JSON, by default a 2-second song with
        // two good cuts. It is added to the levels model so the game can load it, and Dispose
        // removes it.
        BeatmapCharacteristicSO standard = Resources.FindObjectsOfTypeAll<BeatmapCharacteristicSO>().First(c => c.serializedName == "Standard");
        BeatmapKey key = new BeatmapKey("RoomSong", standard, BeatmapDifficulty.Expert);
        BeatmapLevel level = new BeatmapLevel("RoomSong", "Room Song", key)
        {
            levelData = Newtonsoft.Json.JsonConvert.DeserializeObject<LevelFile>(levelFile)
        };
        BeatmapLevelsModel.Levels.Add(level);
        MultiplayerPRoomMainView roomView = HostARoom();
        // A holder who joins never loads the map, so the room stays warming up; with null the host
        // is alone and the song plays through.
        if (holder != null)
            _server.JoinRoom(NetworkManager.RoomData.RoomCode, holder);

        Click(roomView, "Select\nLevel");
        LevelSelectionNavigationController levelBrowser = (LevelSelectionNavigationController)MultiplayerPViewFlowCoordinator.Instance().topViewController;
        levelBrowser.SelectLevel(level, key);
        FrameLoop.Step();
        levelBrowser.PressActionButton();
        WaitFor(() => NetworkManager.RoomData.SelectedLevel.LevelID == "RoomSong");
        // Start is pressed but not awaited; each caller waits for what it checks.
        Click(roomView, "Start");
        return roomView;
    }

    [Fact]
    public void TheSwitcherTurnsTheRightScreenBetweenTheRoomsScoreboardAndTheSongsLeaderboard()
    {
        StartTheRoomSong("Carol");
        MultiplayerPRoomScoreBoard scoreboard = Resources.FindObjectsOfTypeAll<MultiplayerPRoomScoreBoard>().Single();
        PlatformLeaderboardViewController leaderboard = Resources.FindObjectsOfTypeAll<SoloFreePlayFlowCoordinator>().First()._platformLeaderboardViewController;
        CTextSegmentedControl tabs = Resources.FindObjectsOfTypeAll<LeaderboardSwitcher>().Single().GetComponentInChildren<CTextSegmentedControl>(true);
        // Both tabs and the leaderboard must be in place before switching.
        WaitFor(() => tabs.GetTextCount() == 2 && leaderboard.isInViewControllerHierarchy);

        // Tab 0 shows the room's scoreboard and tab 1 the song's leaderboard, which takes the
        // scoreboard's place.
        tabs.SetActiveText(0);
        Assert.True(scoreboard.isInViewControllerHierarchy);
        tabs.SetActiveText(1);

        Assert.True(leaderboard.isInViewControllerHierarchy);
        Assert.False(scoreboard.isInViewControllerHierarchy);
    }

    [Fact]
    public void StartingTheSongSoundsTheGongAndCountsDownToTheWarmUpsDeadlineUntilTheHostCancels()
    {
        MultiplayerPRoomMainView roomView = StartTheRoomSong("Carol");
        Canvas canvas = CountdownOverlay.Instance.GetComponent<Canvas>();
        TMPro.TextMeshProUGUI digits = CountdownOverlay.Instance.GetComponentInChildren<CText>(true).TMProUGUI;
        // Waits for the countdown canvas to show digits, reads the first value, then waits for a
        // lower one to prove it counts down.
        WaitFor(() => canvas.enabled && digits.text != "");
        int first = int.Parse(digits.text);
        WaitFor(() => int.Parse(digits.text) < first);

        Click(roomView, "Cancel");
        WaitFor(() => !canvas.enabled);

        // The first value shown must be between 9 and 12 seconds before the warm-up deadline.
        Assert.InRange(first, 9, 12);
        // The gong plays as a one-shot at 0.8 volume.
        Assert.Equal(0.8f, CountdownOverlay.Instance.GetComponent<AudioSource>().oneShotVolume);
        Assert.Equal(ERoomState.SelectingSong, NetworkManager.RoomData.State);
    }

    [Fact]
    public void TheWarmingUpSongsDetailsShowAboveTheRoom()
    {
        StartTheRoomSong("Carol");
        LevelInfos details = null;
        WaitFor(() => (details = Resources.FindObjectsOfTypeAll<LevelInfos>().SingleOrDefault()) != null && details.gameObject.activeInHierarchy);

        Assert.Equal("Room Song\nStandard Expert", details.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text);
    }

    [Fact]
    public void AfterTheSharedSongItsResultsShowAndContinueGoesBackToTheRoom()
    {
        StartTheRoomSong(null);
        // Fifteen seconds, since the song has to play to its end first.
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is ResultsViewController, 15);
        ResultsViewController results = (ResultsViewController)MultiplayerPViewFlowCoordinator.Instance().topViewController;

        // The key is rebuilt to look up the level's stats in the player's data.
        BeatmapKey key = new BeatmapKey("RoomSong", Resources.FindObjectsOfTypeAll<BeatmapCharacteristicSO>().First(c => c.serializedName == "Standard"), BeatmapDifficulty.Expert);

        // Results of a shared song hide the restart button.
        Assert.False(results._restartButton.gameObject.activeSelf);
        Assert.Contains("results screen: Level Cleared", _host.Output);
        // A cleared run with good cuts goes into the player's stats as the level's high score.
        Assert.True(Resources.FindObjectsOfTypeAll<PlayerDataModel>().First().playerData.GetOrCreatePlayerLevelStatsData(ref key).highScore > 0);
        results._continueButton.Press();
        Assert.IsType<MultiplayerPRoomMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    [Fact]
    public void APlayerWhoFailsTheSharedSongIsShownFailedWithTheirAccuracyOnTheScoreboard()
    {
        // Three good cuts in the first 0.7 s, then four misses from 1.0 s on, in a 4-second song,
        // which this test expects to end failed.
        StartTheRoomSong(null, """{ "songName": "Room Song", "songLength": 4.0, "notes": [ { "time": 0.3, "player": "goodCut" }, { "time": 0.5, "player": "goodCut" }, { "time": 0.7, "player": "goodCut" }, { "time": 1.0, "player": "miss" }, { "time": 1.2, "player": "miss" }, { "time": 1.4, "player": "miss" }, { "time": 1.6, "player": "miss" } ] }""");
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is ResultsViewController, 15);
        ((ResultsViewController)MultiplayerPViewFlowCoordinator.Instance().topViewController)._continueButton.Press();
        CVVList scoreboard = Resources.FindObjectsOfTypeAll<MultiplayerPRoomScoreBoard>().Single().GetComponentInChildren<CVVList>(true);
        string row = null;
        // Waits both for the own player to be Failed and for the single scoreboard row to say
        // FAILED; the row text is kept for the last check.
        WaitFor(() => NetworkManager.SelfPlayer.Failed && (row = scoreboard.Items.Cast<TextListItem>().SingleOrDefault()?.Text)?.Contains("FAILED") == true);

        Assert.InRange(NetworkManager.SelfPlayer.Accuracy, 0.1f, 0.9f);
        // The row shows the accuracy in an orange color tag as a percent with up to two decimals:
        // 0.4286 becomes "42.86%" and 0.5 becomes "50%".
        Assert.Contains($"<color=#f3945b>{NetworkManager.SelfPlayer.Accuracy * 100f:#,0.##}%", row);
    }
}
