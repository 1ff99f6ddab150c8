// Stand-in for the game's other gameplay objects, plain: score and combo, the pause controller and its menu,
// the player's head, the sabers, and the effect spawners and HUD parts that the mods look up by type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>The score: a good cut scores 115 times the multiplier, which rises 1, 2, 4, 8 with good cuts and drops a step on a bad cut or a miss.</summary>
public class ScoreController : MonoBehaviour
{
    public const int MaxCutScore = 115;
    private int _multiplier = 1;
    private int _multiplierProgress;

    public event Action<int, int> scoreDidChangeEvent;

    public int multipliedScore { get; private set; }

    public int modifiedScore => multipliedScore;

    internal void Init(BeatmapObjectManager beatmapObjectManager)
    {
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
