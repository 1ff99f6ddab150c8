// Stand-in for the game's own flow, plain: boot (PCInit), the main menu (MainMenu), a level (GameCore) played
// from a small JSON level file in which the player's cut or miss of each note, and each pause, is written,
// and back to the menu with the results. It logs what a player would see or hear as "[Game] ..." lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HMUI;
using Libraries.HM.HMLib.VR;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using VRUIControls;
using Object = UnityEngine.Object;

public static class Game
{
    private static readonly AudioManagerSO _audioManager = ScriptableObject.CreateInstance<AudioManagerSO>();
    private static readonly StandardLevelScenesTransitionSetupDataSO _standardLevelSetupData = ScriptableObject.CreateInstance<StandardLevelScenesTransitionSetupDataSO>();
    private static readonly MissionLevelScenesTransitionSetupDataSO _missionLevelSetupData = ScriptableObject.CreateInstance<MissionLevelScenesTransitionSetupDataSO>();
    private static readonly MultiplayerLevelScenesTransitionSetupDataSO _multiplayerLevelSetupData = ScriptableObject.CreateInstance<MultiplayerLevelScenesTransitionSetupDataSO>();
    private static readonly MenuScenesTransitionSetupDataSO _menuSetupData = ScriptableObject.CreateInstance<MenuScenesTransitionSetupDataSO>();
    private static readonly BeatmapCharacteristicSO _standardCharacteristic = ScriptableObject.CreateInstance<BeatmapCharacteristicSO>();
    /// <summary>The gong of the game's multiplayer lobby, a silent clip, loaded with the game.</summary>
    private static readonly AudioClip _multiplayerLobbyGong = AudioClip.Create("MultiplayerLobbyGong", 44100 * 3, 2, 44100, false);
    private static GameScenesManager _gameScenesManager;
    private static PlayerDataModel _playerDataModel;
    private static LevelCollectionViewController _levelCollection;
    private static LevelFile _level;
    private static CustomBeatmapLevel _beatmapLevel;
    private static CustomDifficultyBeatmap _difficultyBeatmap;
    private static SoloFreePlayFlowCoordinator _soloFreePlayFlowCoordinator;
    private static LevelCompletionResults _results;
    private static Action _levelFinished;
    /// <summary>
    /// Only these three environments exist here, and each scene holds one empty object of its name,
    /// while the game ships many more environments with their own contents.
    /// </summary>
    private static readonly string[] _environments = { "Default", "Origins", "Fall Out Boy" };

    static Game()
    {
        _standardCharacteristic.serializedName = "Standard";
        // Each scene here is built in code by the method given for it when the scene loads, while
        // the game loads scenes it ships as assets.
        SceneManager.SetSceneContents("PCInit", BuildProjectContext);
        SceneManager.SetSceneContents("MainMenu", BuildMenu);
        SceneManager.SetSceneContents("GameCore", BuildGameCore);
        foreach (string environment in _environments)
        {
            SceneManager.SetSceneContents(environment.Replace(" ", "") + "Environment", () => NewObject(environment.Replace(" ", "") + "Environment"));
        }
    }

    public static MainFlowCoordinator mainFlowCoordinator { get; private set; }

    public static void Boot()
    {
        SceneManager.LoadScene("PCInit");
        Log($"started on {DateTime.Now:yyyy-MM-dd}");
        FrameLoop.Step();
        _gameScenesManager.Transition("MainMenu", _menuSetupData);
    }

    /// <summary>Plays the level of the file from the menu to its end, failure or quit, then goes back to the menu's results.</summary>
    public static LevelCompletionResults PlayLevel(string levelFile) => PlayLevel(JsonConvert.DeserializeObject<LevelFile>(File.ReadAllText(levelFile)));

    internal static LevelCompletionResults PlayLevel(LevelFile levelFile)
    {
        _level = levelFile;
        // The level here comes from the JSON file rather than from the game's level library.
        _beatmapLevel = new CustomBeatmapLevel(_level);
        _difficultyBeatmap = new CustomDifficultyBeatmap(_beatmapLevel, _level.difficulty, new CustomDifficultyBeatmapSet(_standardCharacteristic));
        if (!_soloFreePlayFlowCoordinator.isActivated)
        {
            mainFlowCoordinator.PresentFlowCoordinator(_soloFreePlayFlowCoordinator);
        }
        return PlayLastLevel();
    }

