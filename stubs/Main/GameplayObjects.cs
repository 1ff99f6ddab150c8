// Stand-in for the game's other gameplay objects, plain: score and combo, the pause controller and its menu,
// the player's head, the sabers, the beatmap callbacks and the spawn controller, cut sounds, debris, audio
// effects, the effect spawners that the mods look up by type, and the HUD's panels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The score: a good cut scores 115 times the multiplier, which rises 1, 2, 4, 8 with good cuts and drops a step on
/// a bad cut or a miss; the modifiers scale it. The immediate maximum is what the notes so far could have scored.
/// </summary>
public class ScoreController : MonoBehaviour
{
    public const int MaxCutScore = 115;
    private int _multiplier = 1;
    private int _multiplierProgress;
    private int _maxMultiplier = 1;
    private int _maxMultiplierProgress;
    private int _multipliedScore;
    private int _modifiedScore;
    private int _immediateMaxPossibleMultipliedScore;
    private int _immediateMaxPossibleModifiedScore;
    private GameplayModifiers _gameplayModifiers;
    private GameplayModifiersModelSO _gameplayModifiersModel;
    private List<GameplayModifierParamsSO> _gameplayModifierParams;
    public BeatmapObjectManager _beatmapObjectManager;

    public event Action<int, int> scoreDidChangeEvent;

    public event Action<int, float> multiplierDidChangeEvent;

    public int multipliedScore => _multipliedScore;

    public int modifiedScore => _modifiedScore;

    /// <summary>The score had every note so far been cut well, and its modified score.</summary>
    public int immediateMaxPossibleMultipliedScore => _immediateMaxPossibleMultipliedScore;

    public int immediateMaxPossibleModifiedScore => _immediateMaxPossibleModifiedScore;

