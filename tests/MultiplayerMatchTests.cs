using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BeatSaberMarkupLanguage.MenuButtons;
using BeatSaberPlus_Multiplayer;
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
    private readonly GameServer _server = new GameServer(0);
    private readonly HostRun _host = new HostRun();
    private readonly ChatService _chat = new ChatService("Twitch", "streamer");

    public MultiplayerMatchTests()
    {
        Service.Multiplexer.Services.Add(_chat);
        MPConfig.Instance.Server.Host = "127.0.0.1";
        MPConfig.Instance.Server.Port = (ushort)_server.Port;
    }

    public void Dispose()
    {
        Service.Multiplexer.Services.Remove(_chat);
        NetworkManager.Close();
        WaitFor(() => _server.ConnectedCount == 0);
        _host.Dispose();
        _server.Dispose();
    }

    private static void WaitFor(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "timed out at " + NetworkManager.Status);
            FrameLoop.Step();
            Thread.Sleep(5);
        }
    }

    private void SignIn()
    {
        NetworkManager.ConnectToServer("127.0.0.1", (ushort)_server.Port);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Connected);
        NetworkManager.Auth();
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Authed);
    }

    private void CreateRoom()
    {
        SignIn();
        NetworkManager.MenuCreateRoomRequest(ERoomType.Normal);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.InRoom);
    }

    /// <summary>The Multiplayer+ menu button, then quick play, which the server answers with a new room.</summary>
    private static void QuickPlayFromTheMenu()
    {
        WaitFor(() => ModLicense.IsReady);
        MenuButtons.instance.Click("<color=#fafacd><b>Multiplayer+");
        MultiplayerPMainView mainView = Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
        mainView.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == "Quick play").Click();
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is MultiplayerPRoomMainView);
    }

    private string Ask(ChatUser viewer, string message)
    {
        _chat.Sent.Clear();
        _chat.Receive(viewer, message);
        return Assert.Single(_chat.Sent);
    }

    private static readonly ChatUser Moderator = new ChatUser { DisplayName = "mod", IsModerator = true };
    private static readonly ChatUser Viewer = new ChatUser { DisplayName = "viewer" };
    private static readonly ChatUser Broadcaster = new ChatUser { DisplayName = "streamer", IsBroadcaster = true };

    [Fact]
    public void AnOverlayOnTheFeedSeesTheHandshakeThenTheRoom()
    {
        BlockingCollection<JObject> received = new BlockingCollection<JObject>();
        WebSocketSharp.WebSocket overlay = null;
        WaitFor(() =>
        {
            // The feed's server starts on its own thread: an overlay retries until it answers.
            overlay = new WebSocketSharp.WebSocket("ws://127.0.0.1:2948/socket");
            overlay.OnMessage += (_, message) => received.Add(JObject.Parse(message.Data));
            overlay.Connect();
            return overlay.ReadyState == WebSocketSharp.WebSocketState.Open;
        });
        using IDisposable closing = overlay;
        JObject Next(string type)
        {
            JObject message = null;
            WaitFor(() => received.TryTake(out message) && (string)message["_type"] == type);
            return message;
        }

        JObject handshake = Next("handshake");
        CreateRoom();
        Next("roomJoined");
        JObject player = Next("playerJoined");
        JObject state = Next("roomState");
        NetworkManager.Close();
        Next("roomLeaved");

        Assert.Equal(1, (int)handshake["ProtocolVersion"]);
        Assert.Equal(UserPlatform.GetUserID(), (string)handshake["LocalUserID"]);
        Assert.Equal(UserPlatform.GetUserName(), (string)player["PlayerJoined"]["UserName"]);
        Assert.Equal("SelectingSong", (string)state["RoomState"]);
    }

    [Fact]
    public void AModeratorAsksTheRoomCodeInChat()
    {
        CreateRoom();

        Assert.Equal($"streamer: ! @mod current room code {NetworkManager.RoomData.RoomCode}!", Ask(Moderator, "!room"));
    }

    [Fact]
    public void TheRoomCommandAnswersOnlyThoseWithPowerAndKeepsAPrivateRoomsCode()
    {
        Assert.Equal("streamer: ! @mod not in room currently!", Ask(Moderator, "!room"));
        string code = _server.OpenRoom("Alice", true);
        SignIn();
        NetworkManager.MenuJoinRoomRequest(code);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.InRoom);

        Assert.Equal("streamer: ! @viewer You have no power here!", Ask(Viewer, "!room"));
        Assert.Equal("streamer: ! @mod current room is private!", Ask(Moderator, "!room"));
        _chat.Sent.Clear();
        _chat.JoinTempChannel("MP+", "alice", "Alice", false);
        _chat.Receive(Moderator, "!room", "alice");
        Assert.Empty(_chat.Sent);
    }

    [Fact]
    public void TheStreamSyncCommandTakesOneNumberFromTheBroadcasterOrAModerator()
    {
        Assert.Equal("streamer: ! @viewer You have no power here!", Ask(Viewer, "!mplus_set_streamsync 250"));
        Assert.Equal("streamer: ! @streamer Invalid syntax!", Ask(Broadcaster, "!mplus_set_streamsync 250 ms"));
        Assert.Equal("streamer: ! @mod Invalid syntax!", Ask(Moderator, "!mplus_set_streamsync soon"));
        Assert.Equal("streamer: ! @mod stream sync latency set to 250ms!", Ask(Moderator, "!mplus_set_streamsync 250"));
        Ask(Moderator, "!mplus_set_streamsync 0");
    }

    [Fact]
    public void GoingLiveInARoomPublishesTheChannelToTheRoom()
    {
        CreateRoom();

        _chat.SetLive(true);
        WaitFor(() => NetworkManager.SelfPlayer.LiveChannels.Contains(("Twitch", "streamer")));
    }

    [Fact]
    public void TheRoomCodeIsWrittenForStreamOverlaysAndClearedOnLeaving()
    {
        string file = Path.Combine(Directory.GetCurrentDirectory(), "UserData", "BeatSaberPlus", "MultiplayerPlus", "RoomCode.txt");
        string Read() => File.Exists(file) ? File.ReadAllText(file).Trim() : null;

        QuickPlayFromTheMenu();
        WaitFor(() => Read() == "Current room code " + NetworkManager.RoomData.RoomCode);
        MultiplayerPViewFlowCoordinator.Instance().Dismiss();
        WaitFor(() => Read() == "");
    }
}