    /// <summary>Plays the last level again, as the results screen's restart button does.</summary>
    internal static LevelCompletionResults PlayLastLevel()
    {
        _results = null;
        CustomBeatmapLevel level = _beatmapLevel;
        // The player leaves the last results and picks the level: its preview plays for a second.
        mainFlowCoordinator.HideResults();
        _levelCollection.SongPlayerCrossfadeToLevelAsync(level);
        FrameLoop.RunUntil(() => false, 1f);
        CustomDifficultyBeatmap difficultyBeatmap = _difficultyBeatmap;
        _soloFreePlayFlowCoordinator.levelSelectionNavigationController.selectedDifficultyBeatmap = difficultyBeatmap;
        Object.FindObjectOfType<MenuTransitionsHelper>().StartStandardLevel("Solo", difficultyBeatmap, level, new GameplayModifiers(_level.songSpeed), _playerDataModel.playerData.playerSpecificSettings, _level.practice ? new PracticeSettings() : null, "Menu");
        // The wait ends when results arrive or after the song's length at its speed plus 10 s plus
        // each pause's wait. For example, a 120 s song at speed 1.5 with one 1 s pause gives 80 +
        // 10 + 1 = 91 s. The game has no such limit and waits on the player.
        FrameLoop.RunUntil(() => _results != null, _level.songLength / _level.songSpeed + 10f + _level.pauses.Sum(p => p.after));
        return EndLevel(difficultyBeatmap, true);
    }

    /// <summary>
    /// Starts a level of the library (its key given) with the modifiers given and returns at once: the level plays as the frame
    /// loop runs, and the frame after its end the game is back at the menu and hands the results to finished.
    /// </summary>
    public static void StartLevel(LevelFile level, BeatmapLevel libraryLevel, BeatmapKey beatmapKey, GameplayModifiers gameplayModifiers, Action<StandardLevelScenesTransitionSetupDataSO, LevelCompletionResults> finished)
    {
        _level = level;
        _results = null;
        _standardLevelSetupData.beatmapLevel = libraryLevel;
        _standardLevelSetupData.beatmapKey = beatmapKey;
        CustomBeatmapLevel beatmapLevel = new CustomBeatmapLevel(_level);
        CustomDifficultyBeatmap difficultyBeatmap = new CustomDifficultyBeatmap(beatmapLevel, _level.difficulty, new CustomDifficultyBeatmapSet(_standardCharacteristic));
        Object.FindObjectOfType<MenuTransitionsHelper>().StartStandardLevel("Solo", difficultyBeatmap, beatmapLevel, gameplayModifiers, _playerDataModel.playerData.playerSpecificSettings, null, "Menu");
        _levelFinished = () =>
        {
            _levelFinished = null;
            finished(_standardLevelSetupData, EndLevel(difficultyBeatmap, false));
        };
    }

    private static LevelCompletionResults EndLevel(CustomDifficultyBeatmap difficultyBeatmap, bool showResults)
    {
        Log($"results: {_results.levelEndStateType}, {_results.goodCutsCount} good cuts, {_results.badCutsCount} bad cuts, {_results.missedCount} missed, max combo {_results.maxCombo}, score {_results.modifiedScore}, energy {_results.energy:0.00}");
        LogHud();
        _standardLevelSetupData.Finish(_results);
        PlayerLevelStatsData stats = _playerDataModel.playerData.GetPlayerLevelStatsData(difficultyBeatmap);
        bool newHighScore = _results.levelEndStateType == LevelCompletionResults.LevelEndStateType.Cleared && _results.modifiedScore > stats.highScore;
        if (newHighScore)
        {
            stats.highScore = _results.modifiedScore;
        }
        _gameScenesManager.Transition("MainMenu", _menuSetupData);
        if (showResults && _results.levelEndAction != LevelCompletionResults.LevelEndAction.Quit)
        {
            mainFlowCoordinator.ShowResults(_results, difficultyBeatmap, newHighScore);
        }
        return _results;
    }

    internal static void LevelFinished(LevelCompletionResults results)
    {
        _results = results;
        if (_levelFinished != null)
        {
            (_gameScenesManager.GetComponent<LevelEnder>() ?? _gameScenesManager.gameObject.AddComponent<LevelEnder>()).end = _levelFinished;
        }
    }

    /// <summary>Ends a level started with StartLevel on the next frame, from outside the level's own objects.</summary>
    private class LevelEnder : MonoBehaviour
    {
        internal Action end;

        private void Update()
        {
            Action action = end;
            end = null;
            action?.Invoke();
        }
    }

