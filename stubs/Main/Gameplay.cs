// Stand-in for the game's gameplay classes, plain: the installer that sets a level up, the song clock, the
// notes, walls and arcs and the manager that spawns and despawns them, the energy bar and the level's results.
// Patched methods are NoInlining.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.XR;
using Object = UnityEngine.Object;

/// <summary>
/// Builds a level's play on the installer's GameObject: InstallBindings turns the level file into
/// notes, walls and rotations, keeps each note's recorded player action, and adds and wires the
/// song clock, object manager, energy counter and the other components. Each frame the song time
/// places notes and walls at (time − songTime) × 10 and marks a note missed 0.15 s after its time.
/// Cuts and misses from BeatmapObjectManager feed the cut counts and the energy, which starts at
/// 0.5, gains 0.01 per good cut, and loses 0.1 per bad cut and 0.15 per miss.
/// StandardLevelGameplayManager starts the song and finishes once, as cleared, quit, or failed at
/// zero energy unless no-fail is on, handing the results to Game.LevelFinished.
/// </summary>
public class GameplayCoreSceneSetupData
{
    public GameplayCoreSceneSetupData(LevelFile level, GameplayModifiers gameplayModifiers, IDifficultyBeatmap difficultyBeatmap, IPreviewBeatmapLevel previewBeatmapLevel)
    {
        this.level = level;
        this.gameplayModifiers = gameplayModifiers;
        this.difficultyBeatmap = difficultyBeatmap;
        this.previewBeatmapLevel = previewBeatmapLevel;
    }

    public LevelFile level { get; }

    public IDifficultyBeatmap difficultyBeatmap { get; }

    public IPreviewBeatmapLevel previewBeatmapLevel { get; }

    public GameplayModifiers gameplayModifiers { get; }
}

/// <summary>The game's audio settings; musicPitch shifts the pitch of the music as the mixer plays it.</summary>
public class AudioManagerSO : ScriptableObject
{
    public float musicPitch { get; set; } = 1f;
}

public class GameplayCoreInstaller : MonoBehaviour
{
    private GameplayCoreSceneSetupData _sceneSetupData;
    private AudioManagerSO _audioManager;

