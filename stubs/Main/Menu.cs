// Stand-in for the game's boot and menu parts, plain: the scene transitions (GameScenesManager), the level
// setup data a level starts from, the player's data and high scores, the leaderboard model, the menu's
// flow coordinator, its buttons, the environments, the level list with its song preview, the solo free-play
// screen, and the results screen shown when a level ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

/// <summary>Moves between the menu and a level: tells who listens when a transition starts and when it is done.</summary>
public class GameScenesManager : MonoBehaviour
{
    private readonly DiContainer _container = new DiContainer();

    public event Action<float> transitionDidStartEvent;

    public event Action<ScenesTransitionSetupDataSO, DiContainer> transitionDidFinishEvent;

    /// <summary>
    /// A level's scene is loaded beside the menu, whose objects wait inactive until the level's scene is
    /// unloaded again; any other scene replaces all.
    /// </summary>
    internal void Transition(string sceneName, ScenesTransitionSetupDataSO setupData)
    {
        // Unlike the game, whose scene transitions load in the background behind a fade and finish
        // frames later, this stub does the whole switch inside the call, so
        // transitionDidFinishEvent is raised before Transition returns.
        transitionDidStartEvent?.Invoke(0.7f);
        Scene menu = SceneManager.GetSceneByName("MainMenu");
        Scene level = SceneManager.GetSceneByName("GameCore");
        if (sceneName == "GameCore" && menu.IsValid())
        {
            SetRootsActive(menu, false);
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
        }
        else if (sceneName == "MainMenu" && menu.IsValid() && level.IsValid())
        {
            SceneManager.UnloadSceneAsync(level);
            SetRootsActive(menu, true);
            SceneManager.SetActiveScene(menu);
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
        FrameLoop.Step();
        transitionDidFinishEvent?.Invoke(setupData, _container);
    }

    private static void SetRootsActive(Scene scene, bool active)
    {
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            root.SetActive(active);
        }
    }
}

public class ScenesTransitionSetupDataSO : ScriptableObject
{
}

public class MenuScenesTransitionSetupDataSO : ScenesTransitionSetupDataSO
{
}

public class StandardLevelScenesTransitionSetupDataSO : ScenesTransitionSetupDataSO
{
    public event Action<StandardLevelScenesTransitionSetupDataSO, LevelCompletionResults> didFinishEvent;

    public string gameMode { get; private set; }

    public IDifficultyBeatmap difficultyBeatmap { get; private set; }

    public IPreviewBeatmapLevel previewBeatmapLevel { get; private set; }

    public GameplayModifiers gameplayModifiers { get; private set; }

    public PracticeSettings practiceSettings { get; set; }

    public BeatmapKey beatmapKey { get; set; }

    public BeatmapLevel beatmapLevel { get; set; }

    public IReadonlyBeatmapData transformedBeatmapData { get; set; }

    /// <summary>
    /// This stub keeps only the game mode, beatmap, preview level, modifiers and practice settings.
    /// playerSpecificSettings and backButtonText are ignored, whereas the game's setup data keeps
    /// them for the level it starts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(string gameMode, IDifficultyBeatmap difficultyBeatmap, IPreviewBeatmapLevel previewBeatmapLevel, GameplayModifiers gameplayModifiers, PlayerSpecificSettings playerSpecificSettings, PracticeSettings practiceSettings, string backButtonText)
    {
        this.gameMode = gameMode;
        this.difficultyBeatmap = difficultyBeatmap;
        this.previewBeatmapLevel = previewBeatmapLevel;
        this.gameplayModifiers = gameplayModifiers;
        this.practiceSettings = practiceSettings;
    }

    public void Finish(LevelCompletionResults levelCompletionResults) => didFinishEvent?.Invoke(this, levelCompletionResults);
}

public class MissionLevelScenesTransitionSetupDataSO : ScenesTransitionSetupDataSO
{
    public event Action<MissionLevelScenesTransitionSetupDataSO, MissionCompletionResults> didFinishEvent;

