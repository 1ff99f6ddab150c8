// Stand-in for the game's gameplay classes, plain: the installer that sets a level up, the song clock, the
// notes and their cut or miss, the energy bar and the level's results. Patched methods are NoInlining.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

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
        BeatmapObjectManager beatmapObjectManager = gameObject.AddComponent<BeatmapObjectManager>();
        GameEnergyCounter gameEnergyCounter = gameObject.AddComponent<GameEnergyCounter>();
        float songSpeedMul = _sceneSetupData.gameplayModifiers.songSpeedMul;
        // The song plays faster at a higher song speed; the music's pitch is shifted back by 1 / speed.
        this._audioManager.musicPitch = 1f / songSpeedMul;
        audioTimeSyncController.Init(AudioClip.Create(level.songName, (int)(level.songLength * 44100), 2, 44100, false), songSpeedMul, _audioManager);
        beatmapObjectManager.Init(audioTimeSyncController, level.notes);
        gameEnergyCounter.Init(beatmapObjectManager);
        ScoreController scoreController = gameObject.AddComponent<ScoreController>();
        scoreController.Init(beatmapObjectManager, ScriptableObject.CreateInstance<GameplayModifiersModelSO>(), _sceneSetupData.gameplayModifiers);
        gameObject.AddComponent<RelativeScoreAndImmediateRankCounter>().Init(scoreController);
        ComboController comboController = gameObject.AddComponent<ComboController>();
        comboController.Init(beatmapObjectManager);
        BeatmapData beatmapData = new BeatmapData(level.notes.Select(n => new NoteData(n.time)));
        PrepareLevelCompletionResults prepareLevelCompletionResults = gameObject.AddComponent<PrepareLevelCompletionResults>();
        prepareLevelCompletionResults.Init(beatmapObjectManager, gameEnergyCounter, audioTimeSyncController, scoreController, comboController, beatmapData, _sceneSetupData.gameplayModifiers);
        PauseMenuManager pauseMenuManager = NewChild("PauseMenu").AddComponent<PauseMenuManager>();
        PauseController pauseController = gameObject.AddComponent<PauseController>();
        pauseController.Init(pauseMenuManager, audioTimeSyncController);
        gameObject.AddComponent<StandardLevelGameplayManager>().Init(audioTimeSyncController, gameEnergyCounter, prepareLevelCompletionResults, pauseController, pauseMenuManager);
        gameObject.AddComponent<PlayerTransforms>().Init(NewChild("Head").transform);
        gameObject.AddComponent<SaberManager>();
        gameObject.AddComponent<CuttingManager>();
        ColorManager colorManager = gameObject.AddComponent<ColorManager>();
        gameObject.AddComponent<NoteCutCoreEffectsSpawner>().Init(gameObject.AddComponent<NoteDebrisSpawner>(), colorManager, beatmapObjectManager);
        BeatmapCallbacksController beatmapCallbacksController = gameObject.AddComponent<BeatmapCallbacksController>().Init(beatmapData);
        gameObject.AddComponent<BeatmapObjectSpawnController>().Init(beatmapCallbacksController);
        gameObject.AddComponent<GameSongController>().Init(beatmapCallbacksController);
        gameObject.AddComponent<PlayerInput>().Init(level, pauseController, pauseMenuManager, audioTimeSyncController);
    }

    private GameObject NewChild(string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(transform);
        return child;
    }
}

public class AudioTimeSyncController : MonoBehaviour
{
    private AudioSource _audioSource;
    private AudioManagerSO _audioManager;
    private float _timeScale = 1f;

    public enum State
    {
        Playing,
        Paused,
        Stopped
    }

    public State state { get; private set; } = State.Stopped;

    public float songTime { get; private set; }

    public float songLength => _audioSource.clip.length;

    public float timeScale => _timeScale;

    internal void Init(AudioClip song, float timeScale, AudioManagerSO audioManager)
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.clip = song;
        _timeScale = timeScale;
        _audioManager = audioManager;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSong(float startTimeOffset = 0f)
    {
        _audioSource.pitch = _timeScale;
        _audioSource.time = startTimeOffset;
        _audioSource.Play();
        state = State.Playing;
        Game.Log($"'{_audioSource.clip.name}' plays at song speed {_timeScale:0.00}, heard at pitch {_audioSource.pitch * _audioManager.musicPitch:0.00}");
    }

    public void Pause()
    {
        _audioSource.Pause();
        state = State.Paused;
    }

    public void Resume()
    {
        _audioSource.UnPause();
        state = State.Playing;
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
            songTime = _audioSource.isPlaying ? _audioSource.time : songLength;
        }
    }
}

public enum ColorType
{
    None = -1,
    ColorA = 0,
    ColorB = 1
}

public class NoteData : BeatmapObjectData
{
    public NoteData(float time) : base(time)
    {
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

    /// <summary>The saber colour that cuts the note; the level file's notes are all of the first.</summary>
    public ColorType colorType => ColorType.ColorA;

    public ScoringType scoringType => ScoringType.Normal;

    public enum GameplayType
    {
        Normal,
        Bomb
    }

    public GameplayType gameplayType { get; internal set; }
}

public class NoteController : MonoBehaviour
{
    /// <summary>What the player does with this note, as the level file says.</summary>
    internal LevelFile.PlayerAction playerAction;

    public NoteData noteData { get; internal set; }

    public Transform noteTransform => transform;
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