    internal void Setup(GameplayCoreSceneSetupData sceneSetupData, AudioManagerSO audioManager)
    {
        _sceneSetupData = sceneSetupData;
        _audioManager = audioManager;
        InstallBindings();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InstallBindings()
    {
        LevelFile level = _sceneSetupData.level;
        AudioTimeSyncController audioTimeSyncController = gameObject.AddComponent<AudioTimeSyncController>();
        BeatmapObjectManager beatmapObjectManager = gameObject.AddComponent<BasicBeatmapObjectManager>();
        GameEnergyCounter gameEnergyCounter = gameObject.AddComponent<GameEnergyCounter>();
        float songSpeedMul = _sceneSetupData.gameplayModifiers.songSpeedMul;
        // The song plays faster at a higher song speed; the music's pitch is shifted back by 1 / speed.
        this._audioManager.musicPitch = 1f / songSpeedMul;
        audioTimeSyncController.Init(AudioClip.Create(level.songName, (int)(level.songLength * 44100), 2, 44100, false), songSpeedMul, _audioManager);
        Dictionary<NoteData, LevelFile.PlayerAction> playerActions = level.notes.ToDictionary(n => new NoteData(n.time, n.bomb ? ColorType.None : ColorType.ColorA) { gameplayType = n.bomb ? NoteData.GameplayType.Bomb : NoteData.GameplayType.Normal }, n => n.player);
        BeatmapData beatmapData = new BeatmapData(playerActions.Keys.Concat<BeatmapDataItem>(level.obstacles.Select(o => new ObstacleData(o.time, o.duration))).Concat(level.rotations.Select(r => new SpawnRotationBeatmapEventData(r.time, r.rotation))));
        beatmapObjectManager.Init(audioTimeSyncController, playerActions);
        gameEnergyCounter.Init(beatmapObjectManager);
        ScoreController scoreController = gameObject.AddComponent<ScoreController>();
        scoreController.Init(beatmapObjectManager, _sceneSetupData.gameplayModifiers, ScriptableObject.CreateInstance<GameplayModifiersModelSO>());
        gameObject.AddComponent<RelativeScoreAndImmediateRankCounter>().Init(scoreController);
        ComboController comboController = gameObject.AddComponent<ComboController>();
        comboController.Init(beatmapObjectManager);
        BeatmapCallbacksController beatmapCallbacksController = gameObject.AddComponent<BeatmapCallbacksController>().Init(beatmapData);
        BeatmapCallbacksUpdater beatmapCallbacksUpdater = gameObject.AddComponent<BeatmapCallbacksUpdater>();
        beatmapCallbacksUpdater.Init(audioTimeSyncController, beatmapCallbacksController);
        PrepareLevelCompletionResults prepareLevelCompletionResults = gameObject.AddComponent<PrepareLevelCompletionResults>();
        prepareLevelCompletionResults.Init(beatmapObjectManager, gameEnergyCounter, audioTimeSyncController, scoreController, comboController, beatmapData, _sceneSetupData.gameplayModifiers);
        PauseMenuManager pauseMenuManager = NewChild("PauseMenu").AddComponent<PauseMenuManager>();
        pauseMenuManager.Build();
        PauseController pauseController = gameObject.AddComponent<PauseController>();
        pauseController.Init(pauseMenuManager, audioTimeSyncController, beatmapCallbacksUpdater, beatmapObjectManager);
        GameSongController gameSongController = gameObject.AddComponent<GameSongController>();
        gameSongController.Init(audioTimeSyncController, beatmapCallbacksController);
        gameObject.AddComponent<StandardLevelGameplayManager>().Init(audioTimeSyncController, gameEnergyCounter, prepareLevelCompletionResults, pauseController, pauseMenuManager, gameSongController, _sceneSetupData.gameplayModifiers);
        gameObject.AddComponent<PlayerTransforms>().Init(NewChild("Head").transform);
        gameObject.AddComponent<SaberManager>().Init(NewSaber("LeftHand", XRNode.LeftHand, SaberType.SaberA), NewSaber("RightHand", XRNode.RightHand, SaberType.SaberB), beatmapObjectManager, audioTimeSyncController);
        gameObject.AddComponent<AudioListenerController>();
        gameObject.AddComponent<MainAudioEffects>();
        gameObject.AddComponent<BeatEffectSpawner>().Init(beatmapObjectManager);
        gameObject.AddComponent<CuttingManager>();
        ColorManager colorManager = gameObject.AddComponent<ColorManager>();
        gameObject.AddComponent<NoteCutCoreEffectsSpawner>().Init(gameObject.AddComponent<NoteDebrisSpawner>(), colorManager, beatmapObjectManager);
        gameObject.AddComponent<BeatmapObjectSpawnController>().Init(beatmapCallbacksController, beatmapObjectManager);
        gameObject.AddComponent<PlayerInput>().Init(level, pauseController, pauseMenuManager, audioTimeSyncController);
    }

    private GameObject NewChild(string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(transform);
        return child;
    }

    /// <summary>A hand's controller with its saber.</summary>
    private Saber NewSaber(string hand, XRNode node, SaberType saberType)
    {
        GameObject controller = NewChild(hand);
        controller.AddComponent<VRController>().Init(node, new OpenVRHelper());
        Saber saber = new GameObject(saberType.ToString()).AddComponent<Saber>();
        saber.transform.SetParent(controller.transform);
        saber.saberType = saberType;
        return saber;
    }
}

/// <summary>
/// The song clock: the song time is the clip's time, which runs at the time scale; offsets given to StartSong
/// and SeekTo are heard seconds from the start time.
/// </summary>
public class AudioTimeSyncController : MonoBehaviour
{
    private AudioSource _audioSource;
    private AudioManagerSO _audioManager;
    private float _timeScale = 1f;
    private float _startSongTime;
    private float _songTime;
    private bool _audioStarted;

