// Stand-in for the game's other gameplay objects, plain: score and combo, the pause controller and its menu,
// the player's head, the sabers, the effect spawners that the mods look up by type, and the HUD's panels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The score: a good cut scores 115 times the multiplier, which rises 1, 2, 4, 8 with good cuts and drops a step on
/// a bad cut or a miss; the modifiers scale it. The immediate maximum is what the notes so far could have scored.
/// </summary>
public class ScoreController : MonoBehaviour
{
    public const int MaxCutScore = 115;
    private GameplayModifiersModelSO _gameplayModifiersModel;
    private BeatmapObjectManager _beatmapObjectManager;
    private List<GameplayModifierParamsSO> _modifierParams;
    private int _multiplier = 1;
    private int _multiplierProgress;
    private int _maxMultiplier = 1;
    private int _maxMultiplierProgress;

    public event Action<int, int> scoreDidChangeEvent;

    public event Action<int, float> multiplierDidChangeEvent;

    public int multipliedScore { get; private set; }

    public int modifiedScore => _gameplayModifiersModel.GetModifiedScoreForGameplayModifiers(multipliedScore, _modifierParams, 1f);

    public int immediateMaxPossibleMultipliedScore { get; private set; }

    public int immediateMaxPossibleModifiedScore => _gameplayModifiersModel.GetModifiedScoreForGameplayModifiers(immediateMaxPossibleMultipliedScore, _modifierParams, 1f);

    internal void Init(BeatmapObjectManager beatmapObjectManager, GameplayModifiersModelSO gameplayModifiersModel, GameplayModifiers gameplayModifiers)
    {
        _beatmapObjectManager = beatmapObjectManager;
        _gameplayModifiersModel = gameplayModifiersModel;
        _modifierParams = gameplayModifiersModel.CreateModifierParamsList(gameplayModifiers);
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) =>
        {
            if (info.allIsOK)
            {
                multipliedScore += MaxCutScore * _multiplier;
                (_multiplier, _multiplierProgress) = NextMultiplier(_multiplier, _multiplierProgress);
            }
            else
            {
                LoseMultiplier();
            }
            NoteScored();
        };
        beatmapObjectManager.noteWasMissedEvent += _ =>
        {
            LoseMultiplier();
            NoteScored();
        };
    }

    internal static (int multiplier, int progress) NextMultiplier(int multiplier, int progress)
    {
        if (multiplier < 8 && ++progress >= multiplier * 2)
        {
            return (multiplier * 2, 0);
        }
        return (multiplier, progress);
    }

    private void NoteScored()
    {
        immediateMaxPossibleMultipliedScore += MaxCutScore * _maxMultiplier;
        (_maxMultiplier, _maxMultiplierProgress) = NextMultiplier(_maxMultiplier, _maxMultiplierProgress);
        multiplierDidChangeEvent?.Invoke(_multiplier, _multiplier < 8 ? _multiplierProgress / (_multiplier * 2f) : 1f);
        scoreDidChangeEvent?.Invoke(multipliedScore, modifiedScore);
    }

    private void LoseMultiplier()
    {
        _multiplier = Math.Max(1, _multiplier / 2);
        _multiplierProgress = 0;
    }
}

/// <summary>The score relative to the immediate maximum, and the rank it gives, as the HUD shows them.</summary>
public class RelativeScoreAndImmediateRankCounter : MonoBehaviour
{
    private ScoreController _scoreController;

    public event Action relativeScoreOrImmediateRankDidChangeEvent;

    public float relativeScore { get; private set; } = 1f;

    public RankModel.Rank immediateRank { get; private set; } = RankModel.Rank.SS;

    internal void Init(ScoreController scoreController)
    {
        _scoreController = scoreController;
        scoreController.scoreDidChangeEvent += (_, modifiedScore) =>
        {
            int maxModifiedScore = _scoreController.immediateMaxPossibleModifiedScore;
            relativeScore = maxModifiedScore > 0 ? modifiedScore / (float)maxModifiedScore : 1f;
            immediateRank = RankModel.GetRankForScore(modifiedScore, maxModifiedScore);
            relativeScoreOrImmediateRankDidChangeEvent?.Invoke();
        };
    }
}

