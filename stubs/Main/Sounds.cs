// Stand-in for the game's sounds, plain: the menu's music and song previews (SongPreviewPlayer), the click of
// a menu button, the swing and cut sound of each note, the bomb-cut and fail sounds, and the fireworks of the
// results screen. No sound is made: each plays on an AudioSource, and what the player hears in a level is
// logged as "[Game] ..." lines. Patched methods are NoInlining, one overload each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HMUI;
using UnityEngine;

public class RandomObjectPicker<T>
{
    private readonly T[] _objects;

    public RandomObjectPicker(T[] objects)
    {
        _objects = objects;
    }

    public T PickRandomObject() => _objects.Length == 0 ? default : _objects[UnityEngine.Random.Range(0, _objects.Length)];
}

/// <summary>Plays a click, at a random pitch, when a menu button is pressed.</summary>
public class BasicUIAudioManager : MonoBehaviour
{
    private RandomObjectPicker<AudioClip> _randomSoundPicker;
    private AudioSource _audioSource;
    private float _minPitch = 0.9f;
    private float _maxPitch = 1.1f;

    private void Awake()
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        _randomSoundPicker = new RandomObjectPicker<AudioClip>(new[] { AudioClip.Create("Click1", 4410, 1, 44100, false), AudioClip.Create("Click2", 4410, 1, 44100, false) });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleButtonClickEvent()
    {
        _audioSource.pitch = UnityEngine.Random.Range(_minPitch, _maxPitch);
        _audioSource.PlayOneShot(_randomSoundPicker.PickRandomObject(), 1f);
    }
}

/// <summary>
/// The menu's music player: two channels, the new clip on the other one; each frame the active channel fades
/// to the player's volume and the other fades out. Its default clip is the menu music. It logs each clip
/// once it is heard at its full volume.
/// </summary>
public class SongPreviewPlayer : MonoBehaviour
{
    private const float FadeSpeed = 2f;
    private AudioClip _defaultAudioClip;
    private float _volume;
    private AudioSourceVolumeController[] _audioSourceControllers;
    private int _activeChannel = -1;
    private bool _heard;

    public class AudioSourceVolumeController
    {
        public AudioSource audioSource;
    }

    private void Awake()
    {
        _defaultAudioClip = AudioClip.Create("MenuMusic", 44100 * 60, 2, 44100, false);
        _audioSourceControllers = new[] { new AudioSourceVolumeController { audioSource = gameObject.AddComponent<AudioSource>() }, new AudioSourceVolumeController { audioSource = gameObject.AddComponent<AudioSource>() } };
    }

    /// <summary>The menu plays its music whenever it is shown.</summary>
    private void OnEnable() => CrossfadeToDefault();

    public void CrossfadeToDefault() => CrossfadeTo(_defaultAudioClip, 1f, 0f, _defaultAudioClip.length, true, null);

    public void CrossfadeToNewDefault(AudioClip audioClip)
    {
        if (_defaultAudioClip == audioClip)
        {
            return;
        }
        _defaultAudioClip = audioClip;
        CrossfadeToDefault();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CrossfadeTo(AudioClip audioClip, float musicVolume, float startTime, float duration, bool isDefault, Action onFinished)
    {
        _activeChannel = (_activeChannel + 1) % _audioSourceControllers.Length;
        AudioSource audioSource = _audioSourceControllers[_activeChannel].audioSource;
        audioSource.clip = audioClip;
        audioSource.time = startTime;
        audioSource.volume = 0f;
        audioSource.Play();
        _volume = musicVolume;
        _heard = false;
    }

    private void Update()
    {
        for (int i = 0; i < _audioSourceControllers.Length; i++)
        {
            AudioSource audioSource = _audioSourceControllers[i].audioSource;
            float target = i == _activeChannel ? _volume : 0f;
            float step = Time.deltaTime * FadeSpeed;
            audioSource.volume = audioSource.volume < target ? Mathf.Min(target, audioSource.volume + step) : Mathf.Max(target, audioSource.volume - step);
            if (i != _activeChannel && audioSource.volume == 0f)
            {
                audioSource.Stop();
            }
        }
        AudioSource active = _audioSourceControllers[_activeChannel].audioSource;
        if (!_heard && active.volume == _volume)
        {
            _heard = true;
            Game.Log($"the menu plays '{active.clip.name}' at volume {active.volume:0.00}, pitch {active.pitch:0.00}");
        }
    }
}

public class MissionResultsViewController : ViewController
{
}

/// <summary>A firework of the results screen; it bangs as it explodes.</summary>
public class FireworkItemController : MonoBehaviour
{
    private AudioSource _audioSource;