    public enum State
    {
        Playing,
        Paused,
        Stopped
    }

    public State state { get; private set; } = State.Stopped;

    public float songTime => _songTime;

    public float songLength => _audioSource.clip.length;

    public float songEndTime => songLength;

    public float timeScale => _timeScale;

    internal void Init(AudioClip song, float timeScale, AudioManagerSO audioManager)
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.clip = song;
        _timeScale = timeScale;
        _audioManager = audioManager;
    }

    /// <summary>Plays from the offset the first time; once started, it only plays on from where the clip is.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSong(float startTimeOffset = 0f)
    {
        _audioSource.pitch = _timeScale;
        if (!_audioStarted)
        {
            _audioStarted = true;
            SeekTo(startTimeOffset);
            Game.Log($"'{_audioSource.clip.name}' plays at song speed {_timeScale:0.00}, heard at pitch {_audioSource.pitch * _audioManager.musicPitch:0.00}");
        }
        _audioSource.Play();
        state = State.Playing;
    }

    public void SeekTo(float audioTimeOffset)
    {
        _audioSource.time = _startSongTime + audioTimeOffset * _timeScale;
        _songTime = _audioSource.time;
    }

    public void Pause()
    {
        if (state == State.Playing)
        {
            _audioSource.Pause();
            state = State.Paused;
        }
    }

    public void Resume()
    {
        if (state == State.Paused)
        {
            _audioSource.UnPause();
            state = State.Playing;
        }
    }

    public void StopSong()
    {
        Game.Log($"'{_audioSource.clip.name}' stops at {songTime:0.00} s; it played at volume {_audioSource.volume:0.00}");
        _audioSource.Stop();
        state = State.Stopped;
    }

    private void Update()
    {
        if (state == State.Playing)
        {
            _songTime = _audioSource.isPlaying ? _audioSource.time : songLength;
        }
    }
}

public enum ColorType
{
    None = -1,
    ColorA,
    ColorB
}

public enum NoteCutDirection
{
    Up,
    Down,
    Left,
    Right,
    Any
}

public enum NoteLineLayer
{
    Base,
    Upper,
    Top
}

public class NoteData : BeatmapObjectData
{
    public NoteData(float time, ColorType colorType = ColorType.ColorA, NoteCutDirection cutDirection = NoteCutDirection.Down, int lineIndex = 1, NoteLineLayer noteLineLayer = NoteLineLayer.Base) : base(time)
    {
        this.colorType = colorType;
        this.cutDirection = cutDirection;
        this.lineIndex = lineIndex;
        this.noteLineLayer = noteLineLayer;
    }

    public enum ScoringType
    {
        Ignore,
        NoScore,
        Normal,
        ArcHead,
        ArcTail,
        ChainHead,
        ChainLink
    }

    /// <summary>
    /// Fixed to Normal in this stub; in the game, notes such as arc heads and chain links carry
    /// their own scoring type.
    /// </summary>
    public ScoringType scoringType => ScoringType.Normal;

    public enum GameplayType
    {
        Normal,
        Bomb
    }

    public GameplayType gameplayType { get; internal set; }

    public ColorType colorType { get; }

    public NoteCutDirection cutDirection { get; }

    public int lineIndex { get; }

    public NoteLineLayer noteLineLayer { get; }

    public NoteData CopyWith() => new NoteData(time, colorType, cutDirection, lineIndex, noteLineLayer) { gameplayType = gameplayType };
}

public class ObstacleData : BeatmapObjectData
{
    public ObstacleData(float time, float duration) : base(time)
    {
        this.duration = duration;
    }

    public float duration { get; }
}

/// <summary>An arc from a head note to a tail, or a burst slider: a chain cut into slices.</summary>
public class SliderData : BeatmapObjectData
{
    public SliderData(float time, float tailTime, Type sliderType = Type.Normal, int sliceCount = 1) : base(time)
    {
        this.tailTime = tailTime;
        this.sliderType = sliderType;
        this.sliceCount = sliceCount;
    }

