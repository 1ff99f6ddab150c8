// Stand-in for the game's own flow, plain: boot (PCInit), the main menu (MainMenu), a level (GameCore) played
// from a small JSON level file in which the player's cut or miss of each note is written, and back to the
// menu with the results. It logs what a player would see or hear as "[Game] ..." lines.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Game
{
    private static readonly AudioManagerSO _audioManager = ScriptableObject.CreateInstance<AudioManagerSO>();
    private static GameplayCoreSceneSetupData _sceneSetupData;
    private static LevelCompletionResults _results;

    static Game()
    {
        SceneManager.SetSceneContents("GameCore", () =>
            new GameObject("GameplayCore").AddComponent<GameplayCoreInstaller>().Setup(_sceneSetupData, _audioManager));
    }

    public static void Boot()
    {
        SceneManager.LoadScene("PCInit");
        Log($"started on {DateTime.Now:yyyy-MM-dd}");
        FrameLoop.Step();
        SceneManager.LoadScene("MainMenu");
        FrameLoop.Step();
    }

    /// <summary>Plays the level of the file to its end or failure, then goes back to the menu.</summary>
    public static LevelCompletionResults PlayLevel(string levelFile)
    {
        LevelFile level = JsonConvert.DeserializeObject<LevelFile>(File.ReadAllText(levelFile));
        _sceneSetupData = new GameplayCoreSceneSetupData(level, new GameplayModifiers(level.songSpeed));
        _results = null;
        SceneManager.LoadScene("GameCore");
        FrameLoop.RunUntil(() => _results != null, level.songLength / level.songSpeed + 10f);
        SceneManager.LoadScene("MainMenu");
        FrameLoop.Step();
        Log($"results: {_results.levelEndStateType}, {_results.goodCutsCount} good cuts, {_results.badCutsCount} bad cuts, {_results.missedCount} missed, max combo {_results.maxCombo}, energy {_results.energy:0.00}");
        return _results;
    }

    internal static void LevelFinished(LevelCompletionResults results) => _results = results;

    internal static void Log(string text) => Console.WriteLine($"[Game] {text}");
}

/// <summary>The level file: the song, its speed, and its notes with what the player does with each.</summary>
public class LevelFile
{
    public string songName = "Song";
    public float songLength;
    public float songSpeed = 1f;
    public List<Note> notes = new List<Note>();

    public class Note
    {
        public float time;
        public PlayerAction player;
    }

    public enum PlayerAction
    {
        GoodCut,
        BadCut,
        Miss
    }
}