    /// <summary>
    /// The body is empty in this stub, while the game's Init stores the mission's level data for
    /// the coming transition. Nothing in this class raises didFinishEvent, so a listener here never
    /// hears a mission end.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(string missionId, IDifficultyBeatmap difficultyBeatmap, IPreviewBeatmapLevel previewBeatmapLevel, GameplayModifiers gameplayModifiers, PlayerSpecificSettings playerSpecificSettings, string backButtonText)
    {
    }
}

public class MultiplayerLevelScenesTransitionSetupDataSO : ScenesTransitionSetupDataSO
{
    public event Action<MultiplayerLevelScenesTransitionSetupDataSO, MultiplayerResultsData> didFinishEvent;

    /// <summary>
    /// The body is empty in this stub, while the game's Init stores the multiplayer level's data.
    /// Nothing in this class raises didFinishEvent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(string gameMode, IPreviewBeatmapLevel previewBeatmapLevel, IDifficultyBeatmap difficultyBeatmap, GameplayModifiers gameplayModifiers, PlayerSpecificSettings playerSpecificSettings, PracticeSettings practiceSettings)
    {
    }
}

public class TutorialScenesTransitionSetupDataSO : ScenesTransitionSetupDataSO
{
    /// <summary>
    /// The body is empty in this stub, while the game's tutorial setup data keeps the player's
    /// settings.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(PlayerSpecificSettings playerSpecificSettings)
    {
    }
}

public class MissionCompletionResults
{
    public LevelCompletionResults levelCompletionResults;
}

public class MultiplayerLevelCompletionResults
{
    public LevelCompletionResults levelCompletionResults;
}

public class MultiplayerPlayerResultsData
{
    public MultiplayerLevelCompletionResults multiplayerLevelCompletionResults;
}

public class MultiplayerResultsData
{
    public MultiplayerPlayerResultsData localPlayerResultData;
}

public class MultiplayerController : MonoBehaviour
{
    public enum State
    {
        None,
        LoadingSong,
        Intro,
        Gameplay,
        Outro,
        Finished
    }

    public event Action<State> stateChangedEvent;
}

public class MultiplayerLocalActivePlayerInGameMenuViewController : MonoBehaviour
{
    /// <summary>
    /// This does nothing in the stub, while the game's HideMenu hides the in-game menu of the local
    /// player.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideMenu()
    {
    }
}

/// <summary>Starts levels from the menu with the setup data kept by the game.</summary>
public class MenuTransitionsHelper : MonoBehaviour
{
    private StandardLevelScenesTransitionSetupDataSO _standardLevelScenesTransitionSetupData;
    private MissionLevelScenesTransitionSetupDataSO _missionLevelScenesTransitionSetupData;
    private MultiplayerLevelScenesTransitionSetupDataSO _multiplayerLevelScenesTransitionSetupData;
    private GameScenesManager _gameScenesManager;

    internal void Init(StandardLevelScenesTransitionSetupDataSO standard, MissionLevelScenesTransitionSetupDataSO mission, MultiplayerLevelScenesTransitionSetupDataSO multiplayer, GameScenesManager gameScenesManager)
    {
        _standardLevelScenesTransitionSetupData = standard;
        _missionLevelScenesTransitionSetupData = mission;
        _multiplayerLevelScenesTransitionSetupData = multiplayer;
        _gameScenesManager = gameScenesManager;
    }

    public void StartStandardLevel(string gameMode, IDifficultyBeatmap difficultyBeatmap, IPreviewBeatmapLevel previewBeatmapLevel, GameplayModifiers gameplayModifiers, PlayerSpecificSettings playerSpecificSettings, PracticeSettings practiceSettings, string backButtonText)
    {
        _standardLevelScenesTransitionSetupData.Init(gameMode, difficultyBeatmap, previewBeatmapLevel, gameplayModifiers, playerSpecificSettings, practiceSettings, backButtonText);
        _gameScenesManager.Transition("GameCore", _standardLevelScenesTransitionSetupData);
    }
}