public static class ScoreModel
{
    public static int ComputeMaxMultipliedScoreForBeatmap(IReadonlyBeatmapData beatmapData)
    {
        int score = 0, multiplier = 1, progress = 0;
        foreach (NoteData _ in beatmapData.allBeatmapDataItems.OfType<NoteData>())
        {
            score += ScoreController.MaxCutScore * multiplier;
            (multiplier, progress) = ScoreController.NextMultiplier(multiplier, progress);
        }
        return score;
    }
}

public class ComboController : MonoBehaviour
{
    public event Action<int> comboDidChangeEvent;

    public event Action comboBreakingEventHappenedEvent;

    public int combo { get; private set; }

    public int maxCombo { get; private set; }

    internal void Init(BeatmapObjectManager beatmapObjectManager)
    {
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) =>
        {
            if (info.allIsOK)
            {
                SetCombo(combo + 1);
            }
            else
            {
                BreakCombo();
            }
        };
        beatmapObjectManager.noteWasMissedEvent += _ => BreakCombo();
    }

    private void BreakCombo()
    {
        SetCombo(0);
        comboBreakingEventHappenedEvent?.Invoke();
    }

    private void SetCombo(int value)
    {
        combo = value;
        maxCombo = Math.Max(maxCombo, combo);
        comboDidChangeEvent?.Invoke(combo);
    }
}

/// <summary>The pause menu's buttons, as the player presses them.</summary>
public class PauseMenuManager : MonoBehaviour
{
    public event Action didPressContinueButtonEvent;

    public event Action didPressMenuButtonEvent;

    internal void ShowMenu() => gameObject.SetActive(true);

    public void ContinueButtonPressed()
    {
        gameObject.SetActive(false);
        didPressContinueButtonEvent?.Invoke();
    }

    public void MenuButtonPressed()
    {
        gameObject.SetActive(false);
        didPressMenuButtonEvent?.Invoke();
    }
}

/// <summary>Pauses the song and shows the pause menu; the menu's continue button resumes.</summary>
public class PauseController : MonoBehaviour
{
    private PauseMenuManager _pauseMenuManager;
    private AudioTimeSyncController _audioTimeSyncController;

    public event Action didPauseEvent;

    public event Action didResumeEvent;

    public bool paused { get; private set; }

    internal void Init(PauseMenuManager pauseMenuManager, AudioTimeSyncController audioTimeSyncController)
    {
        _pauseMenuManager = pauseMenuManager;
        _audioTimeSyncController = audioTimeSyncController;
        pauseMenuManager.gameObject.SetActive(false);
        pauseMenuManager.didPressContinueButtonEvent += HandlePauseMenuManagerDidPressContinueButton;
    }

    public void Pause()
    {
        if (paused || _audioTimeSyncController.state != AudioTimeSyncController.State.Playing)
        {
            return;
        }
        paused = true;
        _audioTimeSyncController.Pause();
        _pauseMenuManager.ShowMenu();
        Game.Log($"paused at {_audioTimeSyncController.songTime:0.00} s");
        didPauseEvent?.Invoke();
    }

    private void HandlePauseMenuManagerDidPressContinueButton() => StartCoroutine(ResumeAfterCountdown());

    /// <summary>The song goes on a frame after the continue button, when the pause menu is gone.</summary>
    private IEnumerator ResumeAfterCountdown()
    {
        yield return null;
        paused = false;
        _audioTimeSyncController.Resume();
        Game.Log($"resumed at {_audioTimeSyncController.songTime:0.00} s");
        didResumeEvent?.Invoke();
    }
}

public class PlayerTransforms : MonoBehaviour
{
    private Transform _headTransform;

    internal void Init(Transform headTransform) => _headTransform = headTransform;

    public Vector3 headWorldPos => _headTransform.position;
}

public enum SaberType
{
    SaberA,
    SaberB
}

public class SaberManager : MonoBehaviour
{
    private InitData _initData = new InitData();

    public class InitData
    {
        public readonly bool oneSaberMode;
        public readonly SaberType oneSaberType;
    }
}

public class CuttingManager : MonoBehaviour
{
}

public class ColorManager : MonoBehaviour
{
}

public class NoteDebris : MonoBehaviour
{
    public class Pool
    {
    }
}

public class NoteDebrisSpawner : MonoBehaviour
{
    private Dictionary<NoteData.GameplayType, NoteDebris.Pool> _poolForNoteGameplayType = new Dictionary<NoteData.GameplayType, NoteDebris.Pool> { [NoteData.GameplayType.Normal] = new NoteDebris.Pool() };
    private Dictionary<NoteDebris, NoteDebris.Pool> _poolForNoteDebris = new Dictionary<NoteDebris, NoteDebris.Pool>();
}