    public enum Type
    {
        Normal,
        Burst
    }

    public float tailTime { get; }

    public Type sliderType { get; }

    public int sliceCount { get; }
}

public readonly struct NoteCutInfo
{
    public readonly NoteData noteData;
    public readonly bool speedOK;
    public readonly bool directionOK;
    public readonly bool saberTypeOK;
    public readonly bool wasCutTooSoon;

    public NoteCutInfo(NoteData noteData, bool speedOK, bool directionOK, bool saberTypeOK, bool wasCutTooSoon)
    {
        this.noteData = noteData;
        this.speedOK = speedOK;
        this.directionOK = directionOK;
        this.saberTypeOK = saberTypeOK;
        this.wasCutTooSoon = wasCutTooSoon;
    }

    /// <summary>
    /// This stub keeps only the five flags and drops the saber, timing and cut-geometry arguments,
    /// which the game's NoteCutInfo keeps as fields.
    /// </summary>
    public NoteCutInfo(NoteData noteData, bool speedOK, bool directionOK, bool saberTypeOK, bool wasCutTooSoon, float saberSpeed, Vector3 saberDir, SaberType saberType, float timeDeviation, float cutDirDeviation, Vector3 cutPoint, Vector3 cutNormal, float cutDistanceToCenter, float cutAngle, Quaternion worldRotation, Quaternion inverseWorldRotation, Quaternion noteRotation, Vector3 notePosition, ISaberMovementData saberMovementData)
        : this(noteData, speedOK, directionOK, saberTypeOK, wasCutTooSoon)
    {
    }

    public bool allIsOK => speedOK && directionOK && saberTypeOK && !wasCutTooSoon;

    public enum FailReason
    {
        None,
        WrongColor,
        TooSlow,
        WrongDirection,
        CutTooSoon
    }

    public FailReason failReason => !saberTypeOK ? FailReason.WrongColor : !speedOK ? FailReason.TooSlow : !directionOK ? FailReason.WrongDirection : wasCutTooSoon ? FailReason.CutTooSoon : FailReason.None;
}

public interface ISaberMovementData
{
}

public delegate void NoteWasCutDelegate(NoteController noteController, in NoteCutInfo noteCutInfo);

/// <summary>A note flying towards the player; the player's saber cuts it at its time (see SaberManager), or it is missed as it passes.</summary>
public class NoteController : MonoBehaviour
{
    private const float MissTimeOffset = 0.15f;
    private NoteData _noteData;
    private AudioTimeSyncController _audioTimeSyncController;
    internal LevelFile.PlayerAction playerAction;
    internal bool paused;

    public NoteData noteData => _noteData;

    public Transform noteTransform => transform;

    public event NoteWasCutDelegate noteWasCutEvent;

    public event Action<NoteController> noteWasMissedEvent;

    internal void Init(NoteData noteData, AudioTimeSyncController audioTimeSyncController, LevelFile.PlayerAction playerAction)
    {
        _noteData = noteData;
        _audioTimeSyncController = audioTimeSyncController;
        this.playerAction = playerAction;
        Update();
    }