    /// <summary>What the HUD's container shows at the level's end: each part with the texts a player sees on it.</summary>
    private static void LogHud()
    {
        Transform container = Object.FindObjectOfType<CoreGameHUDController>()?.transform.Find("Container");
        foreach (Transform part in container != null ? container.Cast<Transform>() : Enumerable.Empty<Transform>())
        {
            IEnumerable<string> texts = part.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.canvasRenderer.GetAlpha() > 0.5f).Select(t => t.text);
            Log($"HUD {part.name}: {string.Join(" | ", texts)}");
        }
    }

    /// <summary>The game closes: Unity raises Application.quitting.</summary>
    public static void Quit() => Application.Quit();

    internal static void Log(string text) => Console.WriteLine($"[Game] {text}");

    private static GameObject NewObject(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    private static void BuildProjectContext()
    {
        if (_gameScenesManager != null)
        {
            return;
        }
        _gameScenesManager = NewObject("ProjectContext(Clone)").AddComponent<GameScenesManager>();
        _playerDataModel = NewObject("PlayerDataModel(Clone)").AddComponent<PlayerDataModel>();
        PlatformLeaderboardsModel leaderboards = NewObject("PlatformLeaderboardsModel(Clone)").AddComponent<PlatformLeaderboardsModel>();
        leaderboards.Init(ScriptableObject.CreateInstance<GameplayModifiersModelSO>(), new LocalPlatformUserModel());
        Object.DontDestroyOnLoad(_gameScenesManager);
        Object.DontDestroyOnLoad(_playerDataModel);
        Object.DontDestroyOnLoad(leaderboards);
    }

    private static void BuildMenu()
    {
        GameObject menuCore = NewObject("MenuCore", NewObject("Wrapper").transform);
        NewObject("MenuPlayerController", menuCore.transform).AddComponent<MenuPlayerController>();
        GameObject camera = NewObject("MainCamera", menuCore.transform);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        NewObject("MenuTransitionsHelper").AddComponent<MenuTransitionsHelper>().Init(_standardLevelSetupData, _missionLevelSetupData, _multiplayerLevelSetupData, _gameScenesManager);
        GameObject eventSystem = NewObject("EventSystem");
        VRController left = NewObject("ControllerLeft", menuCore.transform).AddComponent<VRController>();
        VRController right = NewObject("ControllerRight", menuCore.transform).AddComponent<VRController>();
        IVRPlatformHelper platformHelper = new OpenVRHelper();
        left.Init(XRNode.LeftHand, platformHelper);
        right.Init(XRNode.RightHand, platformHelper);
        eventSystem.AddComponent<VRInputModule>().Init(ScriptableObject.CreateInstance<HapticPresetSO>(), eventSystem.AddComponent<HapticFeedbackManager>());
        eventSystem.AddComponent<VRPointer>().Init(left, right);
        eventSystem.AddComponent<EventSystem>();
        NewObject("PerformanceTestLevelButton", menuCore.transform).AddComponent<SimpleLevelStarter>();
        GameObject environmentCore = NewObject("MenuEnvironmentCore");
        GameObject defaultEnvironment = NewObject("DefaultMenuEnvironment", environmentCore.transform);
        foreach (string part in new[] { "Floor", "Notes", "PileOfNotes", "MenuFogRing" })
        {
            NewObject(part, defaultEnvironment.transform);
        }
        GameObject notes = NewObject("Notes", environmentCore.transform);
        foreach (string note in new[] { "Note", "Note", "LevitatingNote", "LevitatingNote" })
        {
            NewObject(note, notes.transform);
        }
        EnvironmentsListSO environments = ScriptableObject.CreateInstance<EnvironmentsListSO>();
        environments.environmentInfos = _environments.Select(name =>
        {
            EnvironmentInfoSO info = ScriptableObject.CreateInstance<EnvironmentInfoSO>();
            info.environmentName = name == "Default" ? "The First" : name;
            info.sceneInfo = ScriptableObject.CreateInstance<SceneInfo>();
            info.sceneInfo.sceneName = name.Replace(" ", "") + "Environment";
            return info;
        }).ToArray();
        SongPreviewPlayer songPreviewPlayer = NewObject("SongPreviewPlayer", menuCore.transform).AddComponent<SongPreviewPlayer>();
        NewObject("BasicUIAudioManager", menuCore.transform).AddComponent<BasicUIAudioManager>();
        GameObject screenSystem = NewObject("ScreenSystem", NewObject("UI", menuCore.transform).transform);
        screenSystem.AddComponent<ScreenSystem>();
        GameObject screens = NewObject("MainScreen", NewObject("ScreenContainer", screenSystem.transform).transform);
        NewObject("EnvironmentOverrideSettingsPanel", screens.transform).AddComponent<EnvironmentOverrideSettingsPanelController>().Init(environments);
        _levelCollection = NewObject("LevelCollectionViewController", screens.transform).AddComponent<LevelCollectionViewController>();
        _levelCollection.Init(songPreviewPlayer);
        _levelCollection.gameObject.SetActive(false);
        GameObject avatarEditor = NewObject("BeatAvatarEditorViewController", screens.transform);
        avatarEditor.AddComponent<BeatSaber.BeatAvatarAdapter.AvatarEditor.BeatAvatarEditorViewController>();
        GameObject avatar = NewObject("AvatarTweenController", avatarEditor.transform);
        avatar.AddComponent<BeatSaber.BeatAvatarAdapter.AvatarEditor.AvatarTweenController>();
        avatar.AddComponent<BeatSaber.BeatAvatarSDK.BeatAvatarVisualController>();
        NewObject("Head", avatar.transform);
        NewObject("LeftHand", avatar.transform);
        NewObject("RightHand", avatar.transform);
        avatarEditor.SetActive(false);
        GameplaySetupViewController gameplaySetup = NewObject("GameplaySetupViewController", screens.transform).AddComponent<GameplaySetupViewController>();
        NewObject("GameplayModifiersPanelController", gameplaySetup.transform).AddComponent<GameplayModifiersPanelController>();
        gameplaySetup.gameObject.SetActive(false);
        MainMenuViewController mainMenu = NewObject("MainMenuViewController", screens.transform).AddComponent<MainMenuViewController>();
        ResultsViewController results = NewObject("StandardLevelResultsViewController", screens.transform).AddComponent<ResultsViewController>();
        results.gameObject.SetActive(false);
        mainFlowCoordinator = NewObject("MainFlowCoordinator", screens.transform).AddComponent<MainFlowCoordinator>();
        mainFlowCoordinator.Init(mainMenu, results);
        mainFlowCoordinator.PresentedOnScreen();
        _soloFreePlayFlowCoordinator = NewObject("SoloFreePlayFlowCoordinator", screens.transform).AddComponent<SoloFreePlayFlowCoordinator>();
        _soloFreePlayFlowCoordinator.Init(results);
        _soloFreePlayFlowCoordinator.levelSelectionNavigationController = NewObject("LevelSelectionNavigationController", screens.transform).AddComponent<LevelSelectionNavigationController>();
        _soloFreePlayFlowCoordinator._platformLeaderboardViewController = NewObject("PlatformLeaderboardViewController", screens.transform).AddComponent<PlatformLeaderboardViewController>();
        _soloFreePlayFlowCoordinator.levelSelectionNavigationController.gameObject.SetActive(false);
        _soloFreePlayFlowCoordinator._platformLeaderboardViewController.gameObject.SetActive(false);
        NewObject("PartyFreePlayFlowCoordinator", screens.transform).AddComponent<PartyFreePlayFlowCoordinator>().Init(results);
        BuildSettingsTemplates(NewObject("SettingsTemplates", screens.transform));
    }

    /// <summary>The settings screens' controls, hidden until their screens show: the render scale list and the rotation slider.</summary>
    private static void BuildSettingsTemplates(GameObject templates)
    {
        templates.SetActive(false);
        GameObject scale = new GameObject("VRRenderingScale", typeof(RectTransform), typeof(LayoutElement), typeof(FormattedFloatListSettingsValueController));
        scale.transform.SetParent(templates.transform);
        new GameObject("ValuePicker", typeof(RectTransform)).transform.SetParent(scale.transform);
        GameObject nameText = new GameObject("NameText", typeof(RectTransform), typeof(TextMeshProUGUI));
        nameText.transform.SetParent(scale.transform);
        GameObject rotation = NewObject("RotationX", templates.transform);
        GameObject slider = new GameObject("Slider", typeof(RectTransform));
        slider.transform.SetParent(rotation.transform);
        foreach (string button in new[] { "IncButton", "DecButton" })
        {
            new GameObject(button, typeof(RectTransform), typeof(Button)).transform.SetParent(slider.transform);
        }
        new GameObject("ValueText", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(slider.transform);
        slider.AddComponent<CustomFormatRangeValuesSlider>();
    }

    private static void BuildGameCore()
    {
        PracticeSettings practice = _standardLevelSetupData.practiceSettings;
        GameplayModifiers modifiers = practice != null ? new GameplayModifiers(practice.songSpeedMul) : _standardLevelSetupData.gameplayModifiers;
        GameplayCoreSceneSetupData sceneSetupData = new GameplayCoreSceneSetupData(_level, modifiers, _standardLevelSetupData.difficultyBeatmap, _standardLevelSetupData.previewBeatmapLevel);
        BS_Utils.Plugin.LevelData.Set(sceneSetupData, BS_Utils.Gameplay.Mode.Standard);
        NewObject("StandardGameplay", NewObject("Wrapper").transform).AddComponent<GameplayCoreInstaller>().Setup(sceneSetupData, _audioManager);
        GameObject environment = NewObject("Environment");
        NewObject("CoreGameHUD", environment.transform).AddComponent<CoreGameHUDController>();
        NewObject("FlyingGameHUD", environment.transform).AddComponent<FlyingGameHUDRotation>();
        NewObject("NoteCutScoreSpawner(Clone)").AddComponent<NoteCutScoreSpawner>();
        GameObject missed = NewObject("MissedNoteEffectSpawner(Clone)");
        missed.AddComponent<MissedNoteEffectSpawner>();
        missed.AddComponent<FlyingSpriteSpawner>();
        NewObject("NoteCutSoundEffectManager").AddComponent<NoteCutSoundEffectManager>();
    }
}

/// <summary>The level file: the song, its speed, its notes with what the player does with each, its walls and turns, and the player's pauses.</summary>
public class LevelFile : IBeatmapLevelData
{
    public string songName = "Song";
    public float songLength;
    public float songSpeed = 1f;
    public BeatmapDifficulty difficulty = BeatmapDifficulty.Expert;
    /// <summary>Played from the practice screen.</summary>
    public bool practice;
    public List<Note> notes = new List<Note>();
    public List<Obstacle> obstacles = new List<Obstacle>();
    public List<Rotation> rotations = new List<Rotation>();
    public List<Pause> pauses = new List<Pause>();
    public List<string> requirements = new List<string>();

    /// <summary>A wall from "time" for "duration" seconds.</summary>
    public class Obstacle
    {
        public float time;
        public float duration;
    }

    /// <summary>From "time" on, notes come from "rotation" degrees around the player (90 and 360 degree levels).</summary>
    public class Rotation
    {
        public float time;
        public float rotation;
    }

    public class Note
    {
        public float time;
        public bool bomb;
        public PlayerAction player;
    }

    public enum PlayerAction
    {
        GoodCut,
        BadCut,
        Miss
    }

    /// <summary>At song time "time" the player pauses; "after" seconds later presses continue or menu.</summary>
    public class Pause
    {
        public float time;
        public float after = 1f;
        public PauseAction then;
    }

    public enum PauseAction
    {
        Continue,
        Menu
    }
}

/// <summary>The stand-in's own: the player of the level file, who pauses and presses the pause menu's buttons when it says.</summary>
public class PlayerInput : MonoBehaviour
{
    private readonly Queue<LevelFile.Pause> _pauses = new Queue<LevelFile.Pause>();
    private PauseController _pauseController;
    private PauseMenuManager _pauseMenuManager;
    private AudioTimeSyncController _audioTimeSyncController;
    private LevelFile.Pause _current;
    private float _pausedAt;

    internal void Init(LevelFile level, PauseController pauseController, PauseMenuManager pauseMenuManager, AudioTimeSyncController audioTimeSyncController)
    {
        foreach (LevelFile.Pause pause in level.pauses.OrderBy(p => p.time))
        {
            _pauses.Enqueue(pause);
        }
        _pauseController = pauseController;
        _pauseMenuManager = pauseMenuManager;
        _audioTimeSyncController = audioTimeSyncController;
    }

    private void Update()
    {
        // A pause here starts on the first frame whose song time reaches the next listed time, but
        // only while the song plays and no earlier pause is still pending. Continue or menu is
        // then pressed after that pause's wait in unscaled time, while in the game the player
        // presses these buttons.
        if (_current == null && _pauses.Count > 0 && _audioTimeSyncController.state == AudioTimeSyncController.State.Playing && _audioTimeSyncController.songTime >= _pauses.Peek().time)
        {
            _current = _pauses.Dequeue();
            _pausedAt = Time.unscaledTime;
            _pauseController.Pause();
        }
        else if (_current != null && Time.unscaledTime >= _pausedAt + _current.after)
        {
            LevelFile.PauseAction action = _current.then;
            _current = null;
            if (action == LevelFile.PauseAction.Menu)
            {
                _pauseMenuManager.MenuButtonPressed();
            }
            else
            {
                _pauseMenuManager.ContinueButtonPressed();
            }
        }
    }
}