public class NoteCutCoreEffectsSpawner : MonoBehaviour
{
    private NoteDebrisSpawner _noteDebrisSpawner;
    private ColorManager _colorManager;
    private BeatmapObjectManager _beatmapObjectManager;

    internal void Init(NoteDebrisSpawner noteDebrisSpawner, ColorManager colorManager, BeatmapObjectManager beatmapObjectManager)
    {
        _noteDebrisSpawner = noteDebrisSpawner;
        _colorManager = colorManager;
        _beatmapObjectManager = beatmapObjectManager;
    }
}

public class BeatmapCallbacksController : MonoBehaviour
{
    private IReadonlyBeatmapData _beatmapData;

    internal BeatmapCallbacksController Init(IReadonlyBeatmapData beatmapData)
    {
        _beatmapData = beatmapData;
        return this;
    }
}

/// <summary>Plays the song's beatmap: holds the controller that calls back on its items.</summary>
public class GameSongController : MonoBehaviour
{
    private BeatmapCallbacksController _beatmapCallbacksController;

    internal void Init(BeatmapCallbacksController beatmapCallbacksController) => _beatmapCallbacksController = beatmapCallbacksController;
}

public class BeatmapObjectSpawnController : MonoBehaviour
{
    private BeatmapCallbacksController _beatmapCallbacksController;

    internal void Init(BeatmapCallbacksController beatmapCallbacksController) => _beatmapCallbacksController = beatmapCallbacksController;
}

public class FlyingScoreSpawner : MonoBehaviour
{
}

public class NoteCutScoreSpawner : MonoBehaviour
{
    private FlyingScoreSpawner _flyingScoreSpawner;

    private void Awake() => _flyingScoreSpawner = gameObject.AddComponent<FlyingScoreSpawner>();
}

public class MissedNoteEffectSpawner : MonoBehaviour
{
}

public class FlyingSpriteSpawner : MonoBehaviour
{
}

/// <summary>
/// The level's HUD: the left panel (combo, score and rank), the right panel (multiplier, song time) and the energy
/// bar, skewed and in italics as the game draws them. Each part shows what the score, combo, song and energy say.
/// </summary>
public class CoreGameHUDController : MonoBehaviour
{
    private static Material _uiNoGlow;

    private void Awake()
    {
        _uiNoGlow ??= new Material(Shader.Find("UI/Default")) { name = "UINoGlow" };
        NewChild("Container", transform);
        Transform left = Panel("LeftPanel", new Vector3(-3.2f, 0.4f, 7f));
        GameObject combo = NewChild("ComboPanel", left);
        Text("ComboText", combo.transform, "Combo");
        Text("NumText", NewChild("ComboCanvas", combo.transform).transform, "0");
        Image("Line0", combo.transform);
        Image("Line1", combo.transform);
        combo.AddComponent<ComboUIController>();
        GameObject score = NewChild("ScoreCanvas", left, new Vector3(0f, -0.6f, 0f));
        Text("ScoreText", score.transform, "0");
        Text("ImmediateRankText", score.transform, "SS");
        Text("RelativeScoreText", score.transform, "100.0%");
        score.AddComponent<ImmediateRankUIPanel>();
        Transform right = Panel("RightPanel", new Vector3(3.2f, 0.4f, 7f));
        GameObject multiplier = NewChild("MultiplierCanvas", right);
        Image("BGCircle", multiplier.transform);
        Image("FGCircle", multiplier.transform).fillAmount = 0f;
        GameObject textPanel = NewChild("TextPanel", multiplier.transform);
        Text("XText", textPanel.transform, "x");
        Text("NumText", textPanel.transform, "1");
        multiplier.AddComponent<ScoreMultiplierUIController>();
        GameObject progress = NewChild("SongProgressCanvas", right, new Vector3(0f, -0.6f, 0f));
        Image("Slider", progress.transform).fillAmount = 0f;
        Text("TimeText", progress.transform, "0:00");
        progress.AddComponent<SongProgressUIController>();
        GameObject energy = NewChild("EnergyPanel", transform, new Vector3(0f, -0.64f, 7f));
        Image("EnergyBar", energy.transform);
        energy.AddComponent<GameEnergyUIPanel>();
    }

