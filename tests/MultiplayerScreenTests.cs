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
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "timed out");
            FrameLoop.Step();
            Thread.Sleep(5);
        }
    }

    private static void Click(Component view, string label) => view.GetComponentsInChildren<CButton>(true).First(b => b.TextC.TMProUGUI.text == label).Click();

    private static MultiplayerPMainView OpenMultiplayer()
    {
        WaitFor(() => ModLicense.IsReady);
        MenuButtons.instance.Click(MenuButton);
        return Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    private static MultiplayerPRoomMainView WaitForRoomView()
    {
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
        keyboard.SetValue("NOPE1");
        keyboard.Enter();
        WaitFor(() => mainView.ModalHost.ShownModal<Message>() != null);

        Assert.Contains("Room not found!", mainView.ModalHost.ShownModal<Message>().Text);
        Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    [Fact]
    public void JoinsARoomPickedFromThePublicRooms()
    {
        _server.OpenRoom("Alice", true);
        string code = _server.OpenRoom("Bob", false);
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Public rooms");
        RoomListModal roomList = mainView.ModalHost.ShownModal<RoomListModal>();
        CVVList list = roomList.GetComponentInChildren<CVVList>(true);
        WaitFor(() => list.Items.Count > 0);
        Assert.Single(list.Items);
        list.Select(list.Items[0]);
        Click(roomList, "Join");
        WaitForRoomView();

        Assert.Equal(code, NetworkManager.RoomData.RoomCode);
    }

    private static MultiplayerPRoomMainView HostARoom()
    {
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
        uint carol = _server.JoinRoom(NetworkManager.RoomData.RoomCode, "Carol");
        WaitFor(() => roomView.GetComponentsInChildren<PlayerListCell>(true).Any(c => ((PlayerListItem)c.ListItem).PlayerLUID == carol));

        roomView.GetComponentsInChildren<PlayerListCell>(true).First(c => ((PlayerListItem)c.ListItem).PlayerLUID == carol).Context.Click();
        Click(roomView.ModalHost.ShownModal<ContextModal>(), "❌  Kick player");
        roomView.ModalHost.ShownModal<Confirmation>().Answer(true);
        WaitFor(() => roomView.GetComponentInChildren<CVVList>(true).Items.Count == 1);

        Assert.Equal(1u, NetworkManager.RoomPlayerCount);
        Assert.False(NetworkManager.TryGetPlayer(carol, out _));
    }

    [Fact]
    public void TheHostMakesTheRoomPrivateFromTheCodeOverlay()
    {
        HostARoom();
        RoomCodeOverlay overlay = Resources.FindObjectsOfTypeAll<RoomCodeOverlay>().Single();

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

        MultiplayerPViewFlowCoordinator.Instance().PressBackButton();
        roomView.ModalHost.ShownModal<Confirmation>().Answer(true);
        WaitFor(() => _server.ConnectedCount == 0);

        Assert.Equal(ENetworkStatus.Disconnected, NetworkManager.Status);
        Assert.IsType<MultiplayerPMainView>(MultiplayerPViewFlowCoordinator.Instance().topViewController);
    }

    [Fact]
    public void QuickPlayFromTheMenuButtonEntersARoom()
    {
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Quick play");
        WaitForRoomView();

        Assert.Equal(NetworkManager.SelfPlayer.LUID, NetworkManager.RoomData.HostLUID);
    }
}