    public NoteCutInfo(NoteData noteData, bool speedOK, bool directionOK, bool saberTypeOK, bool wasCutTooSoon, float saberSpeed, Vector3 saberDir, SaberType saberType, float timeDeviation, float cutDirDeviation, Vector3 cutPoint, Vector3 cutNormal, float cutDistanceToCenter, float cutAngle, Quaternion worldRotation, Quaternion inverseWorldRotation, Quaternion noteRotation, Vector3 notePosition, ISaberMovementData saberMovementData)
        : this(noteData, speedOK, directionOK, saberTypeOK, wasCutTooSoon)
    {
    }

    public bool allIsOK => speedOK && directionOK && saberTypeOK && !wasCutTooSoon;
}

public interface ISaberMovementData
{
}

public delegate void NoteWasCutDelegate(NoteController noteController, in NoteCutInfo noteCutInfo);

/// <summary>Spawns each note ahead of its time; at its time the player cuts it, or it is missed as it passes.</summary>
public class BeatmapObjectManager : MonoBehaviour
{
    private const float SpawnAheadTime = 1f;
    private const float MissTimeOffset = 0.15f;
    private readonly Queue<LevelFile.Note> _notesToSpawn = new Queue<LevelFile.Note>();
    private readonly List<NoteController> _spawnedNotes = new List<NoteController>();
    private AudioTimeSyncController _audioTimeSyncController;

    public event NoteWasCutDelegate noteWasCutEvent;

    public event Action<NoteController> noteWasMissedEvent;

    internal void Init(AudioTimeSyncController audioTimeSyncController, IEnumerable<LevelFile.Note> notes)
    {
        _audioTimeSyncController = audioTimeSyncController;
        foreach (LevelFile.Note note in notes.OrderBy(n => n.time))
        {
            _notesToSpawn.Enqueue(note);
        }
    }

    private void Update()
    {
        float songTime = _audioTimeSyncController.songTime;
        while (_notesToSpawn.Count > 0 && _notesToSpawn.Peek().time - SpawnAheadTime <= songTime)
        {
            LevelFile.Note note = _notesToSpawn.Dequeue();
            NoteController noteController = new GameObject("Note").AddComponent<NoteController>();
            noteController.noteData = new NoteData(note.time) { gameplayType = note.bomb ? NoteData.GameplayType.Bomb : NoteData.GameplayType.Normal };
            noteController.playerAction = note.player;
            _spawnedNotes.Add(noteController);
        }
        foreach (NoteController noteController in _spawnedNotes.ToArray())
        {
            if (noteController.playerAction != LevelFile.PlayerAction.Miss && songTime >= noteController.noteData.time)
            {
                bool good = noteController.playerAction == LevelFile.PlayerAction.GoodCut;
                NoteCutInfo noteCutInfo = new NoteCutInfo(noteController.noteData, true, good, true, false);
                HandleNoteControllerNoteWasCut(noteController, noteCutInfo);
            }
            else if (songTime >= noteController.noteData.time + MissTimeOffset)
            {
                if (noteController.noteData.gameplayType != NoteData.GameplayType.Bomb)
                {
                    noteWasMissedEvent?.Invoke(noteController);
                }
                Despawn(noteController);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleNoteControllerNoteWasCut(NoteController noteController, in NoteCutInfo noteCutInfo)
    {
        noteWasCutEvent?.Invoke(noteController, noteCutInfo);
        Despawn(noteController);
    }

    private void Despawn(NoteController noteController)
    {
        _spawnedNotes.Remove(noteController);
        Object.Destroy(noteController.gameObject);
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

    private void AddEnergy(float value) => energy = Mathf.Clamp01(energy + value);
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
    private bool _finished;

    internal void Init(AudioTimeSyncController audioTimeSyncController, GameEnergyCounter gameEnergyCounter, PrepareLevelCompletionResults prepareLevelCompletionResults, PauseController pauseController, PauseMenuManager pauseMenuManager)
    {
        _audioTimeSyncController = audioTimeSyncController;
        _gameEnergyCounter = gameEnergyCounter;
        _prepareLevelCompletionResults = prepareLevelCompletionResults;
        pauseMenuManager.didPressMenuButtonEvent += () => Finish(LevelCompletionResults.LevelEndStateType.Incomplete, LevelCompletionResults.LevelEndAction.Quit);
    }

    private void Start() => _audioTimeSyncController.StartSong();

    private void Update()
    {
        if (_finished || _audioTimeSyncController.state != AudioTimeSyncController.State.Playing)
        {
            return;
        }
        if (_gameEnergyCounter.energy <= 0f)
        {
            gameObject.AddComponent<AudioPitchGainEffect>().StartEffect(1f, null);
            Finish(LevelCompletionResults.LevelEndStateType.Failed, LevelCompletionResults.LevelEndAction.None);
        }
        else if (_audioTimeSyncController.songTime >= _audioTimeSyncController.songLength)
        {
            Finish(LevelCompletionResults.LevelEndStateType.Cleared, LevelCompletionResults.LevelEndAction.None);
        }
    }

    private void Finish(LevelCompletionResults.LevelEndStateType levelEndStateType, LevelCompletionResults.LevelEndAction levelEndAction)
    {
        _finished = true;
        _audioTimeSyncController.StopSong();
        Game.LevelFinished(_prepareLevelCompletionResults.FillLevelCompletionResults(levelEndStateType, levelEndAction));
    }
}
