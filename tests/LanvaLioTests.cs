using System;
using System.IO;
using System.Linq;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.MenuButtons;
using LanvaLio;
using PelviVik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LanvaLioTests
{
    // Notes at 1, 1.5, 2 and 3 s, a wall from 1 s for 0.5 s; the player pauses at 2.2 s for half a second.
    private const string Level = "{ \"songLength\": 4, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" }, { \"time\": 1.5, \"player\": \"goodCut\" }, { \"time\": 2, \"player\": \"goodCut\" }, { \"time\": 3, \"player\": \"goodCut\" } ], \"obstacles\": [ { \"time\": 1, \"duration\": 0.5 } ], \"pauses\": [ { \"time\": 2.2, \"after\": 0.5, \"then\": \"continue\" } ] }";

    private static T Control<T>(string id) where T : Component => BSMLParser.Find<T>(id);

    private static float SongTime => BeatSaber.audioTimeSyncController.songTime;

    private static float[] NoteTimes => BeatSaber.beatmapObjectManager.activeNotes.Select(n => n.noteData.time).OrderBy(t => t).ToArray();

    /// <summary>Plays the level, doing what is given while the player has it paused.</summary>
    private static LevelCompletionResults PlayPausing(HostRun host, string level, Action whilePaused)
    {
        BeatSaber.didPauseEvent += whilePaused;
        try
        {
            return host.Play(level);
        }
        finally
        {
            BeatSaber.didPauseEvent -= whilePaused;
        }
    }

    private static void SwitchRewinderOn() => Control<ToggleSetting>("rewinderEnabledCheckBox").Value = true;

    [Fact]
    public void TheSettingsScreenShowsOnTheFirstPressAndSavesTurnsOffAndResets()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("LanvaLio");
        Control<ListSetting>("rewindKey").Value = 5;
        Assert.Contains("\"rewindKey\": 5", File.ReadAllText("UserData/LanvaLio.json"));
        Input.SetAxis("VerticalLeftHand", 0.5f);
        FrameLoop.RunUntil(() => false, 0.1f);
        Input.SetAxis("VerticalLeftHand", 0f);
        Assert.Equal("Thumbstick Vertical Value: 0.50", Control<TMPro.TextMeshProUGUI>("thumbstickVerticalText").text);

        Control<Button>("OnResetClick").Press();
        Assert.Contains("\"rewindKey\": 1", File.ReadAllText("UserData/LanvaLio.json"));
        Assert.Equal(1, Control<ListSetting>("rewindKey").Value);

        Control<ToggleSetting>("enabled").Value = false;
        Assert.Null(LanvaLioController.instance);
        Control<ToggleSetting>("enabled").Value = true;
        Assert.NotNull(LanvaLioController.instance);
    }

    [Fact]
    public void ThePausedLevelShowsTheRewinderAtTheLevelBarAndSwitchingItOnDisablesSubmission()
    {
        using HostRun host = new HostRun();
        GameObject panel = null;
        bool[] stepButtonShown = new bool[2];
        LevelCompletionResults results = PlayPausing(host, Level, () =>
        {
            panel = GameObject.Find("LanvaLioFloatingScreen");
            stepButtonShown[0] = Control<Button>("back1000msButton").interactable;
            SwitchRewinderOn();
            stepButtonShown[1] = Control<Button>("back1000msButton").interactable;
        });
        Assert.NotNull(panel);
        Assert.True(panel.transform.position == new Vector3(-0.02f, 0.3f, 2.36f), $"panel at {panel.transform.position}");
        Assert.Equal(new[] { false, true }, stepButtonShown);
        Assert.Equal(new[] { "LanvaLio" }, BeatSaber.submissionDisabledMods);
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Failed, results.levelEndStateType);
        Assert.True(results.modifiedScore < 0);
    }

    [Fact]
    public void SteppingBackWhilePausedBringsBackTheNotesAndWallsOfThatTimeAndTheSliderSeeks()
    {
        using HostRun host = new HostRun();
        float[] notesAfterStep = null, notesAfterSeek = null;
        int wallsAfterStep = -1;
        float stepTime = 0f, noteDistance = 0f;
        LevelCompletionResults results = PlayPausing(host, Level, () =>
        {
            SwitchRewinderOn();
            float pausedAt = SongTime;
            Control<Button>("back1000msButton").Press();
            stepTime = pausedAt - SongTime;
            notesAfterStep = NoteTimes;
            wallsAfterStep = BeatSaber.beatmapObjectManager.activeObstacles.Count;
            Control<SliderWithButtonsSetting>("songTimeSlider").slider.Drag(0.8f);
            notesAfterSeek = NoteTimes;
            Assert.True(BeatSaber.beatmapObjectManager.activeNotes[0].gameObject.activeInHierarchy);
            noteDistance = BeatSaber.beatmapObjectManager.activeNotes[0].noteTransform.localPosition.z;
        });
        Assert.Equal(1f, stepTime, 3);
        Assert.Equal(new[] { 1.5f }, notesAfterStep);
        Assert.Equal(1, wallsAfterStep);
        Assert.Equal(new[] { 1f }, notesAfterSeek);
        Assert.Equal(2f, noteDistance, 3);
        // The notes from 1 s on are cut again after the pause.
        Assert.Equal(7, results.goodCutsCount);
    }

    [Fact]
    public void ThePracticeSpeedSliderSlowsTheSongAndItsPitch()
    {
        using HostRun host = new HostRun();
        string label = null;
        float resumedAt = 0f, finishedAt = 0f;
        Action resumed = () => resumedAt = Time.time;
        Action<LevelCompletionResults> finished = _ => finishedAt = Time.time;
        BeatSaber.pauseDidResumeEvent += resumed;
        BeatSaber.levelDidFinishEvent += finished;
        try
        {
            PlayPausing(host, Level, () =>
            {
                SwitchRewinderOn();
                SliderWithButtonsSetting speed = Control<SliderWithButtonsSetting>("timeScaleSlider");
                speed.slider.Drag(0.5f);
                label = speed.text.text;
            });
        }
        finally
        {
            BeatSaber.pauseDidResumeEvent -= resumed;
            BeatSaber.levelDidFinishEvent -= finished;
        }
        Assert.Equal("50% Speed", label);
        // The last 1.8 s of the song take twice as long.
        Assert.Equal(3.6f, finishedAt - resumedAt, 1);
    }
}
