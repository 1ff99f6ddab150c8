/*
 * Tests the PelviVik mod inside a HostRun, which the using declaration disposes when each test
 * method ends, and whose log text is read from Output. Tests subscribe to the static BeatSaber
 * events, call host.Play with a small JSON level, and check the order of events and the state each
 * handler sees. Handlers come off in finally blocks because the events are static and outlive the
 * host. Settings tests change values through the BSML sliders and UserData/PelviVik.json, stepping
 * FrameLoop so per-frame work runs. The last tests check the GameObjects and Reflection helpers on
 * null objects, inactive roots, copied components and a Unity PersistentCall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.GameplaySetup;
using HarmonyLib;
using PelviVik;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class PelviVikTests
{
    /// <summary>
    /// A three-second level with good cuts at 1 s and 2 s and one pause at 1.5 s that continues
    /// after 0.5 s. One pause followed by one resume gives the single pause/resume sequence
    /// asserted below.
    /// </summary>
    private const string PausedLevel = "{ \"songLength\": 3, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" }, { \"time\": 2, \"player\": \"goodCut\" } ], \"pauses\": [ { \"time\": 1.5, \"after\": 0.5, \"then\": \"continue\" } ] }";

    [Fact]
    public void TheReadMeLinkIsLoggedAndTheScenesAreTracked()
    {
        using HostRun host = new HostRun();
        // The mod logs its ReadMe link at debug level on startup.
        Assert.Contains("[PelviVik] Debug: ReadMe: https://", host.Output);
        // The menu counts as loaded before any level is played.
        Assert.True(BeatSaber.inMenu);
        List<string> seen = new List<string>();
        // Each handler records the flags at the moment its event fires, which shows the audio
        // clock and pause controller are already found when the game-scene event is raised.
        Action game = () => seen.Add($"game loaded, inGame={BeatSaber.inGame}, clock={BeatSaber.audioTimeSyncController != null}, pause={BeatSaber.pauseController != null}");
        Action menu = () => seen.Add($"menu loaded, inMenu={BeatSaber.inMenu}");
        BeatSaber.gameSceneLoadedEvent += game;
        BeatSaber.menuSceneLoadedEvent += menu;
        try
        {
            host.Play(PausedLevel);
        }
        finally
        {
            BeatSaber.gameSceneLoadedEvent -= game;
            BeatSaber.menuSceneLoadedEvent -= menu;
        }
        // One Play gives exactly one game load followed by one menu load.
        Assert.Equal(new[] { "game loaded, inGame=True, clock=True, pause=True", "menu loaded, inMenu=True" }, seen);
        // The played level's type, mode, speed and difficulty stay readable after Play returns.
        Assert.Equal(GameLevel.Standard, BeatSaber.gameLevel);
        Assert.Equal("Solo", BeatSaber.gameMode);
        Assert.Equal(GameplayModifiers.SongSpeed.Normal, BeatSaber.gameplayModifiers.songSpeed);
        Assert.Equal(BeatmapDifficulty.Expert, BeatSaber.difficultyBeatmap.difficulty);
    }

    [Fact]
    public void APauseRaisesPauseWillResumeAndDidResumeInOrder()
    {
        using HostRun host = new HostRun();
        List<string> seen = new List<string>();
        Action paused = () => seen.Add($"paused {BeatSaber.inPause}");
        Action willResume = () => seen.Add($"will resume {BeatSaber.inPause}");
        Action resumed = () => seen.Add($"resumed {BeatSaber.inPause}");
        Action<LevelCompletionResults> finished = results => seen.Add($"finished {results.levelEndStateType}");
        BeatSaber.didPauseEvent += paused;
        BeatSaber.pauseWillResumeEvent += willResume;
        BeatSaber.pauseDidResumeEvent += resumed;
        BeatSaber.levelDidFinishEvent += finished;
        try
        {
            host.Play(PausedLevel);
        }
        finally
        {
            BeatSaber.didPauseEvent -= paused;
            BeatSaber.pauseWillResumeEvent -= willResume;
            BeatSaber.pauseDidResumeEvent -= resumed;
            BeatSaber.levelDidFinishEvent -= finished;
        }
        // inPause is still true when will-resume fires and false by did-resume. The finish event
        // comes after the resume and reports Cleared.
        Assert.Equal(new[] { "paused True", "will resume True", "resumed False", "finished Cleared" }, seen);
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Cleared, BeatSaber.levelEndStateType);
        // The mod keeps the very results object the host's Play returns.
        Assert.Same(BeatSaber.levelCompletionResults, host.Results);
    }

    [Fact]
    public void HidingTheMultiplayerMenuWhilePausedLeavesThePause()
    {
        using HostRun host = new HostRun();
        bool stillPaused = true;
        Action hideMenu = () =>
        {
            // HideMenu runs from inside the pause handler, and inPause is read straight after to
            // show that hiding the menu ends the pause.
            new GameObject("menu").AddComponent<MultiplayerLocalActivePlayerInGameMenuViewController>().HideMenu();
            stillPaused = BeatSaber.inPause;
        };
        BeatSaber.didPauseEvent += hideMenu;
        try
        {
            host.Play(PausedLevel);
        }
        finally
        {
            BeatSaber.didPauseEvent -= hideMenu;
        }
        Assert.False(stillPaused);
    }

    [Fact]
    public void AModThatDisablesSubmissionTurnsAClearIntoAFailAndIsNamedOnTheResults()
    {
        using HostRun host = new HostRun();
        // Hooked to the game-scene load so submission is turned off while the level runs.
        Action disable = () => BeatSaber.DisableSubmission("Tester");
        BeatSaber.gameSceneLoadedEvent += disable;
        LevelCompletionResults results;
        try
        {
            results = host.Play(PausedLevel);
        }
        finally
        {
            BeatSaber.gameSceneLoadedEvent -= disable;
        }
        // The results handed back show Failed with a negative score: the output shows -230 where
        // the clean run shows 230. BeatSaber.levelEndStateType still reports the real Cleared.
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Failed, results.levelEndStateType);
        Assert.True(results.modifiedScore < 0);
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Cleared, BeatSaber.levelEndStateType);
        Assert.Contains("results screen: Level Failed   <color=#ff0000ff><size=50%><b>Score Submission Disabled by: Tester | score -230", host.Output);

        // A second Play without the handler shows the submission flag does not carry over to the
        // next level.
        host.Play(PausedLevel);
        Assert.False(BeatSaber.submissionDisabled);
        Assert.Contains("results screen: Level Cleared | score 230", host.Output);
    }

    [Fact]
    public void TheThresholdsTabIsSavedAndDecidesWhenATriggerIsDown()
    {
        using HostRun host = new HostRun();
        GameplaySetup.instance.Open("PelviVik");
        BSMLParser.Find<SliderSetting>("triggerThreshold").Value = 0.6f;
        // Setting the slider writes the file at once, before any frame is stepped.
        Assert.Contains("\"triggerThreshold\": 0.6", File.ReadAllText("UserData/PelviVik.json"));
        try
        {
            Input.SetAxis("Oculus_CrossPlatform_PrimaryIndexTrigger", 0.5f);
            // A condition that is never true just runs 0.1 s of frames, so per-frame input polling
            // sees the new axis. Against the 0.6 threshold, 0.5 reads as up and 0.7 as down.
            FrameLoop.RunUntil(() => false, 0.1f);
            Assert.False(Inputs.leftTrigger);
            Input.SetAxis("Oculus_CrossPlatform_PrimaryIndexTrigger", 0.7f);
            FrameLoop.RunUntil(() => false, 0.1f);
            Assert.True(Inputs.leftTrigger);
        }
        finally
        {
            // The axis and the slider are reset so that later tests in the process start from a
            // released trigger and a 0.1 threshold.
            Input.SetAxis("Oculus_CrossPlatform_PrimaryIndexTrigger", 0f);
            BSMLParser.Find<SliderSetting>("triggerThreshold").Value = 0.1f;
        }
    }

    [Fact]
    public void AnEditOfTheSettingsFileByAnotherProgramIsReadButTheModsOwnSaveIsNot()
    {
        // Every host run in this process builds another watcher, and Harmony can't patch the store's "<>Serialize"
        // again while a prefix from the generic watcher is on it. The game's quit stops a watcher, so the earlier
        // runs' prefixes come off first.
        string watcher = "com.github.exampleuser.PelviVik.ConfigFileWatcher";
        new Harmony(watcher).UnpatchAll(watcher);
        using HostRun host = new HostRun();
        // The thresholds are kept so that the finally block can restore whatever the file edits
        // leave in memory.
        float trigger = Inputs.triggerThreshold, thumbstick = Inputs.thumbstickThreshold;
        // A second of frames passes before the first write, since an edit within a second of the
        // mod's own save is ignored.
        FrameLoop.RunUntil(() => false, 1f);
        try
        {
            File.WriteAllText("UserData/PelviVik.json", "{ \"triggerThreshold\": 0.8, \"thumbstickThreshold\": 0.3 }");
            // Polled in real time for up to a second. Both values from the file are applied.
            Assert.True(StepInRealTime(() => Inputs.triggerThreshold == 0.8f, 1f));
            Assert.Equal(0.3f, Inputs.thumbstickThreshold);
            GameplaySetup.instance.Open("PelviVik");
            // A tab opened after the edit shows the value from the file.
            Assert.Equal(0.8f, BSMLParser.Find<SliderSetting>("triggerThreshold").Value);

            // An edit within a second of the mod's own save is taken for that save.
            BSMLParser.Find<SliderSetting>("triggerThreshold").Value = 0.6f;
            File.WriteAllText("UserData/PelviVik.json", "{ \"triggerThreshold\": 0.2, \"thumbstickThreshold\": 0.3 }");
            // For 1.5 s the threshold stays at the slider's 0.6 and the file's 0.2 is never
            // applied, so StepInRealTime returns false.
            Assert.False(StepInRealTime(() => Inputs.triggerThreshold != 0.6f, 1.5f));
        }
        finally
        {
            Inputs.triggerThreshold = trigger;
            Inputs.thumbstickThreshold = thumbstick;
        }
    }

    /// <summary>Steps frames at the frame loop's pace in real time, as the file's notice comes in real time.</summary>
    private static bool StepInRealTime(Func<bool> condition, float seconds) => FrameLoop.RunUntil(() =>
    {
        // Sleeping one FrameTime per step makes the frame loop's seconds match wall-clock seconds.
        Thread.Sleep(TimeSpan.FromSeconds(FrameLoop.FrameTime));
        return condition();
    }, seconds);

    [Fact]
    public void TheMenusControllersCameraAndHapticsAreFound()
    {
        using HostRun host = new HostRun();
        // One frame is run before the lookups so that objects found on that frame exist.
        FrameLoop.Step();
        Assert.Equal(UnityEngine.XR.XRNode.LeftHand, BeatSaber.leftVRController.node);
        Assert.Equal(UnityEngine.XR.XRNode.RightHand, BeatSaber.lastSelectedVrController.node);
        Assert.NotNull(BeatSaber.mainCamera);
        Assert.Equal("PelviVik/UINoGlow", BeatSaber.uiNoGlowMaterial.shader.name);
        BeatSaber.PlayHapticFeedback(UnityEngine.XR.XRNode.RightHand, ScriptableObject.CreateInstance<Libraries.HM.HMLib.VR.HapticPresetSO>());
        Assert.Contains("[Game] rumble on RightHand", host.Output);
    }

    [Fact]
    public void ALookupOnANullObjectIsAMissAndARootIsFoundByNameWithInactiveObjects()
    {
        using HostRun host = new HostRun();
        object field = null, property = null;
        // On a null object, each lookup returns false instead of throwing.
        Assert.False(GameObjects.FindField(null, "_headTransform", out field));
        Assert.False(GameObjects.InitializeField(null, "_headTransform", ref field));
        Assert.False(GameObjects.FindProperty(null, "practiceSettings", out property));
        Assert.False(GameObjects.InitializeProperty(null, "practiceSettings", ref property));
        // The final true lets the search include inactive objects.
        Assert.True(GameObjects.FindGameObject("MenuTransitionsHelper", out GameObject root, true));
        Assert.Same(UnityEngine.Object.FindObjectOfType<MenuTransitionsHelper>().gameObject, root);
    }

    [Fact]
    public void ACopiedEngineComponentStaysOnItsNewObject()
    {
        using HostRun host = new HostRun();
        FrameLoop.Step();
        GameObject first = new GameObject("first"), second = new GameObject("second");
        // Both overloads return the copy, which sits on the target object rather than on the
        // camera it came from.
        Assert.Same(first, BeatSaber.mainCamera.CopyComponent(typeof(Camera), first).gameObject);
        Assert.Same(second, BeatSaber.mainCamera.CopyComponent<Camera>(second).gameObject);
    }

    [Fact]
    public void TheTargetTypeOfADeserializedPersistentCallIsCleared()
    {
        using HostRun host = new HostRun();
        PersistentCall call = new PersistentCall();
        // The field is set through reflection to stand for a type name read during
        // deserialization.
        Reflection.SetField(call, "m_TargetAssemblyTypeName", "Type, Assembly");
        call.OnAfterDeserialize();
        Assert.Null(Reflection.GetField<string>(call, "m_TargetAssemblyTypeName"));
    }
}
