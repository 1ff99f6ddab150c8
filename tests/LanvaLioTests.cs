/*
 * Drives the LanvaLio mod end to end inside the host. Each test starts a HostRun, may change
 * settings through the mod's menu, and then plays a JSON-described level with host.Play, which
 * returns only when the level ends. During each pause the tests press, toggle and drag the mod's
 * BSML controls, found by id. Later lets a test act over several frames instead of only at the
 * moment of the pause. Static event subscriptions, the Input axes and the settings saved in
 * UserData/LanvaLio.json carry over between tests, so tests undo them in finally blocks, and the
 * assembly runs its tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.MenuButtons;
using LanvaLio;
using PelviVik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every level is played with real frame timing, so the asserted song times carry tolerances, and
/// counts come from the cuts and sounds the host reports.
/// </summary>
public class LanvaLioTests
{
    // Notes at 1, 1.5, 2 and 3 s, a wall from 1 s for 0.5 s; the player pauses at 2.2 s for half a second.
    private const string Level = "{ \"songLength\": 4, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" }, { \"time\": 1.5, \"player\": \"goodCut\" }, { \"time\": 2, \"player\": \"goodCut\" }, { \"time\": 3, \"player\": \"goodCut\" } ], \"obstacles\": [ { \"time\": 1, \"duration\": 0.5 } ], \"pauses\": [ { \"time\": 2.2, \"after\": 0.5, \"then\": \"continue\" } ] }";

    /// <summary>
    /// Looks up the component of type T that the mod's views registered under id. The settings
    /// screen and the pause panel are both reached this way, so an id must belong to a view the
    /// host has built at the time of the call.
    /// </summary>
    private static T Control<T>(string id) where T : Component => BSMLParser.Find<T>(id);

    /// <summary>
    /// Read fresh on each access, so reading it before and after a button press measures how far
    /// the press moved the song.
    /// </summary>
    private static float SongTime => BeatSaber.audioTimeSyncController.songTime;

    /// <summary>
    /// Times of the notes spawned at this moment, sorted ascending, so that assertions do not
    /// depend on spawn order. For example, after stepping from 2.2 s back to 1.2 s with notes
    /// spawned half a second ahead, only the note at 1.5 s is listed.
    /// </summary>
    private static float[] NoteTimes => BeatSaber.beatmapObjectManager.activeNotes.Select(n => n.noteData.time).OrderBy(t => t).ToArray();

    /// <summary>Plays the level, doing what is given while the player has it paused.</summary>
    private static LevelCompletionResults PlayPausing(HostRun host, string level, Action whilePaused)
    {
        // Subscribes before playing, because Play blocks until the level is over. The handler
        // fires at each pause of the level, so a level with several pauses runs it several times.
        BeatSaber.didPauseEvent += whilePaused;
        try
        {
            return host.Play(level);
        }
        finally
        {
            // The event is static, so a handler left attached would also run in the levels of
            // later tests.
            BeatSaber.didPauseEvent -= whilePaused;
        }
    }

    /// <summary>
    /// The step and loop buttons stay non-interactable until this toggle is on, so most pause
    /// actions call this first.
    /// </summary>
    private static void SwitchRewinderOn() => Control<ToggleSetting>("rewinderEnabledCheckBox").Value = true;

    [Fact]
    public void TheSettingsScreenShowsOnTheFirstPressAndSavesTurnsOffResetsAndOpensItsLinks()
    {
        using HostRun host = new HostRun();
        // Opens the mod's settings screen, whose link, key, reset and enable controls are used
        // below.
        MenuButtons.instance.Click("LanvaLio");
        string opened = Path.GetTempFileName();
        string browser = Path.GetTempFileName();
        // The script appends each argument it receives to the opened file, so the URLs the link
        // buttons hand to the browser can be read back.
        File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" >> {opened}\n");
        // Only the owner may read and execute the script, which is enough for the shell to run it.
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // Set only around the presses and cleared in finally, so the variable does not leak into
        // other tests.
        Environment.SetEnvironmentVariable("BROWSER", browser);
        // Button ids on the settings screen; the expected URLs below are sorted, so press order
        // does not matter.
        string[] links = { "OnInformationLinkClick", "OnObleZoLinkClick", "OnTwitterLinkClick", "OnYouTubeLinkClick", "OnFanboxLinkClick", "OnPatreonLinkClick" };
        try
        {
            foreach (string link in links)
            {
                Control<Button>(link).Press();
            }
            // Waits up to 10000 ms for one line per button. The result of SpinUntil is not
            // checked, so a timeout appears as a failed comparison below.
            SpinWait.SpinUntil(() => File.ReadAllLines(opened).Length == links.Length, 10000);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BROWSER", null);
        }
        // Sorted with ordinal comparison to match the expected array, which is already in ordinal
        // order.
        Assert.Equal(new[] { "https://github.com/examplemodder/LanvaLio", "https://github.com/examplemodder/LanvaLio/releases", "https://sampleauthor.fanbox.example/", "https://twitter.com/sampleauthor", "https://www.patreon.com/sampleauthor", "https://www.youtube.com/sampleauthor" },
            File.ReadAllLines(opened).OrderBy(l => l, StringComparer.Ordinal));

        // Changing a setting writes the JSON file at once, with no separate save step.
        Control<ListSetting>("rewindKey").Value = 5;
        Assert.Contains("\"rewindKey\": 5", File.ReadAllText("UserData/LanvaLio.json"));
        Input.SetAxis("VerticalLeftHand", 0.5f);
        // The condition never holds, so this just runs 0.1 s of frames with the stick at 0.5,
        // letting the screen's readout update before the axis is reset.
        FrameLoop.RunUntil(() => false, 0.1f);
        Input.SetAxis("VerticalLeftHand", 0f);
        // The readout shows the axis value with two decimals.
        Assert.Equal("Thumbstick Vertical Value: 0.50", Control<TMPro.TextMeshProUGUI>("thumbstickVerticalText").text);

        // Reset restores the default key index 1, both in the saved file and in the list control
        // on screen.
        Control<Button>("OnResetClick").Press();
        Assert.Contains("\"rewindKey\": 1", File.ReadAllText("UserData/LanvaLio.json"));
        Assert.Equal(1, Control<ListSetting>("rewindKey").Value);

        // Switching the mod off removes the controller instance, and switching it on creates a new
        // one.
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
            // Looked up by name while the level is paused, which is when the mod's floating screen
            // exists.
            panel = GameObject.Find("LanvaLioFloatingScreen");
            // Read once before and once after switching the rewinder on; the step button is
            // expected to be off first and on after.
            stepButtonShown[0] = Control<Button>("back1000msButton").interactable;
            SwitchRewinderOn();
            stepButtonShown[1] = Control<Button>("back1000msButton").interactable;
        });
        Assert.NotNull(panel);
        // Unity's Vector3 equality is approximate, so tiny float errors pass; the message shows
        // the actual position if it fails.
        Assert.True(panel.transform.position == new Vector3(-0.02f, 0.3f, 2.36f), $"panel at {panel.transform.position}");
        Assert.Equal(new[] { false, true }, stepButtonShown);
        // Switching the rewinder on marks score submission disabled under the mod's name.
        Assert.Equal(new[] { "LanvaLio" }, BeatSaber.submissionDisabledMods);
        // With submission off, the level is reported failed with a negative score even though
        // every note was cut.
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
            // Captured right before the press so that stepTime is the exact jump, expected to be 1
            // s.
            float pausedAt = SongTime;
            Control<Button>("back1000msButton").Press();
            stepTime = pausedAt - SongTime;
            notesAfterStep = NoteTimes;
            // The wall from 1 s to 1.5 s is active again at 1.2 s.
            wallsAfterStep = BeatSaber.beatmapObjectManager.activeObstacles.Count;
            // Dragging the slider to 0.8 seeks the song to 0.8 s, where the note at 1 s is
            // spawned.
            Control<SliderWithButtonsSetting>("songTimeSlider").slider.Drag(0.8f);
            notesAfterSeek = NoteTimes;
            // The spawned note must be shown, not only present in the manager's list.
            Assert.True(BeatSaber.beatmapObjectManager.activeNotes[0].gameObject.activeInHierarchy);
            noteDistance = BeatSaber.beatmapObjectManager.activeNotes[0].noteTransform.localPosition.z;
        });
        Assert.Equal(1f, stepTime, 3);
        Assert.Equal(new[] { 1.5f }, notesAfterStep);
        Assert.Equal(1, wallsAfterStep);
        Assert.Equal(new[] { 1f }, notesAfterSeek);
        Assert.Equal(2f, noteDistance, 3);
        // The notes from 1 s on are cut again after the pause, and sound again.
        Assert.Equal(7, results.goodCutsCount);
        // Three cuts before the pause (1, 1.5 and 2 s) plus four after the seek to 0.8 s (1, 1.5,
        // 2 and 3 s) give 7. Splitting the output on the phrase yields one more piece than the
        // number of times it occurs.
        Assert.Equal(7, host.Output.Split("good cut sound").Length - 1);
    }

    [Fact]
    public void ThePracticeSpeedSliderSlowsTheSongAndItsPitch()
    {
        using HostRun host = new HostRun();
        string label = null;
        float resumedAt = 0f, finishedAt = 0f;
        // The resume and finish handlers record the frame clock, and their difference is the real
        // time the rest of the song took.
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
                // A slider value of 0.5 is half speed, and its label reads as a percentage.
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

    [Fact]
    public void TheABLoopPlaysTheSectionAgainUntilSwitchedOff()
    {
        using HostRun host = new HostRun();
        LevelCompletionResults results = PlayPausing(host, Level, () =>
        {
            SwitchRewinderOn();
            // The loop is switched on before its ends are set: back to 1.2 s for the start, then
            // forward to 2.2 s for the end.
            Control<ToggleSetting>("repeatCheckBox").Value = true;
            Control<Button>("back1000msButton").Press();
            Control<Button>("repeatFromButton").Press();
            Control<Button>("forward1000msButton").Press();
            Control<Button>("repeatToButton").Press();
            int loops = 0;
            float last = SongTime;
            Later.EachFrame(() =>
            {
                // A drop of more than half a second between two frames counts as one jump from the
                // loop's end back to its start, since normal play only moves forward.
                loops += SongTime < last - 0.5f ? 1 : 0;
                last = SongTime;
                if (loops == 2)
                {
                    // Switched off in the same frame that returns true, so the step stops as the
                    // level plays on to the end.
                    Control<ToggleSetting>("repeatCheckBox").Value = false;
                }
                return loops == 2;
            });
        });
        // Once through to 2.2 s, twice more from 1.2 s to 2.2 s, then from 1.2 s to the end.
        Assert.Equal(3 + 2 + 3, results.goodCutsCount);
    }

    [Fact]
    public void StepsStopAtTheSongsStartAndLastWholeSecondAndTheLoopKeepsASecondBetweenItsEnds()
    {
        using HostRun host = new HostRun();
        // Adds pauses at 0.5 s and 3.6 s ahead of the one at 2.2 s, so the handler runs at 0.5,
        // 2.2 and 3.6 s in that order, with pause as the index.
        string level = Level.Replace("\"pauses\": [ ", "\"pauses\": [ { \"time\": 0.5, \"after\": 0.2, \"then\": \"continue\" }, { \"time\": 3.6, \"after\": 0.2, \"then\": \"continue\" }, ");
        float[] seen = new float[4];
        int pause = 0;
        PlayPausing(host, level, () =>
        {
            SwitchRewinderOn();
            switch (pause++)
            {
                case 0:
                    // From 0.5 s, a step of one second back stops at 0, not at -0.5.
                    Control<Button>("back1000msButton").Press();
                    seen[0] = SongTime;
                    break;
                case 1:
                    Control<ToggleSetting>("repeatCheckBox").Value = true;
                    // From 2.2 s back to 1.2 s, which becomes the loop start. Dragging the end to
                    // 1.5 s leaves less than a second between them, so the start is pushed down to
                    // 0.5 s.
                    Control<Button>("back1000msButton").Press();
                    Control<Button>("repeatFromButton").Press();
                    Control<SliderWithButtonsSetting>("repeatToSlider").slider.Drag(1.5f);
                    seen[1] = Control<SliderWithButtonsSetting>("repeatFromSlider").Value;
                    // Switched off so the loop does not hold the song between 0.5 s and 1.5 s
                    // before the last pause.
                    Control<ToggleSetting>("repeatCheckBox").Value = false;
                    break;
                case 2:
                    // From 3.6 s, the first step stops at 4, the last whole second of a 4 s song,
                    // and the second step stays at 4.
                    Control<Button>("forward1000msButton").Press();
                    seen[2] = SongTime;
                    Control<Button>("forward1000msButton").Press();
                    seen[3] = SongTime;
                    break;
            }
        });
        Assert.Equal(0f, seen[0]);
        Assert.Equal(0.5f, seen[1], 3);
        Assert.Equal(new[] { 4f, 4f }, seen.Skip(2));
    }

    [Fact]
    public void AFailedLevelIsReviewedFromJustBeforeTheFailWithTheRewinderOnAndNoFail()
    {
        using HostRun host = new HostRun();
        // Every note is missed, so the energy runs out and the level fails before its end.
        LevelCompletionResults failed = host.Play("{ \"songLength\": 4, \"notes\": [ { \"time\": 1, \"player\": \"miss\" }, { \"time\": 1.5, \"player\": \"miss\" }, { \"time\": 2, \"player\": \"miss\" }, { \"time\": 2.5, \"player\": \"miss\" }, { \"time\": 3, \"player\": \"miss\" } ] }");
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Failed, failed.levelEndStateType);
        // The restart button is cloned when the level fails; the active clone is the review
        // button, and Single fails if there are none or several.
        Button review = Resources.FindObjectsOfTypeAll<Button>().Single(b => b.name == "RestartButton(Clone)" && b.isActiveAndEnabled);
        // The label shows the time of the fail as minutes and seconds.
        Assert.Equal("Review with Rewinder at 0:02", review.GetComponentInChildren<HMUI.CurvedTextMeshPro>(true).text);

        float pausedAt = 0f;
        bool rewinderOn = false;
        // On the pause that review starts with, records the song time and the toggle state, then
        // continues so that the level plays out.
        Action continueFromReview = () =>
        {
            pausedAt = SongTime;
            rewinderOn = Control<ToggleSetting>("rewinderEnabledCheckBox").Value;
            BeatSaber.pauseMenuManager.ContinueButtonPressed();
        };
        BeatSaber.didPauseEvent += continueFromReview;
        try
        {
            review.Press();
        }
        finally
        {
            BeatSaber.didPauseEvent -= continueFromReview;
        }
        // Review resumes 0.1 to 0.2 s before the fail, so the fail itself is played again.
        Assert.InRange(pausedAt, failed.endSongTime - 0.2f, failed.endSongTime - 0.1f);
        Assert.True(rewinderOn);
        // No fail while rewinding: the level plays to its end, and is reported failed as submission is off.
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Cleared, BeatSaber.levelEndStateType);
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Failed, BeatSaber.levelCompletionResults.levelEndStateType);
        Assert.Equal(new[] { "LanvaLio" }, BeatSaber.submissionDisabledMods);
    }

    [Fact]
    public void ALevelThatTurnsTheTrackCannotBeRewoundUnlessRestrictionsAreOff()
    {
        using HostRun host = new HostRun();
        // Inserts a 90 degree turn of the track at 0.5 s, which makes the level one the mod
        // restricts.
        string turning = Level.Replace("\"obstacles\"", "\"rotations\": [ { \"time\": 0.5, \"rotation\": 90 } ], \"obstacles\"");
        bool[] seen = null;
        LevelCompletionResults results = PlayPausing(host, turning, () =>
        {
            // Read before SwitchRewinderOn, because that call tries to set the toggle even though
            // it is not interactable.
            bool interactable = Control<ToggleSetting>("rewinderEnabledCheckBox").interactable;
            bool told = Control<TMPro.TextMeshProUGUI>("notSupportRotationMapText").gameObject.activeSelf;
            SwitchRewinderOn();
            seen = new[] { interactable, told, Control<Button>("back1000msButton").interactable };
        });
        Assert.Equal(new[] { false, true, false }, seen);
        // The rewinder never came on, so submission stays enabled and the level clears normally.
        Assert.False(BeatSaber.submissionDisabled);
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Cleared, results.levelEndStateType);

        MenuButtons.instance.Click("LanvaLio");
        // The setting is saved across tests, so finally opens the menu again and turns it back
        // off.
        Control<ToggleSetting>("disableRestrictions").Value = true;
        try
        {
            PlayPausing(host, turning, () =>
            {
                SwitchRewinderOn();
                seen = new[] { Control<Button>("back1000msButton").interactable };
            });
        }
        finally
        {
            MenuButtons.instance.Click("LanvaLio");
            Control<ToggleSetting>("disableRestrictions").Value = false;
        }
        Assert.Equal(new[] { true }, seen);
        Assert.True(BeatSaber.submissionDisabled);
    }

    [Fact]
    public void AThumbstickScrubsTheSongWhilePaused()
    {
        using HostRun host = new HostRun();
        float pausedAt = 0f, scrubbedTo = 0f;
        try
        {
            // The pause is lengthened to one second so that the 45 frames of scrubbing fit in it.
            PlayPausing(host, Level.Replace("\"after\": 0.5", "\"after\": 1"), () =>
            {
                SwitchRewinderOn();
                pausedAt = SongTime;
                // Full downward stick on the left hand scrubs the song backward.
                Input.SetAxis("VerticalLeftHand", -1f);
                int frames = 0;
                Later.EachFrame(() =>
                {
                    // Holds the stick for 45 frames, then releases it and records where the song
                    // stands.
                    if (++frames < 45)
                    {
                        return false;
                    }
                    Input.SetAxis("VerticalLeftHand", 0f);
                    scrubbedTo = SongTime;
                    return true;
                });
            });
        }
        finally
        {
            // The axis is global Input state, so it is reset even if the play throws.
            Input.SetAxis("VerticalLeftHand", 0f);
        }
        // Half a second at the rewind key's speed of 2.
        Assert.Equal(pausedAt - 1f, scrubbedTo, 1);
    }

    [Fact]
    public void TheFreezeKeyStopsAndRestartsTheSongDuringPlay()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("LanvaLio");
        // The pause key index is set to 5, and the trigger axis is pressed below as that key.
        Control<ListSetting>("pauseKey").Value = 5;
        float[] seen = new float[2];
        Action freezeLater = () =>
        {
            int frame = 0;
            Later.EachFrame(() =>
            {
                frame++;
                // The trigger is down only on frames 1 and 40: the first press stops the song and
                // the second starts it again.
                Input.SetAxis("Oculus_CrossPlatform_PrimaryIndexTrigger", frame == 1 || frame == 40 ? 1f : 0f);
                if (frame == 5)
                {
                    seen[0] = SongTime;
                }
                if (frame == 35)
                {
                    seen[1] = SongTime;
                }
                return frame == 45;
            });
        };
        BeatSaber.pauseDidResumeEvent += freezeLater;
        LevelCompletionResults results;
        try
        {
            // The pause action only switches the rewinder on; freezing is done after resume, by
            // freezeLater.
            results = PlayPausing(host, Level, SwitchRewinderOn);
        }
        finally
        {
            BeatSaber.pauseDidResumeEvent -= freezeLater;
            Input.SetAxis("Oculus_CrossPlatform_PrimaryIndexTrigger", 0f);
            MenuButtons.instance.Click("LanvaLio");
            Control<ListSetting>("pauseKey").Value = 0;
        }
        Assert.True(seen[0] > 2.2f);
        Assert.Equal(seen[0], seen[1]);
        // Freezing does not rewind, so each of the four notes is cut once.
        Assert.Equal(4, results.goodCutsCount);
    }

    [Fact]
    public void ThePlayersRecordedPosesAreShownAtTheTimeSteppedTo()
    {
        using HostRun host = new HostRun();
        Transform head = null;
        Action track = () =>
        {
            // Returning inPause ends the step at the first pause, so the recorded poses cover 0 to
            // 2.2 s with x equal to song time.
            head = BeatSaber.gameplayGameObject.transform.Find("Head");
            // The player leans and swings as the song goes on: each is at x = song time.
            Later.EachFrame(() =>
            {
                head.position = new Vector3(SongTime, 1.7f, 0f);
                BeatSaber.saberManager.leftSaber.transform.position = new Vector3(SongTime, 1f, 0.5f);
                return BeatSaber.inPause;
            });
        };
        Vector3 shownHead = default, shownSaber = default;
        BeatSaber.gameSceneLoadedEvent += track;
        try
        {
            PlayPausing(host, Level, () =>
            {
                SwitchRewinderOn();
                // From 2.2 s back to 1.2 s. The poses are read one frame later, after the mod has
                // applied the recorded pose for 1.2 s.
                Control<Button>("back1000msButton").Press();
                Later.EachFrame(() =>
                {
                    shownHead = BeatSaber.playerTransforms.headWorldPos;
                    shownSaber = BeatSaber.saberManager.leftSaber.transform.position;
                    return true;
                });
            });
        }
        finally
        {
            BeatSaber.gameSceneLoadedEvent -= track;
        }
        Assert.Equal(1.2f, shownHead.x, 1);
        Assert.Equal(1.2f, shownSaber.x, 1);
        // The saber's recorded height of 1 is shown unchanged along with its x.
        Assert.Equal(1f, shownSaber.y, 3);
    }

    /// <summary>Moves the player's head each frame of play to x = offset + song time.</summary>
    private static void TrackHead(float offset)
    {
        // Found once per level load and moved every frame after that.
        Transform head = BeatSaber.gameplayGameObject.transform.Find("Head");
        Later.EachFrame(() =>
        {
            // Not moved while paused, so during a pause the position shown is the one the mod
            // sets.
            if (!BeatSaber.inPause)
            {
                head.position = new Vector3(offset + SongTime, 1.7f, 0f);
            }
            // Never reports done, so it keeps running for the rest of the level.
            return false;
        });
    }

    [Fact]
    public void PosesRecordedAtDoubleSpeedAreShownWhereTheHeadWasAtEachTimeSteppedTo()
    {
        using HostRun host = new HostRun();
        var offsets = new System.Collections.Generic.List<float>();
        int pause = 0;
        Action track = () => TrackHead(0f);
        BeatSaber.gameSceneLoadedEvent += track;
        try
        {
            // At twice the speed a frame of play can pass two slots of the recording; the one skipped is filled in.
            PlayPausing(host, Level.Replace("\"pauses\": [ { \"time\": 2.2, \"after\": 0.5,", "\"pauses\": [ { \"time\": 0.5, \"after\": 0.2, \"then\": \"continue\" }, { \"time\": 3, \"after\": 1.5,"), () =>
            {
                SwitchRewinderOn();
                if (pause++ == 0)
                {
                    // At the first pause, at 0.5 s, the speed is doubled for the rest of the play.
                    Control<SliderWithButtonsSetting>("timeScaleSlider").slider.Drag(2f);
                    return;
                }
                // Back past the newest frame of the recording, which has none after it to blend with.
                Control<Button>("back100msButton").Press();
                Later.EachFrame(() =>
                {
                    offsets.Add(BeatSaber.playerTransforms.headWorldPos.x - SongTime);
                    Control<Button>("back10msButton").Press();
                    return offsets.Count == 50;
                });
            });
        }
        finally
        {
            BeatSaber.gameSceneLoadedEvent -= track;
        }
        // At each time stepped to, the head is shown where it was then, filled-in slots too.
        Assert.Equal(50, offsets.Count);
        // Each shown head x must be within 5 ms of song time, since the head was at x = song time
        // while recording.
        Assert.All(offsets, off => Assert.InRange(off, -0.005f, 0.005f));
    }

    [Fact]
    public void NoPoseOfAnEarlierPlayIsShownWhereTheRecordingWasSteppedOver()
    {
        using HostRun host = new HostRun();
        // Poses of the first play sit 100 units off, so any of them shown later would be plain to
        // see.
        float offset = 100f;
        Action track = () => TrackHead(offset);
        BeatSaber.gameSceneLoadedEvent += track;
        float shown = 0f, live = 0f;
        try
        {
            // Renaming the key drops the pauses, so the first play runs straight through.
            host.Play(Level.Replace("\"pauses\"", "\"none\""));
            offset = 0f;
            int pause = 0;
            // Stepped from 1 s to 2 s and played on to 2.5 s, then stepped back to 1.5 s, which this play did not record.
            PlayPausing(host, Level.Replace("\"pauses\": [ { \"time\": 2.2,", "\"pauses\": [ { \"time\": 1, \"after\": 0.2, \"then\": \"continue\" }, { \"time\": 2.5,"), () =>
            {
                SwitchRewinderOn();
                if (pause++ == 0)
                {
                    Control<Button>("forward1000msButton").Press();
                    return;
                }
                // Taken before stepping back; the shown pose must stay at this live position,
                // about 2.5, instead of one from the earlier play at about 101.5.
                live = BeatSaber.gameplayGameObject.transform.Find("Head").position.x;
                Control<Button>("back1000msButton").Press();
                Later.EachFrame(() =>
                {
                    shown = BeatSaber.playerTransforms.headWorldPos.x;
                    return true;
                });
            });
        }
        finally
        {
            BeatSaber.gameSceneLoadedEvent -= track;
        }
        Assert.Equal(live, shown);
        Assert.InRange(shown, 2.4f, 2.6f);
    }

    [Fact]
    public void APracticeLevelStartsWithTheRewinderOnWhenSoSetAndTheUIIsNotBlockedByTheTrack()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("LanvaLio");
        Control<ToggleSetting>("autoEnableOnPractice").Value = true;
        bool[] seen = null;
        try
        {
            // Marks the level as practice, which with the setting on switches the rewinder on
            // without pressing anything.
            PlayPausing(host, Level.Replace("\"songLength\"", "\"practice\": true, \"songLength\""), () =>
            {
                VRUIControls.VRGraphicRaycaster raycaster = new GameObject("Raycaster").AddComponent<VRUIControls.VRGraphicRaycaster>();
                // Collects the toggle state and the raycaster's results on the obstacle layer and
                // the UI layer, expected to be true, true and false.
                seen = new[] { Control<ToggleSetting>("rewinderEnabledCheckBox").Value, raycaster.Raycast(Layers.Obstacle), raycaster.Raycast(Layers.UI) };
            });
        }
        finally
        {
            MenuButtons.instance.Click("LanvaLio");
            Control<ToggleSetting>("autoEnableOnPractice").Value = false;
        }
        Assert.Equal(new[] { true, true, false }, seen);
        Assert.True(BeatSaber.submissionDisabled);
    }

    [Fact]
    public void TheTurnsOfTheTrackAfterTheTimeSteppedBackToAreUndoneAndComeAgain()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("LanvaLio");
        Control<ToggleSetting>("disableRestrictions").Value = true;
        var spawned = new System.Collections.Generic.List<string>();
        // Each note spawn is logged with its time and the y angle of its rotation, rounded to
        // whole degrees; the handler is added again on each scene load.
        Action watch = () => BeatSaber.beatmapObjectManager.noteWasSpawnedEvent += note => spawned.Add($"{note.noteData.time} at {note.transform.localRotation.eulerAngles.y:0}");
        BeatSaber.gameSceneLoadedEvent += watch;
        try
        {
            // The track turns at 1.8 s, after the note of 1.75 s has come and before the one of 2.5 s.
            PlayPausing(host, "{ \"songLength\": 3, \"notes\": [ { \"time\": 1.75, \"player\": \"goodCut\" }, { \"time\": 2.5, \"player\": \"goodCut\" } ], \"rotations\": [ { \"time\": 1.8, \"rotation\": 90 } ], \"pauses\": [ { \"time\": 2.2, \"after\": 0.5, \"then\": \"continue\" } ] }", () =>
            {
                SwitchRewinderOn();
                Control<Button>("back1000msButton").Press();
            });
        }
        finally
        {
            BeatSaber.gameSceneLoadedEvent -= watch;
            MenuButtons.instance.Click("LanvaLio");
            Control<ToggleSetting>("disableRestrictions").Value = false;
        }
        // The first pass spawns the 1.75 s note straight and the 2.5 s note turned. After stepping
        // back from 2.2 s to 1.2 s, both spawn again with the same angles, so the turn was undone
        // and then made again.
        Assert.Equal(new[] { "1.75 at 0", "2.5 at 90", "1.75 at 0", "2.5 at 90" }, spawned);
    }

    [Fact]
    public void SteppingBackWhilePausedUndoesTheTurnOfTheTrackAfterThatTimeAndSteppingOnTurnsItAgain()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("LanvaLio");
        Control<ToggleSetting>("disableRestrictions").Value = true;
        float[] turned = null;
        // Reads the spawn controller's private rotation field, which holds the current turn of the
        // track.
        Func<float> turn = () => PelviVik.Reflection.GetField<float>(BeatSaber.beatmapObjectSpawnController, "_rotation");
        try
        {
            // Paused at 1.5 s, the turn at 1.8 s has come, as the notes come half a second ahead.
            PlayPausing(host, "{ \"songLength\": 3, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" }, { \"time\": 2.5, \"player\": \"goodCut\" } ], \"rotations\": [ { \"time\": 1.8, \"rotation\": 90 } ], \"pauses\": [ { \"time\": 1.5, \"after\": 0.5, \"then\": \"continue\" } ] }", () =>
            {
                SwitchRewinderOn();
                float paused = turn();
                Control<Button>("back1000msButton").Press();
                float back = turn();
                Control<Button>("forward1000msButton").Press();
                // Paused at 1.5 s the turn is 90; back to 0.5 s it is 0; forward to 1.5 s it is 90
                // again.
                turned = new[] { paused, back, turn() };
            });
        }
        finally
        {
            MenuButtons.instance.Click("LanvaLio");
            Control<ToggleSetting>("disableRestrictions").Value = false;
        }
        Assert.Equal(new[] { 90f, 0f, 90f }, turned);
    }

    [Fact]
    public void ALevelWithoutASaberManagerLeavesTheRewinderOutAndTheOtherLevelHandlersRun()
    {
        using HostRun host = new HostRun();
        // Removes the SaberManager that the mod's RewinderManager needs, so its setup fails while
        // the game scene loads.
        Action noSabers = () => UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<SaberManager>());
        bool laterHandlerRan = false;
        Action laterHandler = () => laterHandlerRan = true;
        BeatSaber.gameSceneActiveEvent += noSabers;
        BeatSaber.gameSceneLoadedEvent += laterHandler;
        try
        {
            host.Play("{ \"songLength\": 2, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" } ] }");
        }
        finally
        {
            BeatSaber.gameSceneActiveEvent -= noSabers;
            BeatSaber.gameSceneLoadedEvent -= laterHandler;
        }
        Assert.True(laterHandlerRan);
        // The mod logs the failed setup, yet the handler added after it still runs.
        Assert.Contains("Failed initializing RewinderManager", host.Output);
    }

    /// <summary>Runs a step each frame in the level until it says it is done.</summary>
    private class Later : MonoBehaviour
    {
        /// <summary>
        /// Null once the step has reported done; before that it is called on every frame.
        /// </summary>
        private Func<bool> _step;

        /// <summary>
        /// Each call creates its own GameObject, so several steps can run side by side.
        /// </summary>
        public static void EachFrame(Func<bool> step) => new GameObject("Later").AddComponent<Later>()._step = step;

        private void Update()
        {
            // After the step returns true it is dropped, and later frames do nothing.
            if (_step != null && _step())
            {
                _step = null;
            }
        }
    }
}