public class MenuPlayerController : MonoBehaviour
{
    private Transform _headTransform;

    private void Awake() => _headTransform = new GameObject("MenuMainCamera").transform;
}

public class PlayerSpecificSettings
{
    public bool noTextsAndHuds { get; internal set; }
}

public class PlayerLevelStatsData
{
    public int highScore { get; internal set; }
}

public class PlayerData
{
    private readonly Dictionary<string, PlayerLevelStatsData> _levelsStatsData = new Dictionary<string, PlayerLevelStatsData>();

    public PlayerSpecificSettings playerSpecificSettings { get; } = new PlayerSpecificSettings();

    public GameplayModifiers gameplayModifiers { get; private set; } = new GameplayModifiers(1f);

    public ColorSchemesSettings colorSchemesSettings { get; } = new ColorSchemesSettings();

    public OverrideEnvironmentSettings overrideEnvironmentSettings { get; } = new OverrideEnvironmentSettings();

    public PlayerAllOverallStatsData playerAllOverallStatsData { get; } = new PlayerAllOverallStatsData();

    public BeatmapCharacteristicSO lastSelectedBeatmapCharacteristic { get; private set; }

    public BeatmapDifficulty lastSelectedBeatmapDifficulty { get; private set; }

    public void SetGameplayModifiers(GameplayModifiers gameplayModifiers) => this.gameplayModifiers = gameplayModifiers;

    public void SetLastSelectedBeatmapCharacteristic(BeatmapCharacteristicSO beatmapCharacteristic) => lastSelectedBeatmapCharacteristic = beatmapCharacteristic;

    public void SetLastSelectedBeatmapDifficulty(BeatmapDifficulty beatmapDifficulty) => lastSelectedBeatmapDifficulty = beatmapDifficulty;

    public PlayerLevelStatsData GetOrCreatePlayerLevelStatsData(ref BeatmapKey beatmapKey)
    {
        string key = beatmapKey.levelId + beatmapKey.beatmapCharacteristic?.serializedName + beatmapKey.difficulty;
        if (!_levelsStatsData.TryGetValue(key, out PlayerLevelStatsData stats))
        {
            _levelsStatsData[key] = stats = new PlayerLevelStatsData();
        }
        return stats;
    }

    public PlayerLevelStatsData GetPlayerLevelStatsData(IDifficultyBeatmap difficultyBeatmap) =>
        GetPlayerLevelStatsData(difficultyBeatmap.level.levelID, difficultyBeatmap.difficulty, difficultyBeatmap.parentDifficultyBeatmapSet.beatmapCharacteristic);

    public PlayerLevelStatsData GetPlayerLevelStatsData(string levelID, BeatmapDifficulty difficulty, BeatmapCharacteristicSO beatmapCharacteristic)
    {
        string key = levelID + beatmapCharacteristic.serializedName + difficulty;
        if (!_levelsStatsData.TryGetValue(key, out PlayerLevelStatsData stats))
        {
            _levelsStatsData[key] = stats = new PlayerLevelStatsData();
        }
        return stats;
    }
}

public class PlayerDataModel : MonoBehaviour
{
    public PlayerData playerData { get; } = new PlayerData();

    /// <summary>The game stand-in keeps the player's data in memory only: nothing to write.</summary>
    public void Save()
    {
    }
}

public interface IPlatformUserModel
{
}

/// <summary>The local player, signed in to no platform: known by the name of the machine's user.</summary>
public class LocalPlatformUserModel : IPlatformUserModel
{
    public System.Threading.Tasks.Task<UserInfo> GetUserInfo() => System.Threading.Tasks.Task.FromResult(new UserInfo("local-" + Environment.UserName, Environment.UserName));
}