    private void Awake()
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.clip = AudioClip.Create("FireworkExplosion", 44100, 2, 44100, false);
    }

    public void Explode() => PlayExplosionSound();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PlayExplosionSound()
    {
        _audioSource.Play();
        Game.Log($"a firework explodes at volume {_audioSource.volume:0.00}");
    }
}

/// <summary>
/// The swing sound of a note: it starts ahead of the note so that it sounds at the cut; the cut sets its
/// volume to the good or bad cut volume. A note not cut is silenced when the miss offset has passed.
/// </summary>
public class NoteCutSoundEffect : MonoBehaviour
{
    private AudioSource _audioSource;
    private float _goodCutVolume = 1f;
    private float _badCutVolume = 1f;
    private float _volume;
    private float _pitch;
    private float _aheadTime;
    private float _noteMissedTimeOffset;
    private bool _noteWasCut;
    private NoteController _noteController;
    internal MemoryPoolContainer<NoteCutSoundEffect> container;

    private void Awake() => _audioSource = gameObject.AddComponent<AudioSource>();

    /// <summary>Plays the clip from the time that puts the cut, "timeToNote" seconds of song away, at aheadTime into it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(AudioClip audioClip, NoteController noteController, float timeToNote, float aheadTime, float noteMissedTimeOffset, float pitch, float volume)
    {
        _noteController = noteController;
        _aheadTime = aheadTime;
        _noteMissedTimeOffset = noteMissedTimeOffset;
        _pitch = pitch;
        _volume = volume;
        _noteWasCut = false;
        _audioSource.clip = audioClip;
        _audioSource.pitch = pitch;
        _audioSource.time = aheadTime * pitch - timeToNote;
        _audioSource.volume = volume;
        _audioSource.Play();
    }

    public void NoteWasCut(NoteController noteController, ref NoteCutInfo noteCutInfo)
    {
        if (_noteWasCut || noteController != _noteController)
        {
            return;
        }
        _noteWasCut = true;
        float swingVolume = _audioSource.volume;
        _audioSource.volume = noteCutInfo.allIsOK ? _goodCutVolume : _badCutVolume;
        Game.Log($"{(noteCutInfo.allIsOK ? "good" : "bad")} cut sound at volume {_audioSource.volume:0.00}, the swing before it at {swingVolume:0.00}");
    }

    public void StopPlayingAndFinish()
    {
        _audioSource.Stop();
        container.Despawn(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (!_audioSource.isPlaying)
        {
            Destroy(gameObject);
        }
        else if (!_noteWasCut)
        {
            _audioSource.volume = _audioSource.time / _pitch - _aheadTime > _noteMissedTimeOffset ? 0f : _volume;
        }
    }
}

public class BombCutSoundEffect : MonoBehaviour
{
    private AudioSource _audioSource;

    private void Awake() => _audioSource = gameObject.AddComponent<AudioSource>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(AudioClip audioClip, float volume)
    {
        _audioSource.clip = audioClip;
        _audioSource.volume = volume;
        _audioSource.Play();
        Game.Log($"bomb cut sound at volume {_audioSource.volume:0.00}");
    }
}

/// <summary>
/// Starts the swing sound of each spawned note ahead of it, holds them during a pause, and plays the cut of a
/// note or a bomb. A note gets its sound only after the last note of its colour that got one.
/// </summary>
public class NoteCutSoundEffectManager : MonoBehaviour
{
    private const float AheadTime = 0.4f;
    private const float NoteMissedTimeOffset = 0.15f;
    private readonly List<NoteController> _spawnedNotes = new List<NoteController>();
    private readonly Dictionary<NoteController, NoteCutSoundEffect> _effects = new Dictionary<NoteController, NoteCutSoundEffect>();
    private readonly MemoryPoolContainer<NoteCutSoundEffect> _noteCutSoundEffectPoolContainer = new MemoryPoolContainer<NoteCutSoundEffect>();
    private float _prevNoteATime = -1f;
    private float _prevNoteBTime = -1f;
    private AudioTimeSyncController _audioTimeSyncController;
    private AudioClip _swingClip;
    private AudioClip _bombClip;

