/*
 * Tests a HUD mod that adds rings for accuracy, progress, notes, pp and activity and restyles the
 * game's own HUD panels. The constructor keeps the mod's first config for the whole run. Before
 * and after each test it writes that config back and deletes the data files, so no test sees
 * another's settings, history, ratings or leaderboards. Tests change settings through the BSML
 * controls, or through the config and data files before the host starts. They then play levels
 * built by Level and read HUD objects through AtLevelEnd while the level's scene still exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.MenuButtons;
using FensaVio;
using HMUI;
using IPA.Utilities;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class FensaVioTests : IDisposable
{
    /// <summary>
    /// The files below are read or written by the mod and the game under UserData. Tests write the
    /// ratings and leaderboards before starting a host, and read the play history after playing.
    /// </summary>
    private static readonly string ConfigFile = Path.Combine(UnityGame.UserDataPath, "FensaVio.json");
    private static readonly string HistoryFile = Path.Combine(UnityGame.UserDataPath, "SongPlayData.json");
    private static readonly string SongDataFile = Path.Combine(UnityGame.UserDataPath, "SongData.json");
    private static readonly string ScoreSaberFile = Path.Combine(UnityGame.UserDataPath, "ScoreSaber.json");
    private static readonly string LeaderboardsFile = Path.Combine(UnityGame.UserDataPath, "Leaderboards.json");

    /// <summary>The config as the mod makes it when it first starts; the loader keeps one config a plug-in for the whole run.</summary>
    private static string _defaultConfig;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test, but the static
    /// default is read only once. If no config exists yet, starting and quitting a host makes the
    /// mod write its default.
    /// </summary>
    public FensaVioTests()
    {
        if (_defaultConfig == null)
        {
            if (!File.Exists(ConfigFile))
            {
                new HostRun().Dispose();
            }
            _defaultConfig = File.ReadAllText(ConfigFile);
        }
        // Also called here, so a test starts clean even if an earlier run left files behind.
        Dispose();
    }

    public void Dispose()
    {
        File.WriteAllText(ConfigFile, _defaultConfig);
        // Where skips the files that do not exist, so deleting never meets a missing file.
        foreach (string file in new[] { HistoryFile, SongDataFile, ScoreSaberFile, LeaderboardsFile }.Where(File.Exists))
        {
            File.Delete(file);
        }
    }

    /// <summary>Each test plays its own song, so that the game's high scores of another test don't count.</summary>
    private readonly string _song = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();

    /// <summary>A level of the test's song, a note every half second from 1 s, each played as given; 5 s long, or longer for more notes.</summary>
    private string Level(params string[] players) =>
        $"{{ \"songName\": \"{_song}\", \"songLength\": {Math.Max(5, 1 + players.Length / 2)}, \"notes\": [" + string.Join(",", players.Select((p, i) => $"{{ \"time\": {(1 + i * 0.5f).ToString(CultureInfo.InvariantCulture)}, \"player\": \"{p}\" }}")) + "] }";

    /// <summary>
    /// Eight good cuts at 1, 1.5 … 4.5 s. The length is Math.Max(5, 1 + 8 / 2) = 5 s.
    /// </summary>
    private string AllGood => Level("goodCut", "goodCut", "goodCut", "goodCut", "goodCut", "goodCut", "goodCut", "goodCut");

    /// <summary>
    /// Four misses first, then four good cuts; the test below expects this play to fail.
    /// </summary>
    private string Failing => Level("miss", "miss", "miss", "miss", "goodCut", "goodCut", "goodCut", "goodCut");

    /// <summary>
    /// Compares positions within 1e-4 of distance, since float arithmetic on positions is not
    /// exact.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    /// <summary>Reads the level's objects as it ends, before its scene is gone.</summary>
    private static T AtLevelEnd<T>(HostRun host, string level, Func<T> read)
    {
        // Hooks the first scenes-transition setup data found, whose didFinishEvent fires when a
        // level ends. The read then runs while the level's objects are still there.
        StandardLevelScenesTransitionSetupDataSO setupData = Resources.FindObjectsOfTypeAll<StandardLevelScenesTransitionSetupDataSO>().First();
        T value = default;
        // If the event never fires, the result stays default(T).
        Action<StandardLevelScenesTransitionSetupDataSO, LevelCompletionResults> onFinish = (_, _) => value = read();
        setupData.didFinishEvent += onFinish;
        try
        {
            host.Play(level);
        }
        catch (Exception e)
        {
            // Wraps a failure with the host's output as its message, so the log shows in the test
            // report.
            throw new Exception(host.Output, e);
        }
        finally
        {
            // Unhooked in all cases, so a later play in the same test does not run this read
            // again.
            setupData.didFinishEvent -= onFinish;
        }
        return value;
    }

    /// <summary>
    /// Paths are looked up under the CoreGameHUDController's transform; Transform.Find gives null
    /// when nothing is at the path.
    /// </summary>
    private static Transform Hud(string path) => Object.FindObjectOfType<CoreGameHUDController>().transform.Find(path);

    private static string Text(Transform parent, string path) => parent.Find(path).GetComponent<TMP_Text>().text;

    private static (string text1, string text2, Color fill, string material, bool cursor) Ring(string counter)
    {
        Transform ring = Hud("Container/" + counter);
        ImageView fg = ring.Find("FG").GetComponent<ImageView>();
        // Gives the two texts, the FG image's colour and material name, and whether the Cursor
        // image is enabled.
        return (Text(ring, "Text1"), Text(ring, "Text2"), fg.color, fg.material.name, ring.Find("Cursor").GetComponent<ImageView>().enabled);
    }

    private static void OpenSettings() => MenuButtons.instance.Click("FensaVio");

    private static JObject SavedConfig() => JObject.Parse(File.ReadAllText(ConfigFile));

    [Fact]
    public void TheModIsSwitchedOffFromItsSettingsAndStaysOffAfterARestart()
    {
        using (HostRun host = new HostRun())
        {
            OpenSettings();
            // The toggle saves to the config file, which the second host reads at start.
            BSMLParser.Find<ToggleSetting>("enabled").Value = false;
            host.Play(AllGood);
            // The game logs a "HUD AccuracyCounter" line only when the mod adds that ring.
            Assert.DoesNotContain("[Game] HUD AccuracyCounter", host.Output);
        }
        Assert.False((bool)SavedConfig()["enabled"]);
        using (HostRun host = new HostRun())
        {
            host.Play(AllGood);
            // The saved "off" holds after a restart, and turning it on again takes effect on the
            // next play.
            Assert.DoesNotContain("[Game] HUD AccuracyCounter", host.Output);
            OpenSettings();
            BSMLParser.Find<ToggleSetting>("enabled").Value = true;
            host.Play(AllGood);
            Assert.Contains("[Game] HUD AccuracyCounter", host.Output);
        }
    }

    [Fact]
    public void TheSettingsScreenBindsItsControlsToTheSavedConfigResetsAndPreviews()
    {
        using HostRun host = new HostRun();
        OpenSettings();
        // The view on top of the shown flow coordinator is the mod's settings screen.
        ViewController view = BeatSaberUI.MainFlowCoordinator.shownFlowCoordinator.topViewController;
        string[] texts = view.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text).ToArray();
        Assert.Contains("FensaVio 1.0.0.0", texts);
        Assert.Contains(texts, t => t.Contains("SongPlayHistory is licensed under the MIT License"));
        TextSegmentedControlCell[] tabs = view.GetComponentsInChildren<TextSegmentedControlCell>(true);
        Assert.Equal(10, tabs.Length);
        // Ten tab cells, each 15 wide.
        Assert.All(tabs, cell => Assert.Equal(15f, ((RectTransform)cell.transform).sizeDelta.x));

        BSMLParser.Find<SliderSetting>("comboOffset_y").Value = 0.5f;
        BSMLParser.Find<ToggleSetting>("accuracyCounterShowRank").Value = true;
        // Index 11 of ppSource is shown as "BeatLeader Only"; the fallback test below uses 10.
        BSMLParser.Find<ListSetting>("ppSource").Value = 11;
        // The slider comboOffset_y is stored as the field y of the nested comboOffset object.
        Assert.Equal(0.5f, (float)SavedConfig()["comboOffset"]["y"]);
        Assert.True((bool)SavedConfig()["accuracyCounterShowRank"]);
        Assert.Equal("BeatLeader Only", BSMLParser.Find<ListSetting>("ppSource").valueText);

        BSMLParser.Find<Button>("OnResetBltin1").onClick.Invoke();
        BSMLParser.Find<Button>("OnResetAccu").onClick.Invoke();
        // The combo slider is given up to a second to show 0 again after the resets.
        Assert.True(FrameLoop.RunUntil(() => BSMLParser.Find<SliderSetting>("comboOffset_y").Value == 0f, 1f));
        Assert.False(BSMLParser.Find<ToggleSetting>("accuracyCounterShowRank").Value);
        Assert.Equal(0f, (float)SavedConfig()["comboOffset"]["y"]);

        // A link button hands its URL to the desktop's opener (xdg-open), which gives it to the program in BROWSER.
        string opened = Path.GetTempFileName();
        string browser = Path.GetTempFileName();
        File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" >> {opened}\n");
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("BROWSER", browser);
        BSMLParser.Find<Button>("OnInformationLinkClick").onClick.Invoke();
        BSMLParser.Find<Button>("OnPatreonLinkClick").onClick.Invoke();
        // Polls every 100 ms, at most 50 times, or about 5 s, until both URLs have arrived.
        for (int i = 0; i < 50 && File.ReadAllLines(opened).Length < 2; i++)
        {
            System.Threading.Thread.Sleep(100);
        }
        Assert.Equal(new[] { "https://github.com/examplecreator/FensaVio#readme", "https://www.patreon.com/examplecreator" }, File.ReadAllLines(opened).OrderBy(l => l));

        BSMLParser.Find<Button>("OnPreviewClick").onClick.Invoke();
        // The preview button plays a level named 'Performance Test', and the HUD ring shows in it.
        Assert.Contains("[Game] 'Performance Test' plays", host.Output);
        Assert.Contains("[Game] HUD AccuracyCounter", host.Output);
    }

    [Fact]
    public void TheAccuracyRingShowsLiveAccuracyThenGlowsAboveThePersonalBest()
    {
        using HostRun host = new HostRun();
        // The first play has no personal best, so the second text shows dashes, the fill is orange
        // and the material has no glow.
        var first = AtLevelEnd(host, Level("goodCut", "miss", "goodCut", "goodCut"), () => Ring("AccuracyCounter"));
        Assert.Equal(("50.00<size=50%> %", "- - - <size=50%> %"), (first.text1, first.text2));
        Assert.Equal(Colors.orange, first.fill);
        Assert.Equal("UINoGlow", first.material);

        var second = AtLevelEnd(host, Level("goodCut", "goodCut", "goodCut", "goodCut"), () => Ring("AccuracyCounter"));
        // The second play beats the first play's 50.00 %. The ring glows cyan at alpha 0.75 with
        // the UI/Default material, and the cursor is shown. The live value keeps four digits:
        // 100.0 against 50.00.
        Assert.Equal(("100.0<size=50%> %", "50.00<size=50%> %"), (second.text1, second.text2));
        Assert.Equal(Color.cyan.ColorWithAlpha(0.75f), second.fill);
        Assert.Equal("UI/Default", second.material);
        Assert.True(second.cursor);
    }

    [Fact]
    public void TheProgressRingShowsTheTimesAndMarksWhereAFailedPlayEnded()
    {
        using HostRun host = new HostRun();
        // The failing play comes first, so its end is what the next play's ring marks.
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Failed, host.Play(Failing).levelEndStateType);
        var seen = AtLevelEnd(host, AllGood, () =>
        {
            Transform ring = Hud("Container/ProgressCounter");
            Transform[] marks = ring.Cast<Transform>().Where(t => t.name == "x").ToArray();
            return (Text(ring, "Text1"), Text(ring, "Text2"), ring.Cast<Transform>().Count(t => t.name == "BG"), marks.Select(m => m.localPosition).ToArray());
        });
        // At the end of the 5 s level, Text1 shows 0:04 and Text2 0:00, and the ring has 90
        // segments named BG.
        Assert.Equal(("0:04", "0:00", 90), (seen.Item1, seen.Item2, seen.Item3));
        // The failed play ended on its 4th note, at 2.5 s of 5 s: half way round the ring.
        Vector3 mark = Assert.Single(seen.Item4);
        Near(new Vector3(0.013f, -0.555f, 0f), mark);
    }

    [Fact]
    public void TheNotesRingCountsMissesAndNotesLeft()
    {
        using HostRun host = new HostRun();
        // Good, bad, miss, good: the bad cut and the miss both count as misses, giving 2, no notes
        // are left, and the fill is full.
        var ring = AtLevelEnd(host, Level("goodCut", "badCut", "miss", "goodCut"), () => (Ring("NotesCounter"), Hud("Container/NotesCounter/FG").GetComponent<Image>().fillAmount));
        Assert.Equal(("2<size=50%> MISS", "0"), (ring.Item1.text1, ring.Item1.text2));
        Assert.Equal(1f, ring.Item2);
        Assert.Equal((Color.white, "UINoGlow"), (ring.Item1.fill, ring.Item1.material));
        // The same texts are also logged by the game's HUD line, joined by " | ".
        Assert.Contains("[Game] HUD NotesCounter: 2<size=50%> MISS | 0", host.Output);

        // Bombs, one let by and one hit, and a wall are no notes: the notes left still come down to none.
        string withBombsAndAWall = $"{{ \"songName\": \"{_song}\", \"songLength\": 5, \"notes\": [ {{ \"time\": 1, \"player\": \"goodCut\" }}, {{ \"time\": 1.5, \"bomb\": true, \"player\": \"miss\" }}, {{ \"time\": 2, \"player\": \"goodCut\" }}, {{ \"time\": 2.5, \"bomb\": true, \"player\": \"badCut\" }}, {{ \"time\": 3, \"player\": \"miss\" }} ], \"obstacles\": [ {{ \"time\": 2, \"duration\": 1 }} ] }}";
        var bombs = AtLevelEnd(host, withBombsAndAWall, () => (Ring("NotesCounter"), Hud("Container/NotesCounter/FG").GetComponent<Image>().fillAmount));
        // Only the missed note counts: the bombs and the wall add neither misses nor notes.
        Assert.Equal(("1<size=50%> MISS", "0"), (bombs.Item1.text1, bombs.Item1.text2));
        Assert.Equal(1f, bombs.Item2);
    }

    [Fact]
    public void ANegativeNumberBelowOneKeepsItsSign()
    {
        TMP_Text text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        // The whole part of -0.5 is 0, which carries no sign, so the minus has to come from the
        // value itself. Both the float overload, with prefix, suffix and decimals, and the double
        // overload are checked.
        text.SetText(-0.5f, "", " m", 2);
        Assert.Equal("-0.50 m", text.text);
        text.SetText(-0.25d, 2);
        Assert.Equal("-0.25", text.text);
    }

    [Fact]
    public void AFullComboGlowsTheNotesRingTheComboAndAtEightTimesTheMultiplier()
    {
        using HostRun host = new HostRun();
        // Sixteen good cuts at 1 … 8.5 s, in a level of Math.Max(5, 1 + 16 / 2) = 9 s.
        string fullCombo = Level(Enumerable.Repeat("goodCut", 16).ToArray());
        var seen = AtLevelEnd(host, fullCombo, () => (Ring("NotesCounter"), Hud("LeftPanel/ComboPanel/ComboText").GetComponent<TMP_Text>().color,
            Hud("RightPanel/MultiplierCanvas/BGCircle").GetComponent<Image>().color, Hud("LeftPanel/ScoreCanvas/ImmediateRankText").GetComponent<TMP_Text>().color));
        Color glow = Color.cyan.ColorWithAlpha(0.75f);
        Assert.Equal((glow, "UI/Default"), (seen.Item1.fill, seen.Item1.material));
        // The combo text, the multiplier circle and the immediate rank text all take the same cyan
        // glow at alpha 0.75.
        Assert.Equal((glow, glow, glow), (seen.Item2, seen.Item3, seen.Item4));

        OpenSettings();
        BSMLParser.Find<ToggleSetting>("coloredVanillaHud").Value = false;
        var plain = AtLevelEnd(host, fullCombo, () => Hud("RightPanel/MultiplierCanvas/BGCircle").GetComponent<Image>().color);
        // With coloredVanillaHud off, the multiplier circle stays white.
        Assert.Equal(Color.white, plain);
    }

    [Fact]
    public void TheBuiltInPanelsAreHiddenMovedFadedAndUnskewedAsSet()
    {
        using HostRun host = new HostRun();
        OpenSettings();
        BSMLParser.Find<ToggleSetting>("comboVisible").Value = false;
        // The "(ROOT)" anchor puts the score canvas at its offset in world space, (1, 2, 3), which
        // is what Near checks below.
        BSMLParser.Find<DropDownListSetting>("scoreAnchor").Value = "(ROOT)";
        BSMLParser.Find<SliderSetting>("scoreOffset_x").Value = 1f;
        BSMLParser.Find<SliderSetting>("scoreOffset_y").Value = 2f;
        BSMLParser.Find<SliderSetting>("scoreOffset_z").Value = 3f;
        // The energy panel anchored to LeftPanel ends up 0.5 above LeftPanel's position.
        BSMLParser.Find<DropDownListSetting>("energyAnchor").Value = "LeftPanel";
        BSMLParser.Find<SliderSetting>("energyOffset_y").Value = 0.5f;
        BSMLParser.Find<SliderSetting>("leftPanelBGAlpha").Value = 0.2f;
        BSMLParser.Find<ToggleSetting>("noSkewVanillaHud").Value = true;
        var hud = AtLevelEnd(host, AllGood, () => (Hud("LeftPanel/ComboPanel").gameObject.activeSelf, Hud("LeftPanel/ScoreCanvas").position,
            Hud("EnergyPanel").position - Hud("LeftPanel").position, Hud("LeftPanel/BG").GetComponent<SpriteRenderer>().color.a,
            Hud("RightPanel/MultiplierCanvas/BGCircle").GetComponent<ImageView>().GetField<float, ImageView>("_skew"), Hud("RightPanel/MultiplierCanvas/TextPanel/NumText").GetComponent<TMP_Text>().fontStyle));
        Assert.False(hud.Item1);
        Near(new Vector3(1f, 2f, 3f), hud.Item2);
        Near(new Vector3(0f, 0.5f, 0f), hud.Item3);
        Assert.Equal(0.2f, hud.Item4, 3);
        // The skew is read from the private _skew field through IPA's GetField. Unskewed means 0
        // there, with the multiplier text's style Normal.
        Assert.Equal((0f, FontStyles.Normal), (hud.Item5, hud.Item6));
    }

    [Fact]
    public void EachClearedOrFailedPlayIsSavedInThePlayHistoryUnlessSavingIsOff()
    {
        using HostRun host = new HostRun();
        int score = host.Play(AllGood).modifiedScore;
        host.Play(Failing);
        // Records sit under a key built from the song; a cleared play has LastNote -1, and the
        // failed one is saved with score 0 and LastNote 4.
        JArray records = (JArray)JObject.Parse(File.ReadAllText(HistoryFile))[$"custom_level_{_song}___3___Standard"];
        Assert.Equal(new[] { (score, -1), (0, 4) }, records.Select(r => ((int)r["ModifiedScore"], (int)r["LastNote"])));

        OpenSettings();
        BSMLParser.Find<ToggleSetting>("saveSongPlayHistory").Value = false;
        host.Play(AllGood);
        // With saving off, the third play adds no record, so the count stays at 2.
        Assert.Equal(2, ((JArray)JObject.Parse(File.ReadAllText(HistoryFile))[$"custom_level_{_song}___3___Standard"]).Count);
    }

    [Fact]
    public void ACounterAnchoredAtTheRootStandsAtItsOffset()
    {
        using HostRun host = new HostRun();
        OpenSettings();
        BSMLParser.Find<DropDownListSetting>("accuracyCounterAnchor").Value = "(ROOT)";
        BSMLParser.Find<SliderSetting>("accuracyCounterOffsetY").Value = 1.5f;
        var ring = AtLevelEnd(host, AllGood, () => (Hud("Container/AccuracyCounter").gameObject.activeSelf, Hud("Container/AccuracyCounter").position));
        Assert.True(ring.Item1);
        // Only y was set, so x -1.1 and z -0.05 are the counter's other offsets, taken as a world
        // position under the root.
        Near(new Vector3(-1.1f, 1.5f, -0.05f), ring.Item2);
    }

    /// <summary>Starts the host with the saved config changed as given.</summary>
    private static HostRun StartWith(Action<JObject> change)
    {
        // The host reads the config only when it starts, so the change is written first; Dispose
        // restores the default afterwards.
        JObject config = JObject.Parse(_defaultConfig);
        change(config);
        File.WriteAllText(ConfigFile, config.ToString());
        return new HostRun();
    }

    [Fact]
    public void TheActivityRingShowsTheHeartRateReadFromTheConfiguredPulsoidUrl()
    {
        // A heart-rate service on this machine, at the URL the player sets in the config.
        using System.Net.HttpListener pulsoid = new System.Net.HttpListener();
        using System.Threading.ManualResetEventSlim served = new System.Threading.ManualResetEventSlim();
        // A random port in 20000–59999 for this test's listener.
        int port = new System.Random().Next(20000, 60000);
        pulsoid.Prefixes.Add($"http://127.0.0.1:{port}/");
        pulsoid.Start();
        // Answers every request with 130 bpm measured now, and signals served after each answer.
        System.Threading.Tasks.Task.Run(() =>
        {
            while (pulsoid.IsListening)
            {
                System.Net.HttpListenerContext request = pulsoid.GetContext();
                byte[] body = System.Text.Encoding.UTF8.GetBytes($"{{ \"bpm\": 130, \"measured_at\": \"{DateTime.Now:o}\" }}");
                request.Response.OutputStream.Write(body);
                request.Response.Close();
                served.Set();
            }
        });
        using HostRun host = StartWith(config =>
        {
            config["activityCounter"] = true;
            config["activityCounterPulsoidApiUrl"] = $"http://127.0.0.1:{port}/";
        });
        // The game's clock runs faster than real time: at the first cut the player waits until the service has answered.
        UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.Scene> waitForService = (_, next) =>
        {
            // Hooks the note-cut event only once GameCore is the active scene, since the
            // BeatmapObjectManager lives there.
            if (next.name == "GameCore")
            {
                Object.FindObjectOfType<BeatmapObjectManager>().noteWasCutEvent += (NoteController _, in NoteCutInfo _) =>
                {
                    // The first cut blocks for up to 5 s until the listener has answered, then 200
                    // ms more for the answer to reach the ring.
                    if (served.Wait(5000))
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                };
            }
        };
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += waitForService;
        var ring = AtLevelEnd(host, AllGood, () => (Ring("ActivityCounter"), Hud("Container/ActivityCounter/FG").GetComponent<Image>().fillAmount));
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= waitForService;
        // The first text is the heart rate; the second shows dashes, since this source gives no
        // calories.
        Assert.Equal(("130", "- -"), (ring.Item1.text1, ring.Item1.text2));
        // 130 bpm gives a fill of 0.65 here and 110 bpm gives 0.55 in the next test: bpm / 200 in
        // both.
        Assert.Equal(0.65f, ring.Item2, 3);
        Assert.Equal(Color.Lerp(Color.green, Color.yellow, 0.5f), ring.Item1.fill);
        pulsoid.Stop();
    }

    [Fact]
    public void TheActivityRingShowsTheHeartRateAndTodaysCaloriesFromTheFitnessService()
    {
        // The wearer's fitness service measures 110 bpm, and 120 then 30 kcal burnt today.
        YurFitCoreServiceManager.Measure(100, 120);
        // The ring's second text is 150 = 120 + 30, so today's calories are summed. The heart rate
        // shown is the latest, 110.
        YurFitCoreServiceManager.Measure(110, 30);
        try
        {
            using HostRun host = StartWith(config => config["activityCounter"] = true);
            var ring = AtLevelEnd(host, AllGood, () => (Ring("ActivityCounter"), Hud("Container/ActivityCounter/FG").GetComponent<Image>().fillAmount));
            Assert.Equal(("110", "150"), (ring.Item1.text1, ring.Item1.text2));
            Assert.Equal(0.55f, ring.Item2, 3);
            Assert.Equal(Color.Lerp(Color.cyan, Color.green, 0.5f), ring.Item1.fill);
        }
        finally
        {
            // Stops the fitness service, so that the measurements do not reach later tests.
            YurFitCoreServiceManager.Stop();
        }
    }

    [Fact]
    public void OnARankedMapThePPRingShowsLivePPAndThePersonalBestInPP()
    {
        // The song list rates the test's song (its hash is its name) 5 stars, ranked, on Expert.
        File.WriteAllText(SongDataFile, $"{{ \"{_song}\": {{ \"difficulties\": [ {{ \"difficulty\": \"Expert\", \"stars\": 5, \"ranked\": true }} ] }} }}");
        using HostRun host = new HostRun();
        // Four good cuts on the 5-star ranked map give 1130.2 pp, and there is no best yet.
        var first = AtLevelEnd(host, Level("goodCut", "goodCut", "goodCut", "goodCut"), () => Ring("PPCounter"));
        Assert.Equal(("1130.2<size=50%> pp", "- - - <size=50%> pp"), (first.text1, first.text2));
        var second = AtLevelEnd(host, Level("goodCut", "miss", "goodCut", "goodCut"), () => Ring("PPCounter"));
        // The worse second play shows 98.4 pp, with the first play's pp as the best and the cursor
        // shown.
        Assert.Equal(("98.4<size=50%> pp", "1130.2<size=50%> pp", true), (second.text1, second.text2, second.cursor));
    }

    [Fact]
    public void OnAMapTheScoreSaberLeaderboardRanksThePPRingTakesItsStarsOverTheSongList()
    {
        File.WriteAllText(SongDataFile, $"{{ \"{_song}\": {{ \"difficulties\": [ {{ \"difficulty\": \"Expert\", \"stars\": 5, \"ranked\": true }} ] }} }}");
        // ScoreSaber's own file rates the map 6 stars against the song list's 5. The ring's 1356.3
        // pp shows the leaderboard's stars win.
        File.WriteAllText(ScoreSaberFile, $"{{ \"{_song}\": [ {{ \"difficulty\": \"Expert\", \"characteristic\": \"Standard\", \"ranked\": true, \"stars\": 6 }} ] }}");
        using HostRun host = new HostRun();
        var ring = AtLevelEnd(host, Level("goodCut", "goodCut", "goodCut", "goodCut"), () => Ring("PPCounter"));
        Assert.Equal("1356.3<size=50%> pp", ring.text1);
    }

    [Fact]
    public void TheLeaderboardShownForTheChosenLevelGivesTheModThePlayersOwnPP()
    {
        // The player's own ID comes from BS_Utils, so the leaderboard file can hold their score,
        // 250.5 pp, beside another player's 400.
        string player = BS_Utils.Gameplay.GetUserInfo.GetUserAsync().Result.platformUserId;
        File.WriteAllText(LeaderboardsFile, $"{{ \"custom_level_{_song}\": [ {{ \"difficulty\": \"Expert\", \"characteristic\": \"Standard\", \"id\": \"{_song}-E\", \"scores\": [ {{ \"playerId\": \"someone\", \"pp\": 400 }}, {{ \"playerId\": \"{player}\", \"pp\": 250.5 }} ] }} ] }}");
        using HostRun host = new HostRun();
        host.Play(AllGood);
        // Reads the mod's private static playersPP dictionary by reflection; it is keyed by the
        // leaderboard's id.
        var playersPP = (System.Collections.Generic.Dictionary<string, float>)typeof(PPCounter).Assembly.GetType("FensaVio.HarmonyPatches.ScoresTableShowScores")
            .GetField("playersPP", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.Equal(250.5f, playersPP[$"{_song}-E"]);
    }

    [Fact]
    public void APPSourceFallsBackToTheOtherLeaderboardUnlessItIsThatLeaderboardOnly()
    {
        // Only the song list (ScoreSaber's stars) rates the map; BeatLeader rates nothing here.
        File.WriteAllText(SongDataFile, $"{{ \"{_song}\": {{ \"difficulties\": [ {{ \"difficulty\": \"Expert\", \"stars\": 5, \"ranked\": true }} ] }} }}");
        using HostRun host = new HostRun();
        OpenSettings();
        BSMLParser.Find<ToggleSetting>("showAccuracyOnNonRanked").Value = true;
        // Source 10 falls back to the song list's ScoreSaber stars and shows 98.4 pp.
        BSMLParser.Find<ListSetting>("ppSource").Value = 10;
        Assert.Equal("98.4<size=50%> pp", AtLevelEnd(host, Level("goodCut", "miss", "goodCut", "goodCut"), () => Ring("PPCounter")).text1);
        // Source 11 allows BeatLeader only, which rates nothing here. The map counts as unranked,
        // so the ring shows accuracy.
        BSMLParser.Find<ListSetting>("ppSource").Value = 11;
        Assert.Equal("50.00<size=50%> %", AtLevelEnd(host, Level("goodCut", "miss", "goodCut", "goodCut"), () => Ring("PPCounter")).text1);
    }

    [Fact]
    public void AMapNoListRatesAfterARankedOneIsUnranked()
    {
        File.WriteAllText(SongDataFile, $"{{ \"{_song}\": {{ \"difficulties\": [ {{ \"difficulty\": \"Expert\", \"stars\": 5, \"ranked\": true }} ] }} }}");
        using HostRun host = new HostRun();
        host.Play(AllGood);
        // Renaming the song leaves it with no rating in the list. The ring must not keep the
        // ranked map's rating from the play before.
        string unrated = AllGood.Replace(_song, "Unrated" + _song);
        Assert.Equal("- - - <size=50%> pp", AtLevelEnd(host, unrated, () => Ring("PPCounter")).text1);
    }

    [Fact]
    public void OnAnUnrankedMapThePPRingShowsAccuracyOrIsRemovedAsSet()
    {
        using HostRun host = new HostRun();
        OpenSettings();
        BSMLParser.Find<ToggleSetting>("showAccuracyOnNonRanked").Value = true;
        var ring = AtLevelEnd(host, Level("goodCut", "miss", "goodCut", "goodCut"), () => Ring("PPCounter"));
        Assert.Equal("50.00<size=50%> %", ring.text1);

        BSMLParser.Find<ToggleSetting>("hidePPCounterOnNonRanked").Value = true;
        // With hidePPCounterOnNonRanked on, there is no PPCounter object on an unranked map, so
        // Find gives null.
        bool shown = AtLevelEnd(host, AllGood, () => Hud("Container/PPCounter") != null);
        Assert.False(shown);
    }
}