public class UserInfo
{
    public UserInfo(string platformUserId, string userName)
    {
        this.platformUserId = platformUserId;
        this.userName = userName;
    }

    public string platformUserId { get; }

    public string userName { get; }
}

public class GameplayModifierParamsSO : ScriptableObject
{
    public float multiplier { get; internal set; }

    public string modifierNameLocalizationKey { get; internal set; }

    /// <summary>True for a modifier whose multiplier counts only while its condition holds (no fail, at 0 energy).</summary>
    public bool multiplierConditionallyValid { get; internal set; }
}

public class GameplayModifiersModelSO : ScriptableObject
{
    /// <summary>
    /// Only the song speed yields a parameter here: Faster 0.08, SuperFast 0.1, Slower -0.3, and
    /// none at Normal. The game also adds one for each other enabled modifier, such as no fail or
    /// ghost notes, so with this stub those choices leave the score unchanged.
    /// </summary>
    public List<GameplayModifierParamsSO> CreateModifierParamsList(GameplayModifiers gameplayModifiers)
    {
        float multiplier = gameplayModifiers.songSpeed switch
        {
            GameplayModifiers.SongSpeed.Faster => 0.08f,
            GameplayModifiers.SongSpeed.SuperFast => 0.1f,
            GameplayModifiers.SongSpeed.Slower => -0.3f,
            _ => 0f
        };
        List<GameplayModifierParamsSO> list = new List<GameplayModifierParamsSO>();
        if (multiplier != 0f)
        {
            GameplayModifierParamsSO songSpeed = CreateInstance<GameplayModifierParamsSO>();
            songSpeed.multiplier = multiplier;
            songSpeed.modifierNameLocalizationKey = gameplayModifiers.songSpeed switch
            {
                GameplayModifiers.SongSpeed.Faster => "MODIFIER_FASTER_SONG",
                GameplayModifiers.SongSpeed.SuperFast => "MODIFIER_SUPER_FAST_SONG",
                _ => "MODIFIER_SLOWER_SONG"
            };
            list.Add(songSpeed);
        }
        return list;
    }

    /// <summary>
    /// The energy argument is ignored in this stub, so a conditionally valid multiplier always
    /// counts, whereas the game applies it only once energy has reached zero. For example, 100000
    /// on SuperFast gives 100000 × (1 + 0.1) = 110000, and a sum below -1 is clamped so the score
    /// never goes under 0.
    /// </summary>
    public int GetModifiedScoreForGameplayModifiers(int multipliedScore, List<GameplayModifierParamsSO> modifierParams, float energy)
    {
        return (int)Math.Round(multipliedScore * Math.Max(0f, 1f + modifierParams.Sum(p => p.multiplier)));
    }
}

/// <summary>The modifiers panel beside the level list.</summary>
/// <summary>A menu button that starts a level of the game's own: the short test level that shows the HUD.</summary>
public class SimpleLevelStarter : MonoBehaviour
{
    protected void StartLevel()
    {
        LevelFile testLevel = new LevelFile { songName = "Performance Test", songLength = 4f };
        for (float time = 1f; time < 4f; time += 0.5f)
        {
            testLevel.notes.Add(new LevelFile.Note { time = time, player = LevelFile.PlayerAction.GoodCut });
        }
        Game.PlayLevel(testLevel);
    }
}

public class PlatformLeaderboardsModel : MonoBehaviour
{
    private GameplayModifiersModelSO _gameplayModifiersModel;
    private IPlatformUserModel _platformUserModel;

    internal void Init(GameplayModifiersModelSO gameplayModifiersModel, IPlatformUserModel platformUserModel)
    {
        _gameplayModifiersModel = gameplayModifiersModel;
        _platformUserModel = platformUserModel;
    }
}

/// <summary>The levels screen of solo play; the results' restart button plays the level again.</summary>
public class SoloFreePlayFlowCoordinator : FlowCoordinator
{
    public LevelSelectionNavigationController levelSelectionNavigationController;
    public PlatformLeaderboardViewController _platformLeaderboardViewController;