    private void Update()
    {
        if (paused)
        {
            return;
        }
        float songTime = _audioTimeSyncController.songTime;
        transform.localPosition = new Vector3(_noteData.lineIndex, (int)_noteData.noteLineLayer, (_noteData.time - songTime) * BeatmapObjectManager.Speed);
        if (songTime >= _noteData.time + MissTimeOffset)
        {
            SendNoteWasMissedEvent();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SendNoteWasCutEvent(in NoteCutInfo noteCutInfo) => noteWasCutEvent?.Invoke(this, noteCutInfo);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SendNoteWasMissedEvent() => noteWasMissedEvent?.Invoke(this);
}

public class GameNoteController : NoteController
{
}

public class BurstSliderGameNoteController : NoteController
{
}

public class BombNoteController : NoteController
{
}

/// <summary>A wall flying towards the player; it is gone once its end has passed the player.</summary>
public class ObstacleController : MonoBehaviour
{
    private AudioTimeSyncController _audioTimeSyncController;
    private float _passTime;
    internal bool paused;

    public ObstacleData obstacleData { get; private set; }

    public event Action<ObstacleController> finishedMovementEvent;

    internal void Init(ObstacleData obstacleData, float jumpDuration, AudioTimeSyncController audioTimeSyncController)
    {
        this.obstacleData = obstacleData;
        _passTime = obstacleData.time + obstacleData.duration + jumpDuration * 0.5f;
        _audioTimeSyncController = audioTimeSyncController;
        Update();
    }

    private void Update()
    {
        if (paused)
        {
            return;
        }
        float songTime = _audioTimeSyncController.songTime;
        transform.localPosition = new Vector3(0f, 0f, (obstacleData.time - songTime) * BeatmapObjectManager.Speed);
        if (songTime >= _passTime)
        {
            finishedMovementEvent?.Invoke(this);
        }
    }
}

/// <summary>An arc from a note to a later one; it is gone once its tail has passed the player.</summary>
public class SliderController : MonoBehaviour
{
    private AudioTimeSyncController _audioTimeSyncController;
    private float _passTime;
    internal bool paused;

    public SliderData sliderData { get; private set; }

    public event Action<SliderController> finishedMovementEvent;

    internal void Init(SliderData sliderData, float jumpDuration, AudioTimeSyncController audioTimeSyncController)
    {
        this.sliderData = sliderData;
        _passTime = sliderData.tailTime + jumpDuration * 0.5f;
        _audioTimeSyncController = audioTimeSyncController;
    }

    private void Update()
    {
        if (!paused && _audioTimeSyncController.songTime >= _passTime)
        {
            finishedMovementEvent?.Invoke(this);
        }
    }
}

/// <summary>Puts notes, obstacles and arcs on the track, and takes them off when cut, missed or passed.</summary>
public class BeatmapObjectManager : MonoBehaviour
{
    internal const float Speed = 10f;
    private AudioTimeSyncController _audioTimeSyncController;
    private Dictionary<NoteData, LevelFile.PlayerAction> _playerActions;
    private bool _hidden;
    private bool _paused;

    public List<NoteController> activeNotes { get; } = new List<NoteController>();

    public List<ObstacleController> activeObstacles { get; } = new List<ObstacleController>();

    public List<SliderController> activeSliders { get; } = new List<SliderController>();

    public event NoteWasCutDelegate noteWasCutEvent;

    public event Action<NoteController> noteWasMissedEvent;

    public event Action<NoteController> noteWasSpawnedEvent;

    internal void Init(AudioTimeSyncController audioTimeSyncController, Dictionary<NoteData, LevelFile.PlayerAction> playerActions)
    {
        _audioTimeSyncController = audioTimeSyncController;
        _playerActions = playerActions;
    }

    public void SpawnNote(NoteData noteData, BeatmapObjectSpawnMovementData.NoteSpawnData noteSpawnData, float rotation)
    {
        NoteController noteController = noteData.gameplayType == NoteData.GameplayType.Bomb ? new GameObject("Bomb").AddComponent<BombNoteController>() : new GameObject("Note").AddComponent<GameNoteController>();
        noteController.Init(noteData, _audioTimeSyncController, _playerActions.TryGetValue(noteData, out LevelFile.PlayerAction action) ? action : LevelFile.PlayerAction.Miss);
        AddSpawnedNoteController(noteController, noteSpawnData, rotation);
    }

    public void SpawnObstacle(ObstacleData obstacleData, BeatmapObjectSpawnMovementData.ObstacleSpawnData obstacleSpawnData, float rotation)
    {
        ObstacleController obstacleController = new GameObject("Obstacle").AddComponent<ObstacleController>();
        obstacleController.Init(obstacleData, obstacleSpawnData.jumpDuration, _audioTimeSyncController);
        AddSpawnedObstacleController(obstacleController, obstacleSpawnData, rotation);
    }

    public void SpawnSlider(SliderData sliderData, BeatmapObjectSpawnMovementData.SliderSpawnData sliderSpawnData, float rotation)
    {
        SliderController sliderController = new GameObject("Slider").AddComponent<SliderController>();
        sliderController.Init(sliderData, sliderSpawnData.jumpDuration, _audioTimeSyncController);
        AddSpawnedSliderController(sliderController, sliderSpawnData, rotation);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddSpawnedNoteController(NoteController noteController, BeatmapObjectSpawnMovementData.NoteSpawnData noteSpawnData, float rotation)
    {
        noteController.transform.localRotation = Quaternion.Euler(0f, rotation, 0f);
        noteController.noteWasCutEvent += HandleNoteControllerNoteWasCut;
        noteController.noteWasMissedEvent += HandleNoteControllerNoteWasMissed;
        noteController.paused = _paused;
        noteController.gameObject.SetActive(!_hidden);
        activeNotes.Add(noteController);
        noteWasSpawnedEvent?.Invoke(noteController);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddSpawnedObstacleController(ObstacleController obstacleController, BeatmapObjectSpawnMovementData.ObstacleSpawnData obstacleSpawnData, float rotation)
    {
        obstacleController.transform.localRotation = Quaternion.Euler(0f, rotation, 0f);
        obstacleController.finishedMovementEvent += Despawn;
        obstacleController.paused = _paused;
        obstacleController.gameObject.SetActive(!_hidden);
        activeObstacles.Add(obstacleController);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddSpawnedSliderController(SliderController sliderController, BeatmapObjectSpawnMovementData.SliderSpawnData sliderSpawnData, float rotation)
    {
        sliderController.finishedMovementEvent += Despawn;
        sliderController.paused = _paused;
        sliderController.gameObject.SetActive(!_hidden);
        activeSliders.Add(sliderController);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleNoteControllerNoteWasCut(NoteController noteController, in NoteCutInfo noteCutInfo)
    {
        noteWasCutEvent?.Invoke(noteController, noteCutInfo);
        Despawn(noteController);
    }

    /// <summary>A note passed by is missed; a bomb passed by is only gone.</summary>
    private void HandleNoteControllerNoteWasMissed(NoteController noteController)
    {
        if (noteController.noteData.gameplayType != NoteData.GameplayType.Bomb)
        {
            noteWasMissedEvent?.Invoke(noteController);
        }
        Despawn(noteController);
    }

    public void Despawn(NoteController noteController) => DespawnInternal(noteController);

    public void Despawn(ObstacleController obstacleController) => DespawnInternal(obstacleController);

    public void Despawn(SliderController sliderController) => DespawnInternal(sliderController);

    public virtual void DespawnInternal(NoteController noteController)
    {
    }

    public virtual void DespawnInternal(ObstacleController obstacleController)
    {
    }

    public virtual void DespawnInternal(SliderController sliderNoteController)
    {
    }

    /// <summary>Hidden objects are not seen (the pause menu hides them); those spawned meanwhile start hidden.</summary>
    public void HideAllBeatmapObjects(bool hide)
    {
        _hidden = hide;
        foreach (Component controller in activeNotes.Concat<Component>(activeObstacles).Concat(activeSliders))
        {
            controller.gameObject.SetActive(!hide);
        }
    }

    /// <summary>Paused objects stand still and are not missed.</summary>
    public void PauseAllBeatmapObjects(bool pause)
    {
        _paused = pause;
        activeNotes.ForEach(x => x.paused = pause);
        activeObstacles.ForEach(x => x.paused = pause);
        activeSliders.ForEach(x => x.paused = pause);
    }
}

public class BasicBeatmapObjectManager : BeatmapObjectManager
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DespawnInternal(NoteController noteController)
    {
        activeNotes.Remove(noteController);
        Object.Destroy(noteController.gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DespawnInternal(ObstacleController obstacleController)
    {
        activeObstacles.Remove(obstacleController);
        Object.Destroy(obstacleController.gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DespawnInternal(SliderController sliderNoteController)
    {
        activeSliders.Remove(sliderNoteController);
        Object.Destroy(sliderNoteController.gameObject);
    }
}

/// <summary>The energy bar: a good cut fills it a little, a bad cut or a miss drains it; empty fails the level.</summary>
public class GameEnergyCounter : MonoBehaviour
{
    public float energy { get; private set; } = 0.5f;

    internal void Init(BeatmapObjectManager beatmapObjectManager)
    {
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) => AddEnergy(info.allIsOK ? 0.01f : -0.1f);
        beatmapObjectManager.noteWasMissedEvent += _ => AddEnergy(-0.15f);
    }

    public event Action gameEnergyDidReach0Event;

    private void AddEnergy(float value)
    {
        bool wasAbove0 = energy > 0f;
        energy = Mathf.Clamp01(energy + value);
        if (wasAbove0 && energy <= 0f)
        {
            gameEnergyDidReach0Event?.Invoke();
        }
    }
}

public class LevelCompletionResults
{
    public LevelEndStateType levelEndStateType;
    public LevelEndAction levelEndAction;
    public int goodCutsCount;
    public int badCutsCount;
    public int missedCount;
    public int maxCombo;
    public bool fullCombo;
    public int multipliedScore;
    public int modifiedScore;
    public RankModel.Rank rank;
    public float energy;
    public float endSongTime;

    public enum LevelEndStateType
    {
        Incomplete,
        Cleared,
        Failed
    }

    public enum LevelEndAction
    {
        None,
        Quit,
        Restart
    }
}

/// <summary>Counts the level's cuts and misses, and fills the results when the level ends.</summary>
public class PrepareLevelCompletionResults : MonoBehaviour
{
    private GameEnergyCounter _gameEnergyCounter;
    private AudioTimeSyncController _audioTimeSyncController;
    private ScoreController _scoreController;
    private ComboController _comboController;
    private GameplayModifiersModelSO _gameplayModifiersModel;
    private GameplayModifiers _gameplayModifiers;
    private IReadonlyBeatmapData _beatmapData;
    private int _goodCuts, _badCuts, _missed;

    internal void Init(BeatmapObjectManager beatmapObjectManager, GameEnergyCounter gameEnergyCounter, AudioTimeSyncController audioTimeSyncController, ScoreController scoreController, ComboController comboController, IReadonlyBeatmapData beatmapData, GameplayModifiers gameplayModifiers)
    {
        _gameEnergyCounter = gameEnergyCounter;
        _audioTimeSyncController = audioTimeSyncController;
        _scoreController = scoreController;
        _comboController = comboController;
        _beatmapData = beatmapData;
        _gameplayModifiers = gameplayModifiers;
        _gameplayModifiersModel = ScriptableObject.CreateInstance<GameplayModifiersModelSO>();
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) =>
        {
            if (info.allIsOK)
            {
                _goodCuts++;
            }
            else
            {
                _badCuts++;
            }
        };
        beatmapObjectManager.noteWasMissedEvent += _ => _missed++;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public LevelCompletionResults FillLevelCompletionResults(LevelCompletionResults.LevelEndStateType levelEndStateType, LevelCompletionResults.LevelEndAction levelEndAction)
    {
        List<GameplayModifierParamsSO> modifierParams = _gameplayModifiersModel.CreateModifierParamsList(_gameplayModifiers);
        int modifiedScore = _gameplayModifiersModel.GetModifiedScoreForGameplayModifiers(_scoreController.multipliedScore, modifierParams, _gameEnergyCounter.energy);
        int maxModifiedScore = _gameplayModifiersModel.GetModifiedScoreForGameplayModifiers(ScoreModel.ComputeMaxMultipliedScoreForBeatmap(_beatmapData), modifierParams, 1f);
        return new LevelCompletionResults
        {
            levelEndStateType = levelEndStateType,
            levelEndAction = levelEndAction,
            goodCutsCount = _goodCuts,
            badCutsCount = _badCuts,
            missedCount = _missed,
            maxCombo = _comboController.maxCombo,
            fullCombo = _badCuts == 0 && _missed == 0,
            multipliedScore = _scoreController.multipliedScore,
            modifiedScore = modifiedScore,
            rank = RankModel.GetRankForScore(modifiedScore, maxModifiedScore),
            energy = _gameEnergyCounter.energy,
            endSongTime = _audioTimeSyncController.songTime
        };
    }
}

/// <summary>
/// Starts the song, and ends the level when the song is over (cleared), the energy is gone (failed) or the
/// player leaves from the pause menu (quit).
/// </summary>
public class StandardLevelGameplayManager : MonoBehaviour
{
    private AudioTimeSyncController _audioTimeSyncController;
    private GameEnergyCounter _gameEnergyCounter;
    private PrepareLevelCompletionResults _prepareLevelCompletionResults;
    private InitData _initData;
    private bool _finished;

    /// <summary>Whether the level fails when the energy is gone (not with the no-fail modifier).</summary>
    public class InitData
    {
        public readonly bool failOn0Energy;

        public InitData(bool failOn0Energy)
        {
            this.failOn0Energy = failOn0Energy;
        }
    }

    internal void Init(AudioTimeSyncController audioTimeSyncController, GameEnergyCounter gameEnergyCounter, PrepareLevelCompletionResults prepareLevelCompletionResults, PauseController pauseController, PauseMenuManager pauseMenuManager, GameSongController gameSongController, GameplayModifiers gameplayModifiers)
    {
        _audioTimeSyncController = audioTimeSyncController;
        _gameEnergyCounter = gameEnergyCounter;
        _prepareLevelCompletionResults = prepareLevelCompletionResults;
        _initData = new InitData(!gameplayModifiers.noFailOn0Energy);
        pauseController.didReturnToMenuEvent += () => Finish(LevelCompletionResults.LevelEndStateType.Incomplete, LevelCompletionResults.LevelEndAction.Quit);
        gameSongController.songDidFinishEvent += () => Finish(LevelCompletionResults.LevelEndStateType.Cleared, LevelCompletionResults.LevelEndAction.None);
    }

    private void Start() => _audioTimeSyncController.StartSong();

    private void Update()
    {
        if (!_finished && _audioTimeSyncController.state == AudioTimeSyncController.State.Playing && _initData.failOn0Energy && _gameEnergyCounter.energy <= 0f)
        {
            gameObject.AddComponent<AudioPitchGainEffect>().StartEffect(1f, null);
            Finish(LevelCompletionResults.LevelEndStateType.Failed, LevelCompletionResults.LevelEndAction.None);
        }
    }

    private void Finish(LevelCompletionResults.LevelEndStateType levelEndStateType, LevelCompletionResults.LevelEndAction levelEndAction)
    {
        if (_finished)
        {
            return;
        }
        _finished = true;
        _audioTimeSyncController.StopSong();
        Game.LevelFinished(_prepareLevelCompletionResults.FillLevelCompletionResults(levelEndStateType, levelEndAction));
    }
}

/// <summary>Tells when the song has played to its end.</summary>
public class GameSongController : MonoBehaviour
{
    private AudioTimeSyncController _audioTimeSyncController;
    private BeatmapCallbacksController _beatmapCallbacksController;

    public event Action songDidFinishEvent;

    internal void Init(AudioTimeSyncController audioTimeSyncController, BeatmapCallbacksController beatmapCallbacksController)
    {
        _audioTimeSyncController = audioTimeSyncController;
        _beatmapCallbacksController = beatmapCallbacksController;
    }

    private void Update()
    {
        if (_audioTimeSyncController.state == AudioTimeSyncController.State.Playing && _audioTimeSyncController.songTime >= _audioTimeSyncController.songEndTime)
        {
            songDidFinishEvent?.Invoke();
        }
    }
}
