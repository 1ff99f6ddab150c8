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
        System.IO.File.WriteAllText("/tmp/hostout.txt", _host.Output);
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
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "timed out " + NetworkManager.Status + " " + MultiplayerPViewFlowCoordinator.Instance().topViewController);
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

    [Fact]
    public void QuickPlayFromTheMenuButtonEntersARoom()
    {
        MultiplayerPMainView mainView = OpenMultiplayer();

        Click(mainView, "Quick play");
        WaitFor(() => MultiplayerPViewFlowCoordinator.Instance().topViewController is MultiplayerPRoomMainView);

        Assert.Equal(ENetworkStatus.InRoom, NetworkManager.Status);
    }
}