    private ResultsViewController _resultsViewController;

    internal void Init(ResultsViewController resultsViewController)
    {
        _resultsViewController = resultsViewController;
        resultsViewController.restartButtonPressedEvent += HandleResultsViewControllerRestartButtonPressed;
    }

    public void HandleResultsViewControllerRestartButtonPressed(ResultsViewController resultsViewController)
    {
        if (isActivated)
        {
            Game.PlayLastLevel();
        }
    }
}

/// <summary>The levels screen of party play, which the stand-in's player does not open.</summary>
public class PartyFreePlayFlowCoordinator : SoloFreePlayFlowCoordinator
{
}

public static class ScoreFormatter
{
    public static string Format(int score) => score.ToString("N0", CultureInfo.InvariantCulture).Replace(',', ' ');
}

public static class RankModel
{
    public enum Rank
    {
        E,
        D,
        C,
        B,
        A,
        S,
        SS,
        SSS
    }

    public static string GetRankName(Rank rank) => rank.ToString();

    public static Rank GetRankForScore(int modifiedScore, int maxModifiedScore)
    {
        float ratio = maxModifiedScore > 0 ? modifiedScore / (float)maxModifiedScore : 0f;
        return ratio >= 1f ? Rank.SSS : ratio > 0.9f ? Rank.SS : ratio > 0.8f ? Rank.S : ratio > 0.65f ? Rank.A : ratio > 0.5f ? Rank.B : ratio > 0.35f ? Rank.C : ratio > 0.2f ? Rank.D : Rank.E;
    }
}

/// <summary>The main menu's buttons, each an image with its text in "Content".</summary>
public class MainMenuViewController : ViewController
{
    private void Awake()
    {
        foreach (string name in new[] { "SoloButton", "PracticeButton", "PartyButton" })
        {
            GameObject button = new GameObject(name);
            button.transform.SetParent(transform, false);
            button.AddComponent<Button>();
            button.AddComponent<ImageView>();
            button.AddComponent<LayoutElement>();
            GameObject content = new GameObject("Content");
            content.transform.SetParent(button.transform, false);
            content.AddComponent<LayoutElement>();
            GameObject text = new GameObject("Text");
            text.transform.SetParent(content.transform, false);
            text.AddComponent<CurvedTextMeshPro>().text = name.Replace("Button", "");
        }
    }
}

/// <summary>The environment a level is played in: its name and the scene that holds it.</summary>
public class EnvironmentInfoSO : ScriptableObject
{
    public string environmentName { get; internal set; }

    public SceneInfo sceneInfo { get; internal set; }
}

public class SceneInfo : ScriptableObject
{
    public string sceneName { get; internal set; }
}

public class EnvironmentsListSO : ScriptableObject
{
    public EnvironmentInfoSO[] environmentInfos { get; internal set; }
}

/// <summary>The player's choice of the environment that overrides a level's own.</summary>
public class EnvironmentOverrideSettingsPanelController : MonoBehaviour
{
    private EnvironmentsListSO _allEnvironments;

    internal void Init(EnvironmentsListSO allEnvironments) => _allEnvironments = allEnvironments;
}

/// <summary>Plays the selected level's preview in the menu.</summary>
/// <summary>The level list: selecting a level crossfades to its preview.</summary>
public class LevelCollectionViewController : ViewController
{
    private SongPreviewPlayer _songPreviewPlayer;

    internal void Init(SongPreviewPlayer songPreviewPlayer) => _songPreviewPlayer = songPreviewPlayer;