    private static GameObject NewChild(string name, Transform parent, Vector3 localPosition = default)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private Transform Panel(string name, Vector3 position)
    {
        Transform panel = NewChild(name, transform, position).transform;
        NewChild("Top", panel).AddComponent<SpriteRenderer>();
        NewChild("BG", panel).AddComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0.5f);
        return panel;
    }

    private static HMUI.CurvedTextMeshPro Text(string name, Transform parent, string text)
    {
        HMUI.CurvedTextMeshPro tmp = NewChild(name, parent).AddComponent<HMUI.CurvedTextMeshPro>();
        tmp.text = text;
        tmp.fontStyle = TMPro.FontStyles.Italic;
        return tmp;
    }

    private static HMUI.ImageView Image(string name, Transform parent)
    {
        HMUI.ImageView image = NewChild(name, parent).AddComponent<HMUI.ImageView>();
        image.material = _uiNoGlow;
        return image;
    }
}

/// <summary>The combo number, and the two lines that show while the combo is full.</summary>
public class ComboUIController : MonoBehaviour
{
    private void Start()
    {
        ComboController comboController = FindObjectOfType<ComboController>();
        TMPro.TMP_Text numText = transform.Find("ComboCanvas/NumText").GetComponent<TMPro.TMP_Text>();
        comboController.comboDidChangeEvent += combo => numText.text = combo.ToString();
        comboController.comboBreakingEventHappenedEvent += () =>
        {
            transform.Find("Line0").gameObject.SetActive(false);
            transform.Find("Line1").gameObject.SetActive(false);
        };
    }
}

/// <summary>The score, the immediate rank and the relative score.</summary>
public class ImmediateRankUIPanel : MonoBehaviour
{
    private void Start()
    {
        ScoreController scoreController = FindObjectOfType<ScoreController>();
        RelativeScoreAndImmediateRankCounter counter = FindObjectOfType<RelativeScoreAndImmediateRankCounter>();
        scoreController.scoreDidChangeEvent += (_, modifiedScore) => transform.Find("ScoreText").GetComponent<TMPro.TMP_Text>().text = ScoreFormatter.Format(modifiedScore);
        counter.relativeScoreOrImmediateRankDidChangeEvent += () =>
        {
            transform.Find("ImmediateRankText").GetComponent<TMPro.TMP_Text>().text = RankModel.GetRankName(counter.immediateRank);
            transform.Find("RelativeScoreText").GetComponent<TMPro.TMP_Text>().text = $"{counter.relativeScore * 100f:0.0}%";
        };
    }
}

/// <summary>The multiplier number in its ring, which fills as the next multiplier nears.</summary>
public class ScoreMultiplierUIController : MonoBehaviour
{
    private UnityEngine.UI.Image _multiplierProgressImage;

    private void Awake() => _multiplierProgressImage = transform.Find("FGCircle").GetComponent<UnityEngine.UI.Image>();

    private void Start()
    {
        TMPro.TMP_Text numText = transform.Find("TextPanel/NumText").GetComponent<TMPro.TMP_Text>();
        FindObjectOfType<ScoreController>().multiplierDidChangeEvent += (multiplier, progress) =>
        {
            numText.text = multiplier.ToString();
            _multiplierProgressImage.fillAmount = progress;
        };
    }
}

/// <summary>The song's elapsed time and its bar.</summary>
public class SongProgressUIController : MonoBehaviour
{
    private AudioTimeSyncController _audioTimeSyncController;

    private void Start() => _audioTimeSyncController = FindObjectOfType<AudioTimeSyncController>();

    private void Update()
    {
        float time = _audioTimeSyncController.songTime;
        transform.Find("Slider").GetComponent<UnityEngine.UI.Image>().fillAmount = time / _audioTimeSyncController.songLength;
        transform.Find("TimeText").GetComponent<TMPro.TMP_Text>().text = $"{(int)time / 60}:{(int)time % 60:00}";
    }
}

public class FlyingGameHUDRotation : MonoBehaviour
{
}

/// <summary>The energy bar.</summary>
public class GameEnergyUIPanel : MonoBehaviour
{
    private UnityEngine.UI.Image _energyBar;
    private GameEnergyCounter _gameEnergyCounter;

    private void Awake() => _energyBar = transform.Find("EnergyBar").GetComponent<UnityEngine.UI.Image>();

    private void Start() => _gameEnergyCounter = FindObjectOfType<GameEnergyCounter>();

    private void Update() => _energyBar.fillAmount = _gameEnergyCounter.energy;
}
