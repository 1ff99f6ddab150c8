/*
 * Drives the multiplayer module's network manager, menu screens and chat commands against a local
 * GameServer, and checks what the module sends outside the game: the overlay WebSocket feed, the
 * room-code text file, chat replies and live-channel publishing. It also covers avatar placement
 * and the timing, modifiers and scoring of a shared song. Each test gets a fresh server, created
 * with port 0 and read back through Port, and a fresh host run. The constructor points the
 * module's config at that port and registers a chat service; Dispose undoes both, backs out of the
 * screens, closes the connection and waits until the server counts no clients. Nothing advances by
 * itself, so every wait on game or network state goes through WaitFor, which pumps the frame loop
 * while polling.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using BeatSaberMarkupLanguage.MenuButtons;
using BeatSaberPlus_Multiplayer;
using BeatSaberPlus_Multiplayer.Components;
using BeatSaberPlus_Multiplayer.Managers;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.UI;
using CP_SDK.UI.Components;
using BeatSaberPlus_Multiplayer.Network.Types;
using CP_SDK.Chat;
using CP_SDK_BS.Game;
using MultiplayerServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The shared match's side jobs (overlay feed, room code file, chat commands), against the game-server stand-in.</summary>
public sealed class MultiplayerMatchTests : IDisposable
{
    /// <summary>
    /// Port 0 leaves the listening port to the server; the real one is read back from Port for both
    /// the config and SignIn's direct connect.
    /// </summary>
    private readonly GameServer _server = new GameServer(0);
    private readonly HostRun _host = new HostRun();
    /// <summary>
    /// Registered with the chat multiplexer in the constructor, so chat commands reach the module
    /// through it and every reply collects in its Sent list; the platform and channel given here
    /// are the pair the live-channel test expects on the own player.
    /// </summary>
    private readonly ChatService _chat = new ChatService("Twitch", "streamer");

    public MultiplayerMatchTests()
    {
        Service.Multiplexer.Services.Add(_chat);
        // Quick play and the other menu paths connect through these config values, not through
        // SignIn's explicit arguments, so both must aim at this test's server.
        MPConfig.Instance.Server.Host = "127.0.0.1";
        MPConfig.Instance.Server.Port = (ushort)_server.Port;
    }

    public void Dispose()
    {
        Service.Multiplexer.Services.Remove(_chat);
        // The stream-sync and shared-song tests change this delay through chat; resetting it here
        // keeps later tests from starting with a delay.
        Constants.StreamSyncLatency = 0;
        // Leaves the room and the screen, as the back button does.
        if (MultiplayerPViewFlowCoordinator.Instance().isActivated)
        {
            MultiplayerPViewFlowCoordinator.Instance().SwitchToInitialView();
            MultiplayerPViewFlowCoordinator.Instance().Dismiss();
        }
        // The screen is dismissed first, then the connection closed; waiting for zero connections
        // makes sure the client is gone before the server is disposed.
        NetworkManager.Close();
        WaitFor(() => _server.ConnectedCount == 0);
        _host.Dispose();
        _server.Dispose();
    }

    /// <summary>
    /// Checks the condition before each frame, so a condition already true returns without
    /// stepping. Otherwise it steps the frame loop once and sleeps 5 ms per try, letting scheduled
    /// game work and network callbacks run on this thread. After the timeout the assertion fails
    /// with the network status, room state and own player state in its message.
    /// </summary>
    private static void WaitFor(Func<bool> condition, int seconds = 10)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out at " + NetworkManager.Status + " " + NetworkManager.RoomData?.State + " " + NetworkManager.SelfPlayer?.State);
            FrameLoop.Step();
            Thread.Sleep(5);
        }
    }

    private void SignIn()
    {
        // Connects with explicit arguments rather than through a screen, so no multiplayer view is
        // needed.
        NetworkManager.ConnectToServer("127.0.0.1", (ushort)_server.Port);
        // A multiplayer screen left open by an earlier test signs in by itself once connected.
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Connected || NetworkManager.Status == ENetworkStatus.Authing || NetworkManager.Status == ENetworkStatus.Authed);
        // Auth is asked only when nothing started it already, so it is never requested twice.
        if (NetworkManager.Status == ENetworkStatus.Connected)
            NetworkManager.Auth();
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Authed);
    }

    private void CreateRoom()
    {
        SignIn();
        // Relies on the Authed state SignIn reaches; the room is confirmed by the status alone, so
        // no room screen is opened.
        NetworkManager.MenuCreateRoomRequest(ERoomType.Normal);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.InRoom);
    }

    /// <summary>The Multiplayer+ menu button, then quick play, which the server answers with a new room.</summary>
    private static void QuickPlayFromTheMenu()
    {
        // The menu button is clicked only after the license check reports ready.
        WaitFor(() => ModLicense.IsReady);
        // Matched on the button's exact rich-text label, color and bold tags included.
        MenuButtons.instance.Click("<color=#fafacd><b>Multiplayer+");
        // IsType both checks and casts, and runs right after the click with no frame pumped, so
        // the main view must already be on top of the flow.
        MultiplayerPMainView mainView = Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
        mainView.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "Quick play").Click();
        // The server answers quick play with a room; the wait ends on the room view, which is only
        // shown once the player is in it.
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is MultiplayerPRoomMainView);
    }

    private string Ask(ChatUser viewer, string message)
    {
        // Earlier replies are cleared so that Single below sees only the answer to this message.
        _chat.Sent.Clear();
        _chat.Receive(viewer, message);
        // Fails when the command answers twice or not at all; otherwise returns the one reply.
        return Assert.Single(_chat.Sent);
    }

    /// <summary>
    /// Rights come only from these flags: the moderator and broadcaster have one each, the viewer
    /// has neither.
    /// </summary>
    private static readonly ChatUser Moderator = new ChatUser { DisplayName = "mod", IsModerator = true };
    private static readonly ChatUser Viewer = new ChatUser { DisplayName = "viewer" };
    private static readonly ChatUser Broadcaster = new ChatUser { DisplayName = "streamer", IsBroadcaster = true };

    /// <summary>A stream overlay connects to the feed; what it receives is collected as JSON.</summary>
    private static (IDisposable, BlockingCollection<JObject>) ConnectOverlay()
    {
        // The package's own client raises a message that arrives while it opens through BeginInvoke, which this
        // runtime lacks; the overlay here is the runtime's client.
        ClientWebSocket overlay = null;
        // Each try builds a new client, because a ClientWebSocket whose connect failed cannot
        // connect again. A refused connect surfaces from Wait as an AggregateException, and the
        // loop retries until WaitFor's ten seconds run out.
        WaitFor(() =>
        {
            // The feed's server starts on its own thread: an overlay retries until it answers.
            overlay = new ClientWebSocket();
            try
            {
                overlay.ConnectAsync(new Uri("ws://127.0.0.1:2948/socket"), CancellationToken.None).Wait();
                return true;
            }
            catch (AggregateException)
            {
                return false;
            }
        });
        BlockingCollection<JObject> received = new BlockingCollection<JObject>();
        // Receives on a pool thread so that messages pile up in the collection while the test
        // thread pumps frames; the task is discarded, and its loop ends once the socket leaves the
        // Open state.
        _ = Task.Run(async () =>
        {
            byte[] buffer = new byte[4096];
            // One message may come in several parts of up to 4096 bytes each. Parts are appended
            // here until EndOfMessage, then the whole text is parsed and the stream is emptied for
            // the next message.
            MemoryStream message = new MemoryStream();
            while (overlay.State == WebSocketState.Open)
            {
                WebSocketReceiveResult part = await overlay.ReceiveAsync(buffer, CancellationToken.None);
                message.Write(buffer, 0, part.Count);
                if (part.EndOfMessage && part.MessageType == WebSocketMessageType.Text)
                {
                    received.Add(JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
                    message.SetLength(0);
                }
            }
        });
        // The caller disposes the client, which ends the receive loop.
        return (overlay, received);
    }

    [Fact]
    public void AnOverlayOnTheFeedSeesTheHandshakeThenTheRoom()
    {
        (IDisposable overlay, BlockingCollection<JObject> received) = ConnectOverlay();
        using IDisposable closing = overlay;
        // Takes and drops every queued message of another type until one of the asked type comes.
        // An event asked for after it has already gone by is never found, so the calls below
        // follow the feed's order.
        JObject Next(string type)
        {
            JObject message = null;
            WaitFor(() => received.TryTake(out message) && (string)message["_type"] == type);
            return message;
        }

        JObject handshake = Next("handshake");
        // Events queued for an overlay of an earlier session that left before they went out come first: let them pass.
        Thread.Sleep(300);
        // Empties the queue without waiting, so only events caused from here on are read.
        while (received.TryTake(out _))
        {
        }
        CreateRoom();
        Next("roomJoined");
        JObject player = Next("playerJoined");
        JObject state = Next("roomState");
        // Closing the connection is what the feed is expected to report as roomLeaved.
        NetworkManager.Close();
        Next("roomLeaved");

        // The handshake carries protocol version 1 and the local user ID; the playerJoined event
        // carries the own user name.
        Assert.Equal(1, (int)handshake["ProtocolVersion"]);
        Assert.Equal(UserPlatform.GetUserID(), (string)handshake["LocalUserID"]);
        Assert.Equal(UserPlatform.GetUserName(), (string)player["PlayerJoined"]["UserName"]);
        Assert.Equal("SelectingSong", (string)state["RoomState"]);
    }

    [Fact]
    public void AModeratorAsksTheRoomCodeInChat()
    {
        CreateRoom();

        // The reply is the account name, "! ", the asker's mention, then the code the server
        // assigned, read back from the room data.
        Assert.Equal($"streamer: ! @mod current room code {NetworkManager.RoomData.RoomCode}!", Ask(Moderator, "!room"));
    }

    [Fact]
    public void TheRoomCommandAnswersOnlyThoseWithPowerAndKeepsAPrivateRoomsCode()
    {
        // Asked before any room is joined, so the command reports that there is none.
        Assert.Equal("streamer: ! @mod not in room currently!", Ask(Moderator, "!room"));
        // The second argument true opens a private room, as the "private" reply below shows.
        string code = _server.OpenRoom("Alice", true);
        SignIn();
        NetworkManager.MenuJoinRoomRequest(code);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.InRoom);

        // Only the viewer is refused; the moderator gets an answer that withholds the private
        // code.
        Assert.Equal("streamer: ! @viewer You have no power here!", Ask(Viewer, "!room"));
        Assert.Equal("streamer: ! @mod current room is private!", Ask(Moderator, "!room"));
        _chat.Sent.Clear();
        // The same command sent from a temporary channel gets no reply at all.
        _chat.JoinTempChannel("MP+", "alice", "Alice", false);
        _chat.Receive(Moderator, "!room", "alice");
        Assert.Empty(_chat.Sent);
    }

    [Fact]
    public void TheStreamSyncCommandTakesOneNumberFromTheBroadcasterOrAModerator()
    {
        // The viewer is refused even with valid syntax. The command takes exactly one integer: a
        // unit after the number or a word in its place fails the syntax check.
        Assert.Equal("streamer: ! @viewer You have no power here!", Ask(Viewer, "!mplus_set_streamsync 250"));
        Assert.Equal("streamer: ! @streamer Invalid syntax!", Ask(Broadcaster, "!mplus_set_streamsync 250 ms"));
        Assert.Equal("streamer: ! @mod Invalid syntax!", Ask(Moderator, "!mplus_set_streamsync soon"));
        Assert.Equal("streamer: ! @mod stream sync latency set to 250ms!", Ask(Moderator, "!mplus_set_streamsync 250"));
        // Sets the latency back to 0 at once; Dispose resets it as well.
        Ask(Moderator, "!mplus_set_streamsync 0");
    }

    [Fact]
    public void GoingLiveInARoomPublishesTheChannelToTheRoom()
    {
        CreateRoom();

        // Going live after joining must put the (platform, channel) pair on the own player's live
        // channels in the room.
        _chat.SetLive(true);
        WaitFor(() => NetworkManager.SelfPlayer.LiveChannels.Contains(("Twitch", "streamer")));
    }

    [Fact]
    public void TheRoomCodeIsWrittenForStreamOverlaysAndClearedWhenTheConnectionEnds()
    {
        // The file sits under the working directory's UserData folder. Read gives null while the
        // file is missing and the trimmed text otherwise, so a cleared file reads as "", not null.
        string file = Path.Combine(Directory.GetCurrentDirectory(), "UserData", "BeatSaberPlus", "MultiplayerPlus", "RoomCode.txt");
        string Read() => File.Exists(file) ? File.ReadAllText(file).Trim() : null;

        QuickPlayFromTheMenu();
        // Quick play goes through the menu, which is what writes the file; a room made through
        // NetworkManager alone is not used here.
        WaitFor(() => Read() == "Current room code " + NetworkManager.RoomData.RoomCode);
        NetworkManager.Close();
        // Ending the connection empties the file but keeps it, so the wait is for "" rather than
        // for null.
        WaitFor(() => Read() == "");
    }

    /// <summary>
    /// Custom levels are named "custom_level_" followed by this 40-character hash; it names the one
    /// file the maps folder serves.
    /// </summary>
    private const string MapHash = "0123456789ABCDEF0123456789ABCDEF01234567";

    /// <summary>The map service's folder holds one map, the host's shipped level; the game has no custom level yet.</summary>
    private static void ServeOneMap()
    {
        // The folder lives in the temp path and persists across tests; Copy overwrites, so
        // repeated calls leave the same file.
        string folder = Path.Combine(Path.GetTempPath(), "w013-maps");
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "level.json"), Path.Combine(folder, MapHash + ".json"), true);
        // Pointing the maps client at this folder makes a fetch of the hash resolve to the copied
        // level.json.
        CP_SDK_BS.Game.BeatMaps.BeatMapsClient.MapsFolder = folder;
        // Installed custom levels are deleted from disk and dropped from the levels model, so the
        // map has to be fetched rather than found.
        string installed = Path.Combine(Directory.GetCurrentDirectory(), "Beat Saber_Data", "CustomLevels");
        if (Directory.Exists(installed))
            Directory.Delete(installed, true);
        BeatmapLevelsModel.Levels.RemoveAll(l => l.levelID.StartsWith("custom_level_"));
    }

    [Fact]
    public void TheHostStartsASharedSongThatIsFetchedStartedTogetherAfterTheStreamDelayWithTheRoomsModifiersAndScoredLive()
    {
        ServeOneMap();
        (IDisposable overlay, BlockingCollection<JObject> received) = ConnectOverlay();
        using IDisposable closing = overlay;
        QuickPlayFromTheMenu();
        MultiplayerPRoomMainView roomView = (MultiplayerPRoomMainView)MultiplayerPViewFlowCoordinator.Instance().topViewController;
        // The level ID is the prefix plus MapHash, so the room selects the map served above.
        NetworkManager.RoomPlayerSelect("custom_level_" + MapHash, "Standard", BeatmapDifficulty.Expert);
        WaitFor(() => NetworkManager.RoomData.SelectedLevel.LevelID == "custom_level_" + MapHash);
        // A 1.2 speed multiplier; the room stores it as the Faster song-speed value, which the
        // next wait reads.
        UnityEngine.Object.FindObjectOfType<GameplayModifiersPanelController>().Change(new GameplayModifiers(1.2f));
        WaitFor(() => NetworkManager.RoomData.Modifiers.songSpeed == (int)GameplayModifiers.SongSpeed.Faster);

        // A 500 ms stream delay, which later shows up in the start time.
        Ask(Broadcaster, "!mplus_set_streamsync 500");
        roomView.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "Start").Click();
        WaitFor(() => NetworkManager.RoomData.State == ERoomState.Playing);
        WaitFor(() => CP_SDK.ChatPlexSDK.ActiveGenericScene == CP_SDK.EGenericScene.Playing);
        // Both are filled once through ??=, so the first map start and the first resume are kept
        // even though the conditions run on every poll.
        DateTime? startTime = null, resumedAt = null;
        UnityEngine.Object.FindObjectOfType<PauseController>().didResumeEvent += () => resumedAt ??= DateTime.Now;
        WaitFor(() => (startTime ??= GameplayManager.Instance.MapStartTime) != null && resumedAt != null, 10);
        // The room gets the live score, and the rank shown above the song reads "1/1".
        WaitFor(() => NetworkManager.SelfPlayer.HitCount >= 1);
        WaitFor(() => GameObject.Find("[UI.Overlays.BigRankOverlay]")?.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.StartsWith("<line-height=30%>1<alpha=#88>/1") == true);
        Assert.Equal(CP_SDK.EGenericScene.Playing, CP_SDK.ChatPlexSDK.ActiveGenericScene);
        WaitFor(() => CP_SDK.ChatPlexSDK.ActiveGenericScene == CP_SDK.EGenericScene.Menu, 10);
        WaitFor(() => NetworkManager.SelfPlayer.HitCount == 6);

        // The server's start time, 2 s for loading, and the stream's 500 ms delay.
        DateTime serverStart = CP_SDK.Misc.Time.FromUnixTimeMS(NetworkManager.RoomData.StateTime.Raw());
        Assert.InRange((startTime.Value - serverStart).TotalMilliseconds, 2500, 2700);
        // The game resumes within one second of the map start, and the host output records exactly
        // one pause.
        Assert.InRange(resumedAt.Value, startTime.Value, startTime.Value.AddSeconds(1));
        Assert.Single(_host.Output.Split('\n'), line => line.StartsWith("[Game] paused at"));
        // The host's output shows that the 1.20 speed modifier reached the game.
        Assert.Contains("plays at song speed 1.20", _host.Output);
        // The overlay saw the room play and the final score.
        WaitFor(() => received.Any(e => (string)e["_type"] == "roomState" && (string)e["RoomState"] == "Playing")
            && received.Any(e => (string)e["_type"] == "score" && (uint)e["Score"]["Score"] == NetworkManager.SelfPlayer.Score && (int)e["Score"]["MissCount"] == 2));
        Assert.Equal(2, NetworkManager.SelfPlayer.MissCount);
        Assert.True(NetworkManager.SelfPlayer.Score > 0);
    }

    [Fact]
    public void AnotherPlayersAvatarStandsInTheLobbyWithANameTagAndFollowsTheirHead()
    {
        // Opened public (false), so quick play is expected to place the player in Alice's room.
        string code = _server.OpenRoom("Alice", false);
        QuickPlayFromTheMenu();

        RemotePlayerAvatarController alice = null;
        WaitFor(() => (alice = Resources.FindObjectsOfTypeAll<RemotePlayerAvatarController>().FirstOrDefault()) != null);
        _server.MoveHead(code, "Alice", 1.7f);
        // Waits until the head height sent for Alice reaches the avatar's Head child.
        WaitFor(() => alice.transform.Find("Head").localPosition.y == 1.7f);

        Assert.Contains("Alice", alice.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.NotEqual(UnityEngine.Vector3.zero, alice.transform.position);
    }

    [Fact]
    public void DuringTheSharedSongAnotherPlayersAvatarStandsInTheArenaBesideThePlayer()
    {
        ServeOneMap();
        // An earlier room's avatars fade out for a second before they go.
        WaitFor(() => !Resources.FindObjectsOfTypeAll<RemotePlayerAvatarController>().Any());
        QuickPlayFromTheMenu();
        MultiplayerPRoomMainView roomView = (MultiplayerPRoomMainView)MultiplayerPViewFlowCoordinator.Instance().topViewController;
        string code = NetworkManager.RoomData.RoomCode;
        // JoinRoom returns Alice's LUID, which picks her avatar out of all avatar controllers.
        uint aliceLUID = _server.JoinRoom(code, "Alice");
        RemotePlayerAvatarController alice = null;
        WaitFor(() => (alice = Resources.FindObjectsOfTypeAll<RemotePlayerAvatarController>().FirstOrDefault(a => a.PlayerLUID == aliceLUID)) != null);
        NetworkManager.RoomPlayerSelect("custom_level_" + MapHash, "Standard", BeatmapDifficulty.Expert);
        WaitFor(() => NetworkManager.RoomData.SelectedLevel.LevelID == "custom_level_" + MapHash);

        roomView.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "Start").Click();
        // After Start the room stays warming up until Alice also reports the map ready.
        WaitFor(() => NetworkManager.RoomData.State == ERoomState.WarmingUp);
        _server.MapReady(code, "Alice");
        WaitFor(() => CP_SDK.ChatPlexSDK.ActiveGenericScene == CP_SDK.EGenericScene.Playing);

        // The first other player stands in the middle-left column, 12 ahead, facing the player.
        WaitFor(() => alice.gameObject.activeInHierarchy && alice.transform.position.z == 12f);
        Assert.Equal(-6.736f, alice.transform.position.x, 3);
        Assert.Equal(0f, alice.transform.position.y, 3);
        WaitFor(() => CP_SDK.ChatPlexSDK.ActiveGenericScene == CP_SDK.EGenericScene.Menu, 10);
    }

    [Fact]
    public void TheLobbyCircleShowsThePlayersNearestNeighboursOnBothSides()
    {
        // An earlier room's avatars fade out for a second before they go.
        WaitFor(() => !Resources.FindObjectsOfTypeAll<RemotePlayerAvatarController>().Any());
        // Two slots in the lobby circle; finally sets 50 back even when an assertion fails.
        MPConfig.Instance.Avatar.AmountToDisplay = 2;
        try
        {
            // The room lists its players by user ID, so the player ("<user>@<machine>") comes after Alice, Bob and Carol:
            // around the circle Carol is on one side and Alice, the first, on the other; Bob sits across.
            string code = _server.OpenRoom("Alice", false);
            _server.JoinRoom(code, "Bob");
            _server.JoinRoom(code, "Carol");
            QuickPlayFromTheMenu();
            // Maps an avatar to a user name through the room's players; an unknown LUID gives
            // null, so the avatar of a player no longer in the room matches no name.
            string NameOf(RemotePlayerAvatarController avatar) => NetworkManager.TryGetPlayer(avatar.PlayerLUID, out var player) ? player.UserName : null;
            RemotePlayerAvatarController Avatar(string name) => Resources.FindObjectsOfTypeAll<RemotePlayerAvatarController>().FirstOrDefault(a => NameOf(a) == name);
            WaitFor(() => Avatar("Alice") != null && Avatar("Carol") != null);

            // With two slots, Bob, across the circle, is the one left without an avatar.
            Assert.Null(Avatar("Bob"));
        }
        finally
        {
            MPConfig.Instance.Avatar.AmountToDisplay = 50;
        }
    }

    [Fact]
    public void ASharedSongTheMapServiceLacksOrThatNeedsAMissingModIsReportedToTheRoom()
    {
        ServeOneMap();
        string folder = CP_SDK_BS.Game.BeatMaps.BeatMapsClient.MapsFolder;
        string needsMod = "FEDCBA9876543210FEDCBA9876543210FEDCBA98";
        // A level file listing a required mod, which the start below expects to end in
        // MissingMods.
        File.WriteAllText(Path.Combine(folder, needsMod + ".json"), """{ "songName": "Noodles", "songLength": 3.0, "difficulty": "Hard", "requirements": [ "Noodle Extensions" ] }""");
        QuickPlayFromTheMenu();
        MultiplayerPRoomMainView roomView = (MultiplayerPRoomMainView)MultiplayerPViewFlowCoordinator.Instance().topViewController;
        // Selects the hash at Hard, presses Start and waits for the own player state the failure
        // should set. It then unreadies so the room falls back to SelectingSong and the next call
        // can start again.
        void StartWith(string hash, EPlayerState expected)
        {
            NetworkManager.RoomPlayerSelect("custom_level_" + hash, "Standard", BeatmapDifficulty.Hard);
            WaitFor(() => NetworkManager.RoomData.SelectedLevel.LevelID == "custom_level_" + hash);
            roomView.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "Start").Click();
            WaitFor(() => NetworkManager.SelfPlayer.State == expected);
            NetworkManager.RoomPlayerSetReady(false);
            WaitFor(() => NetworkManager.RoomData.State == ERoomState.SelectingSong);
        }

        // A hash with no file written to the maps folder by this test, so its fetch is expected to
        // fail.
        StartWith("00000000000000000000000000000000DEADBEEF", EPlayerState.DownloadingError);
        StartWith(needsMod, EPlayerState.MissingMods);
    }

    [Fact]
    public void TheLobbyClearsTheMenuEnvironmentAndShrinksTheScreensUntilTheRoomIsLeft()
    {
        // The screens' scale is read before entering the lobby, to compare with after leaving.
        Transform screens = UnityEngine.Object.FindObjectOfType<HMUI.ScreenSystem>().transform;
        UnityEngine.Vector3 scale = screens.localScale;

        QuickPlayFromTheMenu();
        // Checked while in the lobby: the menu environment's notes are gone.
        bool notesShown = GameObject.Find("MenuEnvironmentCore/DefaultMenuEnvironment/Notes") != null;
        UnityEngine.Vector3 lobbyScale = screens.localScale;
        NetworkManager.Close();
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is MultiplayerPMainView);

        Assert.False(notesShown);
        // The lobby scales the screens to 0.85; leaving restores the first scale and the notes.
        Assert.Equal(0.85f, lobbyScale.x, 3);
        Assert.NotNull(GameObject.Find("MenuEnvironmentCore/DefaultMenuEnvironment/Notes"));
        Assert.Equal(scale, screens.localScale);
    }

    [Fact]
    public void JoiningALiveHostsRoomJoinsTheirStreamChat()
    {
        string code = _server.OpenRoom("Alice", false);
        // Alice is live on a channel before the player joins, so joining alone must join that chat
        // as a temporary channel.
        _server.GoLive(code, "Alice", "Twitch", "alice_tv");

        QuickPlayFromTheMenu();

        Assert.Contains("alice_tv", _chat.TempChannels);
    }

    [Fact]
    public void AKickedPlayerIsToldWhyBackAtTheMultiplayerMenu()
    {
        string code = _server.OpenRoom("Alice", false);
        QuickPlayFromTheMenu();

        // The kick names the player by user name; it lands the player back on the main view with a
        // message and no room data.
        _server.HostKicks(code, UserPlatform.GetUserName());
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is MultiplayerPMainView);
        MultiplayerPMainView mainView = (MultiplayerPMainView)MultiplayerPViewFlowCoordinator.Instance().topViewController;

        Assert.Equal("Kicked: Kicked by the host", mainView.ModalHost.ShownModal<CP_SDK.UI.Modals.Message>().Text);
        Assert.Null(NetworkManager.RoomData);
    }

    [Fact]
    public void TheRoomsTitleHidesItsCodeUntilTheEyeIsClicked()
    {
        QuickPlayFromTheMenu();
        MultiplayerPViewFlowCoordinator flow = MultiplayerPViewFlowCoordinator.Instance();
        // The title is read before the eye is clicked, while the code is still masked.
        string hidden = flow.title;

        // The eye button on the room-code overlay reveals the code in the flow's title.
        Resources.FindObjectsOfTypeAll<BeatSaberPlus_Multiplayer.UI.Overlays.RoomCodeOverlay>().Single().GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "👁").Click();

        Assert.Contains("PUBLIC <color=green><b>*****</b>", hidden);
        Assert.Contains($"<b>{NetworkManager.RoomData.RoomCode}</b>", flow.title);
    }
}