    /// <summary>
    /// The stub plays a clip from AudioClip.Create with no sample data supplied, as long as the
    /// song. It starts at 40% of the song's duration and runs for 10 seconds. The game instead
    /// loads the level's own preview audio and uses the level's preview start time and duration.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SongPlayerCrossfadeToLevelAsync(IPreviewBeatmapLevel previewBeatmapLevel)
    {
        AudioClip preview = AudioClip.Create(previewBeatmapLevel.songName + " (preview)", (int)(previewBeatmapLevel.songDuration * 44100), 2, 44100, true);
        Game.Log($"song preview: {preview.name} from {previewBeatmapLevel.songDuration * 0.4f:0.0} s");
        _songPreviewPlayer.CrossfadeTo(preview, 1f, previewBeatmapLevel.songDuration * 0.4f, 10f, false, null);
    }
}

/// <summary>The menu's root screen: the main menu, and the level's results after a level.</summary>
public class MainFlowCoordinator : FlowCoordinator
{
    private MainMenuViewController _mainMenuViewController;
    private ResultsViewController _resultsViewController;

    internal void Init(MainMenuViewController mainMenuViewController, ResultsViewController resultsViewController)
    {
        _mainMenuViewController = mainMenuViewController;
        _resultsViewController = resultsViewController;
    }

    protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
    {
        SetTitle("Main Menu");
        ProvideInitialViewControllers(_mainMenuViewController);
    }

    internal void ShowResults(LevelCompletionResults results, IDifficultyBeatmap difficultyBeatmap, bool newHighScore)
    {
        _mainMenuViewController.Deactivate(false);
        _resultsViewController.Init(results, difficultyBeatmap, newHighScore);
        _resultsViewController.Activate(true);
    }

    internal void HideResults()
    {
        if (_resultsViewController.isActivated)
        {
            _resultsViewController.Deactivate(false);
            _mainMenuViewController.Activate(false);
        }
    }
}

/// <summary>The results of a level: the banner (cleared or failed), score, rank, good cuts and combo.</summary>
public class ResultsViewController : ViewController
{
    private TextMeshProUGUI _rankText;
    private TextMeshProUGUI _scoreText;
    private TextMeshProUGUI _goodCutsPercentageText;
    private TextMeshProUGUI _comboText;
    private GameObject _clearedBannerGo;
    private GameObject _failedBannerGo;
    private GameObject _clearedPanel;
    private GameObject _newHighScoreText;
    public Button _restartButton;
    public Button _continueButton;
    private GameObject _resultEnvironmentGo;
    private LevelCompletionResults _levelCompletionResults;
    private IDifficultyBeatmap _difficultyBeatmap;
    private bool _newHighScore;
    private AudioClip _levelClearedAudioClip;

