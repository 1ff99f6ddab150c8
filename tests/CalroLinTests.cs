/*
 * Tests a sound-volume mod by driving the running host as a player would. Each test gets a fresh
 * HostRun, opens the mod's BSML settings from its menu button, sets controls by their value names,
 * plays levels given as JSON and steps frames. It then checks the host's log output, the JSON
 * config saved under UserData, and the Harmony patches owned by the mod's ID. Dispose resets the
 * settings through the screen's reset button before the host quits, so each test starts from the
 * defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.MenuButtons;
using HarmonyLib;
using IPA.Utilities;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Each test starts the host; at its end the player resets the mod's settings and the host quits.</summary>
public sealed class CalroLinTests : IDisposable
{
    /// <summary>
    /// One note at 1 s, cut well, in a 2 s song.
    /// </summary>
    private const string OneCut = "{ \"songName\": \"Song\", \"songLength\": 2, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" } ] }";
    private readonly HostRun _host = new HostRun();

    public void Dispose()
    {
        try
        {
            // The reset is tried only when the mod has registered its menu button. The finally
            // block quits the host even if the reset throws.
            if (MenuButtons.instance.buttons.Any(b => b.Text == "CalroLin"))
            {
                OpenSettings();
                Click("OnResetClick");
            }
        }
        finally
        {
            _host.Dispose();
        }
    }

    private static void OpenSettings() => MenuButtons.instance.Click("CalroLin");

    private static void Back() => BeatSaberUI.MainFlowCoordinator.PressBackButton();

    /// <summary>
    /// Finds the control by its BSML value name and assigns its Value. The tests read the saved
    /// file right after, so they rely on each assignment saving at once.
    /// </summary>
    private static void Set<T>(string value, T setting) => BSMLParser.Find<GenericValueSetting<T>>(value).Value = setting;

    /// <summary>
    /// Invokes onClick directly rather than pressing the button, so the action runs whether or not
    /// the button is shown or interactable.
    /// </summary>
    private static void Click(string action) => BSMLParser.Find<Button>(action).onClick.Invoke();

    /// <summary>
    /// The condition is never true, so RunUntil steps 1/90 s frames until its counter passes the
    /// given time. Wait(1f) runs about 91 frames, and its false result is dropped.
    /// </summary>
    private static void Wait(float seconds) => FrameLoop.RunUntil(() => false, seconds);

    private static JObject SavedConfig() => JObject.Parse(File.ReadAllText(Path.Combine(UnityGame.UserDataPath, "CalroLin.json")));

    /// <summary>
    /// Lists the patched methods whose patch info names this mod's Harmony ID among its owners. A
    /// method with several patches counts once.
    /// </summary>
    private static MethodBase[] PatchedByMod() => Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("com.example.soundmod.CalroLin")).ToArray();

    private string Output => _host.Output;

    [Fact]
    public void TheLoaderAndTheSettingsToggleTurnAllEightPatchesOnAndOff()
    {
        // Eight methods are patched as soon as the loader has started the mod.
        Assert.Equal(8, PatchedByMod().Length);
        OpenSettings();
        Set("enabled", false);
        Assert.Empty(PatchedByMod());
        Assert.False((bool)SavedConfig()["enabled"]);
        _host.Play(OneCut);
        // With its patches off, the good cut sounds at 1.00 rather than the mod's default 0.50
        // checked below.
        Assert.Contains("good cut sound at volume 1.00", Output);

        Set("enabled", true);
        Assert.Equal(8, PatchedByMod().Length);
        // Quitting the host takes the mod's patches out again.
        Program.Quit();
        Assert.Empty(PatchedByMod());
    }

    [Fact]
    public void TheSongPlaysAtTheGameMusicVolume()
    {
        OpenSettings();
        Set("gameMusicVolume", 0.7f);
        _host.Play(OneCut);
        Assert.Contains("'Song' stops at 2.00 s; it played at volume 0.70", Output);
    }

    [Fact]
    public void AFailedLevelSoundsAtTheFailVolume()
    {
        OpenSettings();
        Set("failAudioEffectVolume", 0.3f);
        // Four misses in a row; the test relies on them failing the level so that the fail sound
        // plays.
        _host.Play("{ \"songLength\": 4, \"notes\": [ { \"time\": 1, \"player\": \"miss\" }, { \"time\": 1.2, \"player\": \"miss\" }, { \"time\": 1.4, \"player\": \"miss\" }, { \"time\": 1.6, \"player\": \"miss\" } ] }");
        Assert.Contains("fail sound at volume 0.30", Output);
    }

    [Fact]
    public void ACutBombSoundsAtTheBombVolume()
    {
        OpenSettings();
        Set("bombCutVolume", 0.4f);
        _host.Play("{ \"songLength\": 2, \"notes\": [ { \"time\": 1, \"bomb\": true, \"player\": \"badCut\" } ] }");
        Assert.Contains("bomb cut sound at volume 0.40", Output);
    }

    [Fact]
    public void GoodAndBadCutsSoundAtTheirVolumes()
    {
        _host.Play("{ \"songLength\": 2, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" }, { \"time\": 1.5, \"player\": \"badCut\" } ] }");
        // No setting is changed, so these are the mod's defaults: 0.50 for a good cut and 0.90 for
        // a bad one.
        Assert.Contains("good cut sound at volume 0.50", Output);
        Assert.Contains("bad cut sound at volume 0.90", Output);
    }

    [Fact]
    public void TheSwingBeforeTheCutSoundsAtTheBeforeCutVolume()
    {
        OpenSettings();
        Set("beforeCutVolume", 0.25f);
        _host.Play(OneCut);
        Assert.Contains("the swing before it at 0.25", Output);
    }

    [Fact]
    public void AMissSoundsAsABadCutWhenAsked()
    {
        const string missed = "{ \"songLength\": 2, \"notes\": [ { \"time\": 1, \"player\": \"miss\" } ] }";
        _host.Play(missed);
        // By default a miss plays no bad-cut sound.
        Assert.DoesNotContain("bad cut sound", Output);

        OpenSettings();
        Set("playBadCutSoundOnMiss", true);
        _host.Play(missed);
        // With the option on, the miss plays the bad-cut sound at its default 0.90, with the swing
        // before it at 0.00.
        Assert.Contains("bad cut sound at volume 0.90, the swing before it at 0.00", Output);
    }

    [Fact]
    public void FireworksOfTheResultsExplodeAtTheFireworksVolume()
    {
        OpenSettings();
        Set("fireworksVolume", 0.35f);
        _host.Play(OneCut);
        Assert.Contains("a firework explodes at volume 0.35", Output);
    }

    [Fact]
    public void AMenuClickSoundsAtTheClickVolumeAndARandomPitch()
    {
        OpenSettings();
        Set("clickVolume", 0.4f);
        // Going back and reopening plays a menu click, which now uses the new click volume.
        Back();
        OpenSettings();
        AudioSource click = UnityEngine.Object.FindObjectOfType<BasicUIAudioManager>().GetComponent<AudioSource>();
        Assert.Equal(0.4f, click.oneShotVolume, 3);
        // The click's pitch is random, so only its range is checked.
        Assert.InRange(click.pitch, 0.9f, 1.1f);
    }

    [Fact]
    public void MenuMusicPreviewsAndResultsMusicPlayAtTheirVolumes()
    {
        // Before any change, the menu music plays at the defaults 0.50 and 1.00.
        Wait(1f);
        Assert.Contains("the menu plays 'MenuMusic' at volume 0.50, pitch 1.00", Output);
        OpenSettings();
        Set("menuMusicPitch", 1.1f);
        Set("songPreviewVolume", 0.3f);
        Set("highScoreVolume", 0.8f);
        Back();
        _host.Play(OneCut);
        Wait(1f);
        // The pitch stays 1.00 for the preview and the results music even though menuMusicPitch is
        // 1.1.
        Assert.Contains("the menu plays 'Song (preview)' at volume 0.30, pitch 1.00", Output);
        Assert.Contains("the menu plays 'LevelCleared' at volume 0.80, pitch 1.00", Output);
    }

    [Fact]
    public void EveryControlOfTheSettingsScreenIsSaved()
    {
        OpenSettings();
        Assert.Equal("CalroLin", BeatSaberUI.MainFlowCoordinator.shownFlowCoordinator.title);
        // These twelve value names are sliders that all accept 0.55.
        string[] volumes = { "gameMusicVolume", "failAudioEffectVolume", "goodCutVolume", "badCutVolume", "beforeCutVolume", "bombCutVolume", "menuMusicVolume", "menuMusicPitch", "songPreviewVolume", "highScoreVolume", "fireworksVolume", "clickVolume" };
        foreach (string volume in volumes)
        {
            Set(volume, 0.55f);
        }
        Set("wallEffectFrequency", 3f);
        Set("playBadCutSoundOnMiss", true);
        Set("fixPoodleSound", true);

        JObject saved = SavedConfig();
        Assert.All(volumes, volume => Assert.Equal(0.55f, (float)saved[volume], 3));
        // The wall effect frequency is saved as a whole number.
        Assert.Equal(3, (int)saved["wallEffectFrequency"]);
        Assert.True((bool)saved["playBadCutSoundOnMiss"]);
        Assert.True((bool)saved["fixPoodleSound"]);
    }

    [Fact]
    public void MenuMusicIsReplayedHalfASecondAfterTheLastChangeAndAfterReset()
    {
        OpenSettings();
        Set("menuMusicPitch", 1.2f);
        Wait(0.3f);
        Set("menuMusicVolume", 0.4f);
        Wait(0.4f);
        // The pitch was set 0.7 s ago and the volume 0.4 s ago. Nothing has replayed, so the
        // second change restarted the wait.
        Assert.DoesNotContain("pitch 1.20", Output);
        Wait(0.6f);
        // 1.0 s after the last change, the music replays with both new values.
        Assert.Contains("the menu plays 'MenuMusic' at volume 0.40, pitch 1.20", Output);

        Click("OnResetClick");
        Wait(1f);
        // The search starts at the 1.20 replay, so the default replay from the start of the test
        // cannot satisfy it.
        Assert.Contains("the menu plays 'MenuMusic' at volume 0.50, pitch 1.00", Output.Substring(Output.IndexOf("pitch 1.20")));
    }

    [Fact]
    public void ResetRestoresTheDefaultsAndThePatches()
    {
        OpenSettings();
        Set("goodCutVolume", 0.2f);
        Set("enabled", false);
        Click("OnResetClick");

        // The reset puts the controls, the saved file and the patches back together: the slider
        // and the toggle show their defaults, and all eight patches return.
        Assert.Equal(0.5f, BSMLParser.Find<SliderSetting>("goodCutVolume").Value);
        Assert.True(BSMLParser.Find<ToggleSetting>("enabled").Value);
        Assert.Equal(0.5f, (float)SavedConfig()["goodCutVolume"]);
        Assert.Equal(8, PatchedByMod().Length);
    }

    [Fact]
    public void TheLinkButtonsOpenTheirPages()
    {
        string opened = Path.GetTempFileName();
        string browser = Path.GetTempFileName();
        // A shell script stands in as the browser: it appends each URL it is given, one per line,
        // to the temp file.
        File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" >> {opened}\n");
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("BROWSER", browser);
        try
        {
            OpenSettings();
            string[] links = { "OnInformationLinkClick", "OnFenrovexModAssistantLinkClick", "OnTwitterLinkClick", "OnYouTubeLinkClick", "OnFanboxLinkClick", "OnPatreonLinkClick" };
            foreach (string link in links)
            {
                Click(link);
            }
            // The links open outside the test's thread, so it waits up to 10 s for six lines. Both
            // lists are sorted before comparing because the order of arrival can vary.
            SpinWait.SpinUntil(() => File.ReadAllLines(opened).Length == links.Length, 10000);
            Assert.Equal(new[] { "https://github.com/soundcreator/CalroLin", "https://github.com/soundcreator/CalroLin/releases", "https://twitter.com/soundcreator", "https://www.youtube.com/soundcreator", "https://soundcreator.fanbox.cc/", "https://www.patreon.com/soundcreator" }.OrderBy(l => l), File.ReadAllLines(opened).OrderBy(l => l));
        }
        finally
        {
            // Clears BROWSER so that later tests do not inherit the script.
            Environment.SetEnvironmentVariable("BROWSER", null);
        }
    }

    [Fact]
    public void TheScreenShowsVersionAndLicenceAndInitLogsNameVersionAndReadMe()
    {
        // These lines come from the mod's start-up, so they are in the output before any action.
        Assert.Contains("[CalroLin] Debug: CalroLin 1.0.0.0", Output);
        Assert.Contains("[CalroLin] Debug: ReadMe: https://github.com/soundcreator/CalroLin", Output);
        OpenSettings();
        Assert.Equal("CalroLin 1.0.0.0", BSMLParser.Find<TMP_Text>("version").text);
        Assert.Contains("MIT License", BSMLParser.Find<TMP_Text>("license").text);
    }

    [Fact]
    public void AReplayPendingWhenTheScreenClosesDoesNotStopLaterReplays()
    {
        OpenSettings();
        Set("menuMusicPitch", 1.2f);
        Back();
        Wait(1f);
        // The change made just before the screen closed never replays.
        Assert.DoesNotContain("pitch 1.20", Output);

        OpenSettings();
        Set("menuMusicPitch", 1.3f);
        Wait(1f);
        // A change after reopening still replays, so the dropped replay did not block later ones.
        Assert.Contains("the menu plays 'MenuMusic' at volume 0.50, pitch 1.30", Output);
    }
}