    private void Start()
    {
        _audioTimeSyncController = FindObjectOfType<AudioTimeSyncController>();
        _swingClip = AudioClip.Create("NoteCutSound", 44100, 2, 44100, false);
        _bombClip = AudioClip.Create("BombCutSound", 44100, 2, 44100, false);
        BeatmapObjectManager beatmapObjectManager = FindObjectOfType<BeatmapObjectManager>();
        beatmapObjectManager.noteWasCutEvent += HandleNoteWasCut;
        beatmapObjectManager.noteWasSpawnedEvent += HandleNoteWasSpawned;
        PauseController pauseController = FindObjectOfType<PauseController>();
        pauseController.didPauseEvent += () => SetEffectsActive(false);
        pauseController.didResumeEvent += () => SetEffectsActive(true);
    }

    /// <summary>The swing sounds wait while the game is paused.</summary>
    private void SetEffectsActive(bool active)
    {
        foreach (NoteCutSoundEffect effect in _effects.Values.Where(e => e != null))
        {
            effect.gameObject.SetActive(active);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleNoteWasSpawned(NoteController noteController)
    {
        if (noteController.noteData.gameplayType == NoteData.GameplayType.Normal && !_spawnedNotes.Contains(noteController))
        {
            _spawnedNotes.Add(noteController);
        }
    }

    private void Update()
    {
        float pitch = _audioTimeSyncController.timeScale;
        _spawnedNotes.RemoveAll(note => note == null);
        foreach (NoteController note in _spawnedNotes.Where(n => n.isActiveAndEnabled && (!_effects.TryGetValue(n, out NoteCutSoundEffect e) || e == null)).OrderBy(n => n.noteData.time).ToList())
        {
            float timeToNote = note.noteData.time - _audioTimeSyncController.songTime;
            bool colorA = note.noteData.colorType == ColorType.ColorA;
            if (timeToNote <= AheadTime * pitch && note.noteData.time >= (colorA ? _prevNoteATime : _prevNoteBTime))
            {
                NoteCutSoundEffect effect = _noteCutSoundEffectPoolContainer.Spawn();
                effect.container = _noteCutSoundEffectPoolContainer;
                effect.Init(_swingClip, note, timeToNote, AheadTime, NoteMissedTimeOffset, pitch, 1f);
                _effects[note] = effect;
                if (colorA)
                {
                    _prevNoteATime = note.noteData.time;
                }
                else
                {
                    _prevNoteBTime = note.noteData.time;
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleNoteWasCut(NoteController noteController, in NoteCutInfo noteCutInfo)
    {
        NoteCutInfo info = noteCutInfo;
        if (noteController.noteData.gameplayType == NoteData.GameplayType.Bomb)
        {
            new GameObject("BombCutSoundEffect").AddComponent<BombCutSoundEffect>().Init(_bombClip, 1f);
        }
        else if (_effects.TryGetValue(noteController, out NoteCutSoundEffect effect) && effect != null)
        {
            effect.NoteWasCut(noteController, ref info);
        }
    }
}

/// <summary>The sound of a failed level: the music winds down at the volume scale given.</summary>
public class AudioPitchGainEffect : MonoBehaviour
{
    private AudioSource _audioSource;

    private void Awake()
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.clip = AudioClip.Create("LevelFailed", 44100 * 2, 2, 44100, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartEffect(float volumeScale, Action finishCallback)
    {
        _audioSource.volume = volumeScale;
        _audioSource.Play();
        Game.Log($"fail sound at volume {_audioSource.volume:0.00}");
        finishCallback?.Invoke();
    }
}