    private void Awake()
    {
        _levelClearedAudioClip = AudioClip.Create("LevelCleared", 44100 * 8, 2, 44100, false);
        _rankText = NewText("RankText");
        _scoreText = NewText("ScoreText");
        _goodCutsPercentageText = NewText("GoodCutsPercentageText");
        _comboText = NewText("ComboText");
        _clearedBannerGo = NewBanner("ClearedBanner", "Level Cleared");
        _failedBannerGo = NewBanner("FailedBanner", "Level Failed");
        _clearedPanel = NewChild("ClearedPanel", transform);
        _newHighScoreText = NewText("NewHighScoreText").gameObject;
        _restartButton = new GameObject("RestartButton", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        _restartButton.transform.SetParent(transform);
        ((RectTransform)_restartButton.transform).sizeDelta = new Vector2(36f, 10f);
        NewChild("Text", _restartButton.transform).AddComponent<CurvedTextMeshPro>().text = "Restart";
        _restartButton.onClick.AddListener(() => restartButtonPressedEvent?.Invoke(this));
        _continueButton = new GameObject("ContinueButton", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        _continueButton.transform.SetParent(transform);
        NewChild("Text", _continueButton.transform).AddComponent<CurvedTextMeshPro>().text = "Continue";
        _continueButton.onClick.AddListener(() => continueButtonPressedEvent?.Invoke(this));
        _resultEnvironmentGo = NewChild("ResultEnvironment", null);
    }

    public event Action<ResultsViewController> continueButtonPressedEvent;

    /// <summary>
    /// This overload keeps only the results and the high-score flag, unlike the game's Init, which
    /// also keeps the beatmap data, key, level and practice flag. _difficultyBeatmap therefore
    /// still holds whatever the other Init last set.
    /// </summary>
    public void Init(LevelCompletionResults levelCompletionResults, IReadonlyBeatmapData transformedBeatmapData, ref BeatmapKey beatmapKey, BeatmapLevel beatmapLevel, bool practice, bool newHighScore)
    {
        _levelCompletionResults = levelCompletionResults;
        _newHighScore = newHighScore;
    }

    public event Action<ResultsViewController> restartButtonPressedEvent;

    public void Init(LevelCompletionResults levelCompletionResults, IDifficultyBeatmap difficultyBeatmap, bool newHighScore)
    {
        _levelCompletionResults = levelCompletionResults;
        _difficultyBeatmap = difficultyBeatmap;
        _newHighScore = newHighScore;
    }

    protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
    {
        _resultEnvironmentGo.SetActive(true);
        SetDataToUI();
        if (_clearedBannerGo.activeSelf)
        {
            // A cleared level is celebrated: the level-cleared music and a firework.
            FindObjectOfType<SongPreviewPlayer>().CrossfadeTo(_levelClearedAudioClip, 1f, 0f, _levelClearedAudioClip.length, false, null);
            NewChild("FireworkItem", transform).AddComponent<FireworkItemController>().Explode();
        }
        GameObject banner = _clearedBannerGo.activeSelf ? _clearedBannerGo : _failedBannerGo;
        Game.Log($"results screen: {banner.GetComponentInChildren<CurvedTextMeshPro>().text.Replace("\r\n", " ")} | score {_scoreText.text} | rank {_rankText.text} | good cuts {_goodCutsPercentageText.text} | {_comboText.text}");
    }

    /// <summary>Takes down the scenery shown behind the results.</summary>
    private void DisableResultEnvironmentController() => _resultEnvironmentGo.SetActive(false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetDataToUI()
    {
        bool cleared = _levelCompletionResults.levelEndStateType == LevelCompletionResults.LevelEndStateType.Cleared;
        _clearedBannerGo.SetActive(cleared);
        _failedBannerGo.SetActive(!cleared);
        _clearedPanel.SetActive(cleared);
        _newHighScoreText.SetActive(cleared && _newHighScore);
        _scoreText.text = ScoreFormatter.Format(_levelCompletionResults.modifiedScore);
        _rankText.text = RankModel.GetRankName(_levelCompletionResults.rank);
        int notes = _levelCompletionResults.goodCutsCount + _levelCompletionResults.badCutsCount + _levelCompletionResults.missedCount;
        _goodCutsPercentageText.text = $"{_levelCompletionResults.goodCutsCount}<size=50%> / {notes}</size>";
        _comboText.text = _levelCompletionResults.fullCombo ? Polyglot.Localization.Get("STATS_FULL_COMBO") : Polyglot.Localization.Get("STATS_MAX_COMBO") + " " + _levelCompletionResults.maxCombo;
    }

    private static GameObject NewChild(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    private TextMeshProUGUI NewText(string name) => NewChild(name, transform).AddComponent<TextMeshProUGUI>();

    private GameObject NewBanner(string name, string text)
    {
        GameObject banner = NewChild(name, transform);
        NewChild("BG", banner.transform);
        NewChild("Text", banner.transform).AddComponent<CurvedTextMeshPro>().text = text;
        return banner;
    }
}

public static class ColorExtensions
{
    public static Color ColorWithAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);
}

public static class FloatExtensions
{
    /// <summary>The whole minutes of a time in seconds.</summary>
    public static int Minutes(this float time) => (int)(time / 60f);

    /// <summary>The seconds of a time past its whole minutes.</summary>
    public static int Seconds(this float time) => (int)(time % 60f);
}
