using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BeatSaberMarkupLanguage.MenuButtons;
using BeatSaberPlus_Multiplayer;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using CP_SDK_BS.Game;
using MultiplayerServer;
using UnityEngine;
using Xunit;

/// <summary>The multiplayer mod's network side, through its own NetworkManager, against the game-server stand-in.</summary>
public sealed class MultiplayerTests : IDisposable
{
    /// <summary>
    /// The mod connects to _server.Port, not to the 0 passed here.
    /// </summary>
    private readonly GameServer _server = new GameServer(0);
    private readonly HostRun _host = new HostRun();

    public void Dispose()
    {
        // Closing first and waiting until the server counts no connections keeps the server from
        // being disposed under a live connection. WaitFor steps frames so the disconnect can be
        // processed.
        NetworkManager.Close();
        WaitFor(() => _server.ConnectedCount == 0);
        _host.Dispose();
        _server.Dispose();
    }

    /// <summary>Steps frames, which run what the network thread hands to the main thread, until the condition holds.</summary>
    private static void WaitFor(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            // Checked before each step, so a condition that never holds fails the test after about
            // five seconds instead of hanging it.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "timed out");
            FrameLoop.Step();
            // The short sleep leaves the network thread time to work between steps.
            Thread.Sleep(5);
        }
    }

    /// <summary>Sends the request and waits until the mod has told its listeners that it joined the room.</summary>
    private static void EnterRoom(Action request)
    {
        bool joined = false;
        Action onJoined = () => joined = true;
        // Subscribed before the request so a join reported on the first frame is not missed, and
        // removed afterwards so the static event keeps no handler from a finished test.
        NetworkManager.OnRoomJoined += onJoined;
        request();
        WaitFor(() => joined);
        NetworkManager.OnRoomJoined -= onJoined;
        Assert.Equal(ENetworkStatus.InRoom, NetworkManager.Status);
    }

    private void SignIn()
    {
        NetworkManager.ConnectToServer("127.0.0.1", (ushort)_server.Port);
        // A multiplayer screen left open by an earlier test signs in by itself once connected.
        WaitFor(() => NetworkManager.Status is ENetworkStatus.Connected or ENetworkStatus.Authing or ENetworkStatus.Authed);
        // Only a plain Connected status needs an explicit Auth. Authing or Authed means sign-in
        // has already started, so a second Auth is not sent.
        if (NetworkManager.Status == ENetworkStatus.Connected)
        {
            NetworkManager.Auth();
        }
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Authed);
    }

    [Fact]
    public void ThePluginStartsItsModuleAndChecksTheLicence()
    {
        WaitFor(() => ModLicense.IsReady);

        Assert.Null(ModLicense.Raw);
        Assert.NotNull(CP_SDK.ModuleBase<Multiplayer>.Instance);
        // The main-menu button's text includes its colour and bold markup.
        Assert.Contains("<color=#fafacd><b>Multiplayer+", MenuButtons.instance.buttons.Select(b => b.Text));
    }

    [Fact]
    public void SignsInToTheGameServer()
    {
        SignIn();

        // Signing in alone leaves the mod in no room.
        Assert.Null(NetworkManager.RoomData);
    }

    [Fact]
    public void ABannedPlayerIsToldWhy()
    {
        string banReason = null;
        Action<string> onBanned = reason => banReason = reason;
        NetworkManager.OnAuthBanned += onBanned;
        // The ban is registered before connecting, so the auth that follows is refused with this
        // reason.
        _server.Ban(UserPlatform.GetUserID(), "cheating");

        NetworkManager.ConnectToServer("127.0.0.1", (ushort)_server.Port);
        WaitFor(() => NetworkManager.Status == ENetworkStatus.Connected);
        NetworkManager.Auth();
        WaitFor(() => banReason != null);
        NetworkManager.OnAuthBanned -= onBanned;

        Assert.Equal("cheating", banReason);
        // A ban stops the status at Authing: it neither reaches Authed nor drops back to
        // Connected.
        Assert.Equal(ENetworkStatus.Authing, NetworkManager.Status);
    }

    [Fact]
    public void CreatesARoomAndHostsIt()
    {
        SignIn();

        EnterRoom(() => NetworkManager.MenuCreateRoomRequest(ERoomType.Tournament));

        Assert.Equal(ERoomType.Tournament, NetworkManager.RoomData.RoomType);
        Assert.Equal(NetworkManager.SelfPlayer.LUID, NetworkManager.RoomData.HostLUID);
        // Codes made by the server are five characters long.
        Assert.Equal(5, NetworkManager.RoomData.RoomCode.Length);
    }

    [Fact]
    public void JoinsAnotherPlayersRoomByItsCode()
    {
        string code = _server.OpenRoom("Alice", true);
        SignIn();

        EnterRoom(() => NetworkManager.MenuJoinRoomRequest(code));

        Assert.Equal(code, NetworkManager.RoomData.RoomCode);
        // Both lists are sorted because the order of room players is not asserted. The room holds
        // only its owner and the signed-in user.
        Assert.Equal(new[] { "Alice", UserPlatform.GetUserName() }.OrderBy(n => n), NetworkManager.RoomPlayersLUnsafe.Select(p => p.UserName).OrderBy(n => n));
        // Joining by code does not make the joiner the host.
        Assert.NotEqual(NetworkManager.SelfPlayer.LUID, NetworkManager.RoomData.HostLUID);
    }

    [Fact]
    public void AnUnknownCodeIsRefused()
    {
        string error = null;
        Action<string> onFailed = e => error = e;
        NetworkManager.OnRoomJoinFailed += onFailed;
        SignIn();

        NetworkManager.MenuJoinRoomRequest("NOPE1");
        WaitFor(() => error != null);
        NetworkManager.OnRoomJoinFailed -= onFailed;

        // The server's message reaches listeners word for word, and the failed join leaves the
        // status at Authed.
        Assert.Equal("Room not found!", error);
        Assert.Equal(ENetworkStatus.Authed, NetworkManager.Status);
    }

    [Fact]
    public void QuickPlayJoinsAnOpenPublicRoom()
    {
        // Only one room is opened with false. The assertions below show that quick play ends up in
        // that room and that the room has no Private flag.
        _server.OpenRoom("Alice", true);
        _server.OpenRoom("Bob", false);
        SignIn();

        EnterRoom(NetworkManager.MenuQuickPlayRequest);

        Assert.Contains("Bob", NetworkManager.RoomPlayersLUnsafe.Select(p => p.UserName));
        Assert.Equal(ERoomFlag.None, NetworkManager.RoomData.RoomFlags & ERoomFlag.Private);
    }

    [Fact]
    public void TheHostMakesTheRoomPrivateAndTheServerSendsItBack()
    {
        int updates = 0;
        Action onUpdated = () => updates++;
        SignIn();
        EnterRoom(() => NetworkManager.MenuCreateRoomRequest(ERoomType.Normal));
        // Subscribed only after entering the room, so updates sent while the room was created are
        // not counted and exactly one update is expected.
        NetworkManager.OnRoomUpdated += onUpdated;

        NetworkManager.RoomSetPrivate(true);
        WaitFor(() => updates == 1);
        NetworkManager.OnRoomUpdated -= onUpdated;

        Assert.NotEqual(ERoomFlag.None, NetworkManager.RoomData.RoomFlags & ERoomFlag.Private);
    }
}