    internal void Init(BeatmapObjectManager beatmapObjectManager, GameplayModifiers gameplayModifiers, GameplayModifiersModelSO gameplayModifiersModel)
    {
        _beatmapObjectManager = beatmapObjectManager;
        _gameplayModifiers = gameplayModifiers;
        _gameplayModifiersModel = gameplayModifiersModel;
        _gameplayModifierParams = gameplayModifiersModel.CreateModifierParamsList(gameplayModifiers);
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) =>
        {
            if (info.allIsOK)
            {
                _multipliedScore += MaxCutScore * _multiplier;
                (_multiplier, _multiplierProgress) = NextMultiplier(_multiplier, _multiplierProgress);
            }
            else
            {
                LoseMultiplier();
            }
            NoteDone();
        };
        beatmapObjectManager.noteWasMissedEvent += _ =>
        {
            LoseMultiplier();
            NoteDone();
        };
    }

    private void NoteDone()
    {
        _immediateMaxPossibleMultipliedScore += MaxCutScore * _maxMultiplier;
        (_maxMultiplier, _maxMultiplierProgress) = NextMultiplier(_maxMultiplier, _maxMultiplierProgress);
        _modifiedScore = _gameplayModifiersModel.GetModifiedScoreForGameplayModifiers(_multipliedScore, _gameplayModifierParams, 1f);
        _immediateMaxPossibleModifiedScore = _gameplayModifiersModel.GetModifiedScoreForGameplayModifiers(_immediateMaxPossibleMultipliedScore, _gameplayModifierParams, 1f);
        multiplierDidChangeEvent?.Invoke(_multiplier, _multiplier < 8 ? _multiplierProgress / (_multiplier * 2f) : 1f);
        scoreDidChangeEvent?.Invoke(_multipliedScore, _modifiedScore);
    }

    internal static (int multiplier, int progress) NextMultiplier(int multiplier, int progress)
    {
        if (multiplier < 8 && ++progress >= multiplier * 2)
        {
            return (multiplier * 2, 0);
        }
        return (multiplier, progress);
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
    public float _disabledInteractionRemainingTime;
    public PauseAnimationController _pauseAnimationController;
    public Transform _pauseContainerTransform;
    public EnvironmentSpawnRotation _environmentSpawnRotation;
    public Button _backButton;
    public Button _restartButton;
    public Button _continueButton;
    public InitData _initData = new InitData();

    public class InitData
    {
        public readonly bool showRestartButton = true;
    }
    private LevelBar _levelBar;

    public event Action didPressContinueButtonEvent;

    public event Action didPressMenuButtonEvent;

    private void Awake()
    {
        _levelBar = new GameObject("LevelBar").AddComponent<LevelBar>();
        _levelBar.transform.SetParent(transform);
        _levelBar.transform.localPosition = new Vector3(0f, 1.8f, 2.5f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void ShowMenu() => gameObject.SetActive(true);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ContinueButtonPressed()
    {
        gameObject.SetActive(false);
        didPressContinueButtonEvent?.Invoke();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MenuButtonPressed()
    {
        gameObject.SetActive(false);
        didPressMenuButtonEvent?.Invoke();
    }
}

public class PauseAnimationController : MonoBehaviour
{
    public void StartEnterPauseAnimation()
    {
    }
}

public class EnvironmentSpawnRotation : MonoBehaviour
{
    public float targetRotation { get; set; }
}

/// <summary>Pauses the song and shows the pause menu; the menu's continue button resumes.</summary>
public class PauseController : MonoBehaviour
{
    private PauseMenuManager _pauseMenuManager;
    private AudioTimeSyncController _audioTimeSyncController;
    private BeatmapCallbacksUpdater _beatmapCallbacksUpdater;
    private BeatmapObjectManager _beatmapObjectManager;

    public event Action didPauseEvent;

    public event Action didResumeEvent;

    public event Action didReturnToMenuEvent;

    public event Action<Action<bool>> canPauseEvent;

    public enum PauseState
    {
        Unpaused,
        Paused
    }

    public PauseState _paused;

    public bool paused
    {
        get => _paused != PauseState.Unpaused;
        private set => _paused = value ? PauseState.Paused : PauseState.Unpaused;
    }

    internal void Init(PauseMenuManager pauseMenuManager, AudioTimeSyncController audioTimeSyncController, BeatmapCallbacksUpdater beatmapCallbacksUpdater, BeatmapObjectManager beatmapObjectManager)
    {
        _pauseMenuManager = pauseMenuManager;
        _audioTimeSyncController = audioTimeSyncController;
        _beatmapCallbacksUpdater = beatmapCallbacksUpdater;
        _beatmapObjectManager = beatmapObjectManager;
        pauseMenuManager.gameObject.SetActive(false);
        pauseMenuManager.didPressContinueButtonEvent += HandlePauseMenuManagerDidPressContinueButton;
        pauseMenuManager.didPressMenuButtonEvent += HandlePauseMenuManagerDidPressMenuButton;
    }

    public void Pause()
    {
        bool canPause = true;
        canPauseEvent?.Invoke(value => canPause &= value);
        if (paused || !canPause || _audioTimeSyncController.state != AudioTimeSyncController.State.Playing)
        {
            return;
        }
        paused = true;
        _audioTimeSyncController.Pause();
        _beatmapCallbacksUpdater.Pause();
        _beatmapObjectManager.HideAllBeatmapObjects(true);
        _beatmapObjectManager.PauseAllBeatmapObjects(true);
        _pauseMenuManager.ShowMenu();
        Game.Log($"paused at {_audioTimeSyncController.songTime:0.00} s");
        didPauseEvent?.Invoke();
    }

    /// <summary>Nothing here asks to start a level paused (the game does when the headset is off).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PauseGameOnStartupIfItShouldBePaused()
    {
    }

    public void HandlePauseMenuManagerDidPressMenuButton() => didReturnToMenuEvent?.Invoke();

    private void HandlePauseMenuManagerDidPressContinueButton() => StartCoroutine(ResumeAfterCountdown());

    /// <summary>The song goes on a frame after the continue button, when the pause menu is gone.</summary>
    private IEnumerator ResumeAfterCountdown()
    {
        yield return null;
        paused = false;
        _audioTimeSyncController.Resume();
        _beatmapCallbacksUpdater.Resume();
        _beatmapObjectManager.HideAllBeatmapObjects(false);
        _beatmapObjectManager.PauseAllBeatmapObjects(false);
        Game.Log($"resumed at {_audioTimeSyncController.songTime:0.00} s");
        didResumeEvent?.Invoke();
    }
}

public class PlayerTransforms : MonoBehaviour
{
    private Transform _headTransform;
    private bool _overrideHeadPos;
    private Vector3 _overriddenHeadPos;

    internal void Init(Transform headTransform) => _headTransform = headTransform;

    /// <summary>Where the game takes the head to be: the headset's place, or the place given while overridden.</summary>
    public Vector3 headWorldPos => _overrideHeadPos ? _overriddenHeadPos : _headTransform.position;

    public void OverrideHeadPos(Vector3 position)
    {
        _overrideHeadPos = true;
        _overriddenHeadPos = position;
    }
}

public enum SaberType
{
    SaberA,
    SaberB
}

/// <summary>The player's two sabers; each frame they cut the notes that have reached the player, as the level file says the player does.</summary>
public class SaberManager : MonoBehaviour
{
    private InitData _initData = new InitData();
    private Saber _leftSaber;
    private Saber _rightSaber;
    private BeatmapObjectManager _beatmapObjectManager;
    private AudioTimeSyncController _audioTimeSyncController;

    /// <summary>Sabers off (the pause menu's pointers instead) once RefreshSabers applies it.</summary>
    public bool disableSabers { get; set; }

    public class InitData
    {
        public readonly bool oneSaberMode;
        public readonly SaberType oneSaberType;
    }

    public Saber leftSaber => _leftSaber;

    public Saber rightSaber => _rightSaber;

    internal void Init(Saber leftSaber, Saber rightSaber, BeatmapObjectManager beatmapObjectManager, AudioTimeSyncController audioTimeSyncController)
    {
        _leftSaber = leftSaber;
        _rightSaber = rightSaber;
        _beatmapObjectManager = beatmapObjectManager;
        _audioTimeSyncController = audioTimeSyncController;
    }

    /// <summary>Shows the sabers in play: both, or the one of one-saber mode; none while they are disabled.</summary>
    public void RefreshSabers()
    {
        foreach (Saber saber in new[] { _leftSaber, _rightSaber })
        {
            saber.gameObject.SetActive(!disableSabers && (!_initData.oneSaberMode || saber.saberType == _initData.oneSaberType));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        float songTime = _audioTimeSyncController.songTime;
        foreach (NoteController noteController in _beatmapObjectManager.activeNotes.ToArray())
        {
            if (noteController.isActiveAndEnabled && noteController.playerAction != LevelFile.PlayerAction.Miss && songTime >= noteController.noteData.time)
            {
                bool good = noteController.playerAction == LevelFile.PlayerAction.GoodCut;
                noteController.SendNoteWasCutEvent(new NoteCutInfo(noteController.noteData, true, good, true, false));
            }
        }
    }
}

public class Saber : MonoBehaviour
{
    public SaberType saberType { get; internal set; }
}

public class CuttingManager : MonoBehaviour
{
}

public class ColorManager : MonoBehaviour
{
}

/// <summary>A half of a cut note, falling away until its time is up.</summary>
public class NoteDebris : MonoBehaviour
{
    private const float LifeTime = 1.5f;
    private float _endTime;

    internal event Action<NoteDebris> didFinishEvent;

    private void Awake() => _endTime = Time.time + LifeTime;

    private void Update()
    {
        if (Time.time >= _endTime)
        {
            didFinishEvent?.Invoke(this);
        }
    }

    public class Pool
    {
        private readonly Dictionary<NoteDebris, Pool> _poolForNoteDebris;

        internal Pool(Dictionary<NoteDebris, Pool> poolForNoteDebris) => _poolForNoteDebris = poolForNoteDebris;

        internal NoteDebris Spawn()
        {
            NoteDebris debris = new GameObject("NoteDebris").AddComponent<NoteDebris>();
            _poolForNoteDebris[debris] = this;
            return debris;
        }

        public void Despawn(NoteDebris debris)
        {
            _poolForNoteDebris.Remove(debris);
            Object.Destroy(debris.gameObject);
        }
    }
}

/// <summary>Splits each cut note into two pieces of debris, kept with the pool they came from; a bomb leaves none.</summary>
public class NoteDebrisSpawner : MonoBehaviour
{
    private readonly Dictionary<NoteData.GameplayType, NoteDebris.Pool> _poolForNoteGameplayType = new Dictionary<NoteData.GameplayType, NoteDebris.Pool>();
    private readonly Dictionary<NoteDebris, NoteDebris.Pool> _poolForNoteDebris = new Dictionary<NoteDebris, NoteDebris.Pool>();

    private void Awake() => _poolForNoteGameplayType[NoteData.GameplayType.Normal] = new NoteDebris.Pool(_poolForNoteDebris);

    internal void SpawnDebris(NoteData noteData)
    {
        if (!_poolForNoteGameplayType.TryGetValue(noteData.gameplayType, out NoteDebris.Pool pool))
        {
            return;
        }
        for (int i = 0; i < 2; i++)
        {
            pool.Spawn().didFinishEvent += debris => pool.Despawn(debris);
        }
    }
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
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) => _noteDebrisSpawner.SpawnDebris(info.noteData);
    }
}

/// <summary>The callbacks that want the beatmap's items a set time ahead of the song, and the last item they had.</summary>
public class CallbacksInTime
{
    private readonly List<Action<BeatmapDataItem>> _callbacks = new List<Action<BeatmapDataItem>>();

    public CallbacksInTime(float aheadTime)
    {
        this.aheadTime = aheadTime;
    }

    public float aheadTime { get; }

    public LinkedListNode<BeatmapDataItem> lastProcessedNode { get; set; }

    internal void AddCallback(Action<BeatmapDataItem> callback) => _callbacks.Add(callback);

    public void CallCallbacks(BeatmapDataItem item)
    {
        foreach (Action<BeatmapDataItem> callback in _callbacks)
        {
            callback(item);
        }
    }
}

/// <summary>Hands the beatmap's items, in time order, to the callbacks that want them ahead of the song.</summary>
public class BeatmapCallbacksController : MonoBehaviour
{
    private readonly Dictionary<float, CallbacksInTime> _callbacksInTimes = new Dictionary<float, CallbacksInTime>();
    private IReadonlyBeatmapData _beatmapData;
    private float _startFilterTime;
    private float _prevSongTime = float.MinValue;
    private float _songTime;
    private bool _processingCallbacks;

    internal BeatmapCallbacksController Init(IReadonlyBeatmapData beatmapData)
    {
        _beatmapData = beatmapData;
        return this;
    }

    internal void AddBeatmapCallback(float aheadTime, Action<BeatmapDataItem> callback)
    {
        if (!_callbacksInTimes.TryGetValue(aheadTime, out CallbacksInTime callbacksInTime))
        {
            _callbacksInTimes[aheadTime] = callbacksInTime = new CallbacksInTime(aheadTime);
        }
        callbacksInTime.AddCallback(callback);
    }

    /// <summary>Gives each set of callbacks the items after its last one up to songTime plus its ahead time; objects before the start filter time are skipped.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ManualUpdate(float songTime)
    {
        if (songTime <= _prevSongTime)
        {
            return;
        }
        _songTime = songTime;
        _processingCallbacks = true;
        foreach (CallbacksInTime callbacksInTime in _callbacksInTimes.Values)
        {
            for (LinkedListNode<BeatmapDataItem> node = callbacksInTime.lastProcessedNode != null ? callbacksInTime.lastProcessedNode.Next : _beatmapData.allBeatmapDataItems.First;
                 node != null && node.Value.time - callbacksInTime.aheadTime <= songTime; node = node.Next)
            {
                if (node.Value.type == BeatmapDataItem.BeatmapDataItemType.BeatmapEvent || node.Value.time >= _startFilterTime)
                {
                    callbacksInTime.CallCallbacks(node.Value);
                }
                callbacksInTime.lastProcessedNode = node;
            }
        }
        _prevSongTime = songTime;
        _processingCallbacks = false;
    }
}

/// <summary>Runs the beatmap callbacks on the song time each frame, unless paused.</summary>
public class BeatmapCallbacksUpdater : MonoBehaviour
{
    private AudioTimeSyncController _audioTimeSyncController;
    private BeatmapCallbacksController _beatmapCallbacksController;
    private bool _paused;

    internal void Init(AudioTimeSyncController audioTimeSyncController, BeatmapCallbacksController beatmapCallbacksController)
    {
        _audioTimeSyncController = audioTimeSyncController;
        _beatmapCallbacksController = beatmapCallbacksController;
    }

    public void Pause() => _paused = true;

    public void Resume() => _paused = false;

    private void Update()
    {
        if (!_paused)
        {
            _beatmapCallbacksController.ManualUpdate(_audioTimeSyncController.songTime);
        }
    }
}

public static class BeatmapObjectSpawnMovementData
{
    /// <summary>How an object comes: it flies for jumpDuration seconds, half of it before its time.</summary>
    public readonly struct NoteSpawnData
    {
        public readonly float jumpDuration;

        public NoteSpawnData(float jumpDuration) => this.jumpDuration = jumpDuration;
    }

    public readonly struct ObstacleSpawnData
    {
        public readonly float jumpDuration;

        public ObstacleSpawnData(float jumpDuration) => this.jumpDuration = jumpDuration;
    }

    public readonly struct SliderSpawnData
    {
        public readonly float jumpDuration;

        public SliderSpawnData(float jumpDuration) => this.jumpDuration = jumpDuration;
    }
}

/// <summary>Spawns each note, wall and arc when the callbacks hand it over, half a jump ahead of its time, from the way the track has turned.</summary>
public class BeatmapObjectSpawnController : MonoBehaviour
{
    private const float JumpDuration = 1f;
    private BeatmapCallbacksController _beatmapCallbacksController;
    private BeatmapObjectManager _beatmapObjectManager;
    private float _rotation;

    internal void Init(BeatmapCallbacksController beatmapCallbacksController, BeatmapObjectManager beatmapObjectManager)
    {
        _beatmapCallbacksController = beatmapCallbacksController;
        _beatmapObjectManager = beatmapObjectManager;
        beatmapCallbacksController.AddBeatmapCallback(JumpDuration * 0.5f, HandleBeatmapObject);
    }

    private void HandleBeatmapObject(BeatmapDataItem item)
    {
        switch (item)
        {
            case SpawnRotationBeatmapEventData rotationData:
                _rotation = rotationData.rotation;
                break;
            case NoteData noteData:
                _beatmapObjectManager.SpawnNote(noteData, new BeatmapObjectSpawnMovementData.NoteSpawnData(JumpDuration), _rotation);
                break;
            case ObstacleData obstacleData:
                _beatmapObjectManager.SpawnObstacle(obstacleData, new BeatmapObjectSpawnMovementData.ObstacleSpawnData(JumpDuration), _rotation);
                break;
            case SliderData sliderData:
                _beatmapObjectManager.SpawnSlider(sliderData, new BeatmapObjectSpawnMovementData.SliderSpawnData(JumpDuration), _rotation);
                break;
        }
    }
}

/// <summary>The pause menu's bar with the level's name and progress.</summary>
public class LevelBar : MonoBehaviour
{
}

/// <summary>The game's listener: paused, nothing is heard.</summary>
public class AudioListenerController : MonoBehaviour
{
    public bool paused { get; private set; }

    public void Pause() => paused = true;

    public void Resume() => paused = false;
}

/// <summary>The music's filter: the low pass muffles it.</summary>
public class MainAudioEffects : MonoBehaviour
{
    public bool lowPass { get; private set; }

    public void TriggerLowPass() => lowPass = true;

    public void ResumeNormalSound() => lowPass = false;
}

/// <summary>A component pool's live items; an item destroyed on its own is no longer live.</summary>
public class MemoryPoolContainer<T> where T : Component
{
    private readonly List<T> _activeItems = new List<T>();

    public IEnumerable<T> activeItems => _activeItems.Where(item => item != null);

    internal T Spawn()
    {
        _activeItems.RemoveAll(item => item == null);
        T item = new GameObject(typeof(T).Name).AddComponent<T>();
        _activeItems.Add(item);
        return item;
    }

    internal void Despawn(T item)
    {
        _activeItems.Remove(item);
        Object.Destroy(item.gameObject);
    }
}

/// <summary>Flashes a light on the track as each note starts its jump.</summary>
public class BeatEffectSpawner : MonoBehaviour
{
    internal void Init(BeatmapObjectManager beatmapObjectManager) => beatmapObjectManager.noteWasSpawnedEvent += HandleNoteDidStartJump;

    public int beatEffectsSpawned { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleNoteDidStartJump(NoteController noteController) => beatEffectsSpawned++;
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
