/*
 * Drives the mod inside a hosted game run (HostRun) and checks what a player would see and hear.
 * Each test opens the mod's menu, sets controls through Set, lets any delayed changes run with
 * Wait and then looks at scene objects, the music AudioSource, the host's log or files. The
 * constructor writes four silent two-second WAV files into the game's Music folder before each
 * test. Dispose resets the singleton config and deletes the folders, so no test sees another's
 * settings or files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.MenuButtons;
using HMUI;
using IPA.Utilities;
using RalnoTor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RalnoTorTests : IDisposable
{
    private static readonly string MusicFolder = Path.Combine(UnityGame.InstallPath, "Music");
    private static readonly string NotesFolder = Path.Combine(UnityGame.InstallPath, "CustomNotes");

    /// <summary>
    /// Every test starts with menu.wav, clear.wav, fail.wav and high.wav present, which is the list
    /// the musicFile control is expected to offer.
    /// </summary>
    public RalnoTorTests()
    {
        Directory.CreateDirectory(MusicFolder);
        foreach (string name in new[] { "menu", "clear", "fail", "high" })
        {
            WriteWav(name + ".wav", 2f);
        }
    }

    /// <summary>Gives the saved settings their defaults back, so that later tests find the menu as the game has it.</summary>
    public void Dispose()
    {
        // PluginConfig is reached by reflection; its shared instance comes from the static
        // "instance" property.
        Type configType = typeof(RalnoTorController).Assembly.GetType("RalnoTor.PluginConfig");
        object config = configType.GetProperty("instance").GetValue(null);
        // The true argument lets Activator use a non-public constructor, so a fresh object holds
        // the default values.
        object defaults = Activator.CreateInstance(configType, true);
        // Copying each public instance property from the fresh object onto the shared one resets
        // the settings in place rather than swapping the instance.
        foreach (System.Reflection.PropertyInfo property in configType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
        {
            property.SetValue(config, property.GetValue(defaults));
        }
        Directory.Delete(MusicFolder, true);
        if (Directory.Exists(NotesFolder))
        {
            Directory.Delete(NotesFolder, true);
        }
    }

    /// <summary>A silent mono 8 kHz, 8-bit WAV file of the given length in the game's Music folder.</summary>
    private static void WriteWav(string name, float seconds)
    {
        // One byte per sample at 8000 Hz, so 2 s gives 16000 samples and 16000 data bytes.
        int samples = (int)(seconds * 8000);
        using BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(MusicFolder, name)));
        writer.Write("RIFF".ToCharArray());
        // RIFF chunk size is everything after this field: 4 bytes "WAVE", 24 for the fmt chunk, 8
        // for the data header, plus the samples, e.g. 36 + 16000 = 16036 for 2 s.
        writer.Write(36 + samples);
        writer.Write("WAVEfmt ".ToCharArray());
        // Header values in order: fmt chunk length 16, format 1 (PCM), 1 channel, 8000 Hz, byte
        // rate 8000 (8000 Hz × 1 channel × 1 byte), block align 1, 8 bits per sample.
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(8000);
        writer.Write(8000);
        writer.Write((short)1);
        writer.Write((short)8);
        writer.Write("data".ToCharArray());
        writer.Write(samples);
        // The samples are all zero bytes.
        writer.Write(new byte[samples]);
    }

    /// <summary>
    /// Builds level JSON with four notes at 0.5, 1.0, 1.5 and 2.0 s of a 3 s song, each with the
    /// given player action, e.g. "goodCut" or "miss".
    /// </summary>
    private static string Level(string songName, string player) =>
        $"{{ \"songName\": \"{songName}\", \"songLength\": 3, \"notes\": [" + string.Join(",", Enumerable.Range(1, 4).Select(i => $"{{ \"time\": {i * 0.5}, \"player\": \"{player}\" }}")) + "] }";

    /// <summary>
    /// The condition never holds, so the frame loop simply runs for the full time, letting
    /// frame-driven and delayed work happen.
    /// </summary>
    private static void Wait(float seconds) => FrameLoop.RunUntil(() => false, seconds);

    /// <summary>The player sets the settings screen's control bound to this value.</summary>
    private static void Set(string value, object to)
    {
        // A setting whose control is none of these three kinds is left unchanged without any
        // error.
        switch (BSMLParser.Find<GenericSetting>(value))
        {
            case ListSetting list:
                list.Value = to;
                break;
            case ToggleSetting toggle:
                toggle.Value = (bool)to;
                break;
            case IncrementSetting increment:
                // Convert.ToSingle accepts both int arguments such as 3 and float arguments such
                // as 0.3f.
                increment.Value = Convert.ToSingle(to);
                break;
        }
    }

    /// <summary>
    /// The mod's music is read from the AudioSource on the controller's own GameObject.
    /// </summary>
    private static AudioSource Music => RalnoTorController.instance.GetComponent<AudioSource>();

    /// <summary>
    /// Minimal level handed to the song preview; the preview start position the test expects comes
    /// from how the host treats its 30 s length.
    /// </summary>
    private class PreviewLevel : IPreviewBeatmapLevel
    {
        public string levelID => "custom_level_Preview";

        public string songName => "Preview";

        public float songDuration => 30f;
    }

    [Fact]
    public void TheMenuButtonOpensTheSettingsThatAreSavedWithVersionLicenceAndLinks()
    {
        using HostRun host = new HostRun();
        Assert.Matches(@"\[host\] menu buttons: .*RalnoTor", host.Output);
        MenuButtons.instance.Click("RalnoTor");
        Assert.Equal("RalnoTor", BeatSaberUI.MainFlowCoordinator.shownFlowCoordinator.title);
        string[] texts = Resources.FindObjectsOfTypeAll<CurvedTextMeshPro>().Select(t => t.text).ToArray();
        Assert.Contains("RalnoTor 1.0.0.0", texts);
        Assert.Contains(texts, t => t.Contains("SIL Open Font License"));

        Set("menuPlatform", "Akihabara");
        Set("moreNotes", 3);
        string saved = File.ReadAllText(Path.Combine(UnityGame.UserDataPath, "RalnoTor.json"));
        Assert.Contains("\"menuPlatform\": \"Akihabara\"", saved);
        Assert.Contains("\"moreNotes\": 3", saved);

        // A shell script stands in for the system browser: the BROWSER variable points at it and
        // it appends each URL it receives to the temp file.
        string opened = Path.GetTempFileName();
        string browser = Path.GetTempFileName();
        File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" >> {opened}\n");
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("BROWSER", browser);
        foreach (string link in new[] { "OnTwitterLinkClick", "OnYouTubeLinkClick", "OnModsLinkClick", "OnFanboxLinkClick", "OnPatreonLinkClick" })
        {
            BSMLParser.Find<Button>(link).onClick.Invoke();
        }
        // Waits up to 10 s until all five link clicks have been written.
        SpinWait.SpinUntil(() => File.ReadAllLines(opened).Length == 5, 10000);
        // Sorting ordinally makes the comparison independent of the order in which the URLs
        // arrive.
        Assert.Equal(new[] { "https://fanclub.example/", "https://fanclub.example/posts/1804299", "https://social.example/creator", "https://support.example/creator", "https://video.example/creator" },
            File.ReadAllLines(opened).OrderBy(l => l, StringComparer.Ordinal));
    }

    [Fact]
    public void ThePlatformEnvironmentAndNoteDecorationsChangeHalfASecondAfterTheLastChoice()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("RalnoTor");
        Assert.Equal(new object[] { "Default", "Legacy", "The First", "Origins" }, BSMLParser.Find<ListSetting>("menuEnvironment").values);
        Set("menuPlatform", "Disabled");
        // The first change settles before the timed part starts.
        Wait(0.6f);
        // These five changes follow each other with no wait; 0.4 s later nothing is applied, yet
        // 0.6 s later all of them are, so one delay after the last change covers them all.
        Set("coloredNotes", false);
        Set("onlyLevitatingNotes", true);
        Set("moreNotes", 2);
        Set("menuEnvironment", "Origins");
        Set("menuPlatform", "EmptyRoom");
        Wait(0.4f);
        Assert.Null(GameObject.Find("EmptyRoom"));

        Wait(0.2f);
        Assert.NotNull(GameObject.Find("EmptyRoom"));
        Assert.True(SceneManager.GetSceneByName("OriginsEnvironment").isLoaded);
        Assert.Null(GameObject.Find("MenuEnvironmentCore/DefaultMenuEnvironment"));
        Transform notes = GameObject.Find("MenuEnvironmentCore/Notes").transform;
        string[] shown = Enumerable.Range(0, notes.childCount).Select(notes.GetChild).Where(n => n.gameObject.activeSelf).Select(n => n.name).ToArray();
        // Six active children, all levitating ones, reflect moreNotes 2 together with
        // onlyLevitatingNotes and coloredNotes off.
        Assert.Equal(6, shown.Length);
        Assert.All(shown, name => Assert.StartsWith("LevitatingNote", name));

        Set("coloredNotes", true);
        Set("menuEnvironment", "Default");
        Wait(0.6f);
        shown = Enumerable.Range(0, notes.childCount).Select(notes.GetChild).Where(n => n.gameObject.activeSelf).Select(n => n.name).ToArray();
        Assert.Equal(Enumerable.Repeat("ColoredNote", 6), shown);
        Assert.False(SceneManager.GetSceneByName("OriginsEnvironment").isLoaded);
        Assert.NotNull(GameObject.Find("EmptyRoom"));
    }

    [Fact]
    public void TheGamePlatformStandsInTheLevelOnly()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("RalnoTor");
        Set("menuPlatform", "Disabled");
        Set("gamePlatform", "Akihabara");
        Wait(0.6f);
        bool inLevel = false;
        // The flag is OR-ed so it stays true once the game scene has been seen with the platform,
        // whatever later scene changes occur.
        UnityEngine.Events.UnityAction<Scene, Scene> check = (previous, next) => inLevel |= next.name == "GameCore" && GameObject.Find("Akihabara") != null;
        SceneManager.activeSceneChanged += check;
        try
        {
            host.Play(Level("Platform", "goodCut"));
        }
        finally
        {
            // Unsubscribing in finally keeps the handler from living on into other tests even if
            // Play throws.
            SceneManager.activeSceneChanged -= check;
        }
        Assert.True(inLevel);
        // Back in the menu the game platform must be gone, because menuPlatform is Disabled.
        Assert.Null(GameObject.Find("Akihabara"));
    }

    [Fact]
    public void TheChosenMenuMusicPlaysAtItsVolumeAndReloadFindsNewFiles()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("RalnoTor");
        ListSetting files = BSMLParser.Find<ListSetting>("musicFile");
        // The list has the Disabled entry followed by the Music folder files in ordinal order,
        // with folder-relative paths.
        Assert.Equal(new object[] { "Disabled", "Music/clear.wav", "Music/fail.wav", "Music/high.wav", "Music/menu.wav" }, files.values);
        Set("musicVolume", 0.3f);
        Set("musicFile", "Music/menu.wav");
        // The control shows just the file name without folder or extension.
        Assert.Equal("menu", files.valueText);
        Wait(0.6f);
        Assert.True(Music.isPlaying);
        Assert.Equal(("menu", 2f, 0.3f), (Music.clip.name, Music.clip.length, Music.volume));
        Assert.Contains("[RalnoTor] Debug: Playing 'Music/menu.wav' at volume 0.30", host.Output);

        Set("musicVolume", 0.8f);
        // Volume changes reach the playing source at once, with no delay.
        Assert.Equal(0.8f, Music.volume);
        // The player object's button stops playback.
        GameObject.Find("RalnoTorSongPlayer").GetComponentInChildren<Button>().onClick.Invoke();
        Assert.False(Music.isPlaying);

        WriteWav("new.wav", 1f);
        BSMLParser.Find<Button>("reload_click").onClick.Invoke();
        // Reload rescans the folder and refreshes every file list, including the high-score one.
        Assert.Contains("Music/new.wav", files.values);
        Assert.Contains("Music/new.wav", BSMLParser.Find<ListSetting>("musicFileForHighScore").values);
    }

    [Fact]
    public void TheResultsPlayTheHighScoreClearOrFailMusicAtTheirVolumes()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("RalnoTor");
        Set("musicFile", "Disabled");
        Set("musicFileForClear", "Music/clear.wav");
        Set("musicFileForFail", "Music/fail.wav");
        Set("musicFileForHighScore", "Music/high.wav");
        Set("musicVolumeForClear", 0.4f);
        Set("musicVolumeForFail", 0.6f);
        // A fresh song name ensures the first play sets a new high score.
        string song = "Results" + Guid.NewGuid();

        host.Play(Level(song, "goodCut"));
        Wait(0.1f);
        // The high-score music plays at the clear volume, since no volume of its own is set here.
        Assert.Equal(("high", 0.4f), (Music.clip.name, Music.volume));
        // Replaying with the same result is a clear without a new high score.
        host.Play(Level(song, "goodCut"));
        Wait(0.1f);
        Assert.Equal(("clear", 0.4f), (Music.clip.name, Music.volume));
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Failed, host.Play(Level(song, "miss")).levelEndStateType);
        Wait(0.1f);
        Assert.Equal(("fail", 0.6f), (Music.clip.name, Music.volume));
        Assert.True(Music.isPlaying);
    }

    [Fact]
    public void TheSongPreviewIsSilentOnlyWhileTheModsMusicPlays()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("RalnoTor");
        LevelCollectionViewController levels = Resources.FindObjectsOfTypeAll<LevelCollectionViewController>().Last();
        Set("musicFile", "Music/menu.wav");
        Wait(0.6f);
        levels.SongPlayerCrossfadeToLevelAsync(new PreviewLevel());
        // While the mod's music plays, the game's preview never starts, so its log line is
        // missing.
        Assert.DoesNotContain("[Game] song preview", host.Output);

        Set("musicFile", "Disabled");
        Wait(0.6f);
        levels.SongPlayerCrossfadeToLevelAsync(new PreviewLevel());
        Assert.Contains("[Game] song preview: Preview (preview) from 12.0 s", host.Output);
    }

    [Fact]
    public void EnvironmentLoadsAreLoggedAndCustomNotesFreeTheirBundleAndPrefab()
    {
        Directory.CreateDirectory(NotesFolder);
        // Each line of the note file is read by the host as one asset path.
        File.WriteAllText(Path.Combine(NotesFolder, "Arrows.bloq"), "Notes\nNotes/NoteLeft\nNotes/NoteRight\n");
        using HostRun host = new HostRun();
        Assert.Contains("[RalnoTor] Debug: CustomNote patched", host.Output);
        CustomNotes.Data.CustomNote note = CustomNotes.Plugin.notes.Single();
        // Once the custom note has loaded, its asset bundle is no longer among the loaded bundles.
        Assert.DoesNotContain(note.AssetBundle, AssetBundle.GetAllLoadedAssetBundles());
        GameObject prefab = note.NoteLeft.transform.parent.gameObject;

        host.Play(Level("Notes", "goodCut"));
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // detect, so the prefab's parent is checked to be destroyed after a level.
        Assert.True(prefab == null);

        MenuButtons.instance.Click("RalnoTor");
        // Switching away and back forces the default environment scene to load again, so the
        // logged load can be checked.
        Set("menuEnvironment", "Legacy");
        Wait(0.6f);
        Set("menuEnvironment", "Default");
        Wait(0.6f);
        Assert.Contains("[RalnoTor] Debug: LoadSceneAsync: DefaultEnvironment", host.Output);
    }

    [Fact]
    public void TheCustomNotesWorkaroundComesBackWhenTheModIsEnabledAgain()
    {
        Directory.CreateDirectory(NotesFolder);
        File.WriteAllText(Path.Combine(NotesFolder, "Arrows.bloq"), "Notes\nNotes/NoteLeft\n");
        // The using ends each HostRun at the end of its pass, so the second pass starts the mod
        // again and checks that the bundle is freed once more.
        for (int run = 0; run < 2; run++)
        {
            using HostRun host = new HostRun();
            Assert.DoesNotContain(CustomNotes.Plugin.notes.Single().AssetBundle, AssetBundle.GetAllLoadedAssetBundles());
        }
    }

    [Fact]
    public void TheMenuVolumeLeavesTheResultsMusicAndABrokenFileIsNotPlayed()
    {
        using HostRun host = new HostRun();
        MenuButtons.instance.Click("RalnoTor");
        Set("musicFile", "Disabled");
        Set("musicFileForFail", "Music/fail.wav");
        Set("musicVolumeForFail", 0.6f);
        host.Play(Level("Volume" + Guid.NewGuid(), "miss"));
        Wait(0.1f);
        // Changing the menu volume while results music plays must leave its volume at 0.6.
        Set("musicVolume", 0.2f);
        Assert.Equal(("fail", 0.6f), (Music.clip.name, Music.volume));

        // A text file with a .wav name is offered by reload but fails to load, which is logged and
        // leaves nothing playing.
        File.WriteAllText(Path.Combine(MusicFolder, "broken.wav"), "not a sound");
        BSMLParser.Find<Button>("reload_click").onClick.Invoke();
        Set("musicFileForFail", "Music/broken.wav");
        host.Play(Level("Broken" + Guid.NewGuid(), "miss"));
        Wait(0.1f);
        Assert.Contains("[RalnoTor] Debug: Music 'Music/broken.wav' not loaded: broken is no WAV file", host.Output);
        Assert.False(Music.isPlaying);
    }
}
