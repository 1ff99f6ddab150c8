using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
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

    public void Dispose()
    {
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

    private void CreateRoom()
    {
        NetworkManager.ConnectToServer("127.0.0.1", (ushort)_server.Port);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Connected);
        NetworkManager.Auth();
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Authed);
        NetworkManager.MenuCreateRoomRequest(ERoomType.Normal);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.InRoom);
    }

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
}
