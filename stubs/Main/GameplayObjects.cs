// Stand-in for the game's other gameplay objects, plain: score and combo, the pause controller and its menu,
// the player's head, the sabers, and the effect spawners and HUD parts that the mods look up by type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The score: a good cut scores 115 times the multiplier, which rises 1, 2, 4, 8 with good cuts and drops a step on a bad cut or a miss.</summary>
public class ScoreController : MonoBehaviour
{
    public const int MaxCutScore = 115;
    private int _multiplier = 1;
    private int _multiplierProgress;

    public event Action<int, int> scoreDidChangeEvent;

    public int multipliedScore { get; private set; }

    public int modifiedScore => multipliedScore;

    public BeatmapObjectManager _beatmapObjectManager;
    private int _maxMultiplier = 1;
    private int _maxMultiplierProgress;

    /// <summary>The score of a perfect play of the notes passed so far.</summary>
    public int immediateMaxPossibleMultipliedScore { get; private set; }

    internal void Init(BeatmapObjectManager beatmapObjectManager)
    {
        _beatmapObjectManager = beatmapObjectManager;
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) => AddMaxPossible();
        beatmapObjectManager.noteWasMissedEvent += _ => AddMaxPossible();
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) =>
        {
            if (info.allIsOK)
            {
                multipliedScore += MaxCutScore * _multiplier;
                (_multiplier, _multiplierProgress) = NextMultiplier(_multiplier, _multiplierProgress);
                scoreDidChangeEvent?.Invoke(multipliedScore, modifiedScore);
            }
            else
            {
                LoseMultiplier();
            }
        };
        beatmapObjectManager.noteWasMissedEvent += _ => LoseMultiplier();
    }

    private void AddMaxPossible()
    {
        immediateMaxPossibleMultipliedScore += MaxCutScore * _maxMultiplier;
        (_maxMultiplier, _maxMultiplierProgress) = NextMultiplier(_maxMultiplier, _maxMultiplierProgress);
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

    public int combo { get; private set; }

    public int maxCombo { get; private set; }

    internal void Init(BeatmapObjectManager beatmapObjectManager)
    {
        beatmapObjectManager.noteWasCutEvent += (NoteController _, in NoteCutInfo info) => SetCombo(info.allIsOK ? combo + 1 : 0);
        beatmapObjectManager.noteWasMissedEvent += _ => SetCombo(0);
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

    public event Action didPressContinueButtonEvent;

    public event Action didPressMenuButtonEvent;

    /// <summary>The menu's parts: its animation, and its container holding the back, restart and continue buttons.</summary>
    internal void Build()
    {
        _pauseAnimationController = gameObject.AddComponent<PauseAnimationController>();
        _environmentSpawnRotation = gameObject.AddComponent<EnvironmentSpawnRotation>();
        _pauseContainerTransform = new GameObject("PauseContainer").transform;
        _pauseContainerTransform.SetParent(transform);
        Transform buttons = new GameObject("Buttons").transform;
        buttons.SetParent(_pauseContainerTransform);
        Button NewButton(string name)
        {
            GameObject button = new GameObject(name);
            button.transform.SetParent(buttons);
            return button.AddComponent<Button>();
        }
        _backButton = NewButton("BackButton");
        _restartButton = NewButton("RestartButton");
        _continueButton = NewButton("ContinueButton");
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

    internal void Init(PauseMenuManager pauseMenuManager, AudioTimeSyncController audioTimeSyncController)
    {
        _pauseMenuManager = pauseMenuManager;
        _audioTimeSyncController = audioTimeSyncController;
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

    /// <summary>Sabers off (the pause menu's pointers instead) once RefreshSabers applies it.</summary>
    public bool disableSabers { get; set; }

    public bool sabersEnabled { get; private set; } = true;

    public void RefreshSabers() => sabersEnabled = !disableSabers;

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

public class CoreGameHUDController : MonoBehaviour
{
}

public class FlyingGameHUDRotation : MonoBehaviour
{
}

public class GameEnergyUIPanel : MonoBehaviour
{
}
