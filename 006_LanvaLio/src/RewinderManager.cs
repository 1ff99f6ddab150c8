/*
 * Lets a player scrub back and forth through a running song. Once enabled for a level that allows
 * it, it turns off score submission and can switch on a no-fail mode. It then moves the song clock
 * by seeking or stopping the audio, and has the spawn singleton rebuild objects for the new time.
 * While scrubbing, or while paused with the rewinder on, Update drives the head and sabers from
 * recorded replay poses at the current song time. TryInitialize must succeed before Update or
 * rewinding can do anything. After every jump, the cut sounds are reset so they match the notes
 * now present.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PelviVik;
using LanvaLio;

internal class RewinderManager : MonoBehaviourSingleton<RewinderManager>
{
    private AudioTimeSyncController _audioTimeSyncController;
    /// <summary>
    /// Tracks whether the sabers are driven by replay data, so saber poses are saved and restored
    /// only when this state actually changes.
    /// </summary>
    private bool _replayPoseActive;

    private static readonly float _maxTimeScale = 0.1f;

    /// <summary>
    /// Holds the interpolated recorded head pose. It is created once and survives scene loads.
    /// </summary>
    private Transform _headPseudoTransform;

    private SaberManager _saberManager;
    private Saber _leftSaber;
    private Saber _rightSaber;
    private Transform _leftSaberTransform;
    private Transform _rightSaberTransform;

    /// <summary>
    /// Local saber poses captured when replay posing starts and written back when it ends.
    /// </summary>
    private Pose _leftSaberPose;
    private Pose _rightSaberPose;

    private MainAudioEffects _mainAudioEffects;

    private NoteCutSoundEffectManager _noteCutSoundEffectManager;
    private MemoryPoolContainer<NoteCutSoundEffect> _noteCutSoundEffectPoolContainer;

    private bool _initialized;
    private bool _rewinding;
    /// <summary>
    /// The existence of this object is the enabled flag. Creating it disables submission, and
    /// destroying it turns the rewinder off.
    /// </summary>
    private GameObject _rewinderEnabledGameObject;

    public bool IsRewindSupported
    {
        // Reports false until TryInitialize has succeeded, and also needs the spawn singleton to
        // report that it is initialized.
        get => _initialized ? MonoBehaviourSingleton<SpawnManager>.instance.IsInitialized : false;
    }
    public bool IsRewinding
    {
        // Reading through IsRewinderActive means a leftover _rewinding flag counts for nothing
        // once the rewinder is off.
        get => IsRewinderActive ? _rewinding : false;
        private set => _rewinding = value;
    }

    public bool IsRewinderActive
    {
        get => _rewinderEnabledGameObject != null;
        set
        {
            // Enabling returns quietly when the level disallows rewinding. Submission is disabled
            // only when the flag object is first created, but the no-fail step below runs again on
            // every set to true.
            if (value)
            {
                if (!IsRewindAllowedForLevel())
                    return;

                if (_rewinderEnabledGameObject == null)
                {
                    Plugin.Log("RewinderEnabled");
                    BeatSaber.DisableSubmission(Plugin.name);
                    _rewinderEnabledGameObject = new UnityEngine.GameObject("RewinderEnabled");
                }

                if (!PluginConfig.instance.noFailOnRewind)
                    return;

                if (!GameObjects.FindComponentInChildren<StandardLevelGameplayManager>(BeatSaber.gameplayGameObject, out var gameplayManager))
                    return;

                // Swaps in new init data. It then copies every current modifier unchanged except
                // the second constructor argument, which is forced to true, and rebuilds the
                // parameter list from the modifiers model so the score controller uses the new
                // set.
                var initData = new StandardLevelGameplayManager.InitData(false);
                Reflection.SetField(gameplayManager, "_initData", initData);

                var scoreController = BeatSaber.scoreController;
                var modifiers = Reflection.GetField<GameplayModifiers>(scoreController, "_gameplayModifiers");
                modifiers = new GameplayModifiers(modifiers.energyType, true, modifiers.instaFail, modifiers.failOnSaberClash, modifiers.enabledObstacleType, modifiers.noBombs, modifiers.fastNotes, modifiers.strictAngles, modifiers.disappearingArrows, modifiers.songSpeed, modifiers.noArrows, modifiers.ghostNotes, modifiers.proMode, modifiers.zenMode, modifiers.smallCubes);
                List<GameplayModifierParamsSO> modifierParams = Reflection.GetField<GameplayModifiersModelSO>(scoreController, "_gameplayModifiersModel").CreateModifierParamsList(modifiers);
                Reflection.SetField(scoreController, "_gameplayModifierParams", modifierParams);
            }
            else
            {
                // An open scrub is ended first, so poses, filter and audio are back to normal
                // before the flag object is destroyed.
                if (IsRewinding)
                    FinishRewind();

                if (_rewinderEnabledGameObject != null)
                {
                    DestroyImmediate(_rewinderEnabledGameObject);
                    _rewinderEnabledGameObject = null;
                }
            }
        }
    }

    public bool TryInitialize()
    {
        IsRewinding = false;

        _audioTimeSyncController = BeatSaber.audioTimeSyncController;
        _replayPoseActive = false;
        _saberManager = BeatSaber.saberManager;
        _leftSaber = _saberManager != null ? _saberManager.leftSaber : null;
        _rightSaber = _saberManager != null ? _saberManager.rightSaber : null;
        _leftSaberTransform = _leftSaber != null ? _leftSaber.gameObject.transform : null;
        _rightSaberTransform = _rightSaber != null ? _rightSaber.gameObject.transform : null;

        if (_headPseudoTransform == null)
        {
            var gameObject = new UnityEngine.GameObject("headPseudoGameObject");
            _headPseudoTransform = gameObject.transform;
            DontDestroyOnLoad(gameObject);
        }

        // The checks run left to right, so later lookups are skipped once one fails. The log shows
        // only the first three references.
        if (_audioTimeSyncController == null || _saberManager == null || _headPseudoTransform == null ||
            !GameObjects.InitializeComponentInChildren<NoteCutSoundEffectManager>(BeatSaber.gameplayGameObject, ref _noteCutSoundEffectManager) ||
            !GameObjects.FindField<MemoryPoolContainer<NoteCutSoundEffect>>(_noteCutSoundEffectManager, "_noteCutSoundEffectPoolContainer", out _noteCutSoundEffectPoolContainer) ||
            !GameObjects.FindComponentInChildren<MainAudioEffects>(BeatSaber.gameplayGameObject, out _mainAudioEffects))
        {
            Plugin.Log($"Failed initializing {nameof(RewinderManager)}: _audioTimeSyncController={_audioTimeSyncController}, _saberManager={_saberManager}, _headPseudoTransform={_headPseudoTransform}");
            return false;
        }

        _initialized = true;

        Plugin.Log($"{nameof(RewinderManager)} initialized");

        return true;
    }

    public void ResetInitialized()
    {
        _initialized = false;
    }

    /// <summary>
    /// Maps with rotation events or animated tracks block rewinding, unless restrictions are turned
    /// off in the config.
    /// </summary>
    public static bool HasRestrictedMap()
    {
        if (PluginConfig.instance.disableRestrictions)
            return false;

        return Beatmap.HasRotationEvent(BeatSaber.beatmapData) ||
               Beatmap.HasAnimateTrack(BeatSaber.beatmapData);
    }
    public bool IsRewindAllowedForLevel()
    {
        if (!IsRewindSupported)
            return false;

        if (BeatSaber.gameLevel != GameLevel.Standard)
            return false;

        return !HasRestrictedMap();
    }

    /// <summary>
    /// Saves each saber's local pose and disables its parent VRController, so tracking does not
    /// overwrite the positions set from the replay.
    /// </summary>
    private void SaveSaberPoses()
    {
        if (_leftSaberTransform != null)
        {
            _leftSaberPose = new UnityEngine.Pose(_leftSaberTransform.localPosition, _leftSaberTransform.localRotation);
            var leftSaberTransformParentVrController = _leftSaberTransform.parent.GetComponent<VRController>();
            if (leftSaberTransformParentVrController != null)
                leftSaberTransformParentVrController.enabled = false;
        }

        if (_rightSaberTransform != null)
        {
            _rightSaberPose = new UnityEngine.Pose(_rightSaberTransform.localPosition, _rightSaberTransform.localRotation);
            var rightSaberTransformParentVrController = _rightSaberTransform.parent.GetComponent<VRController>();
            if (rightSaberTransformParentVrController != null)
                rightSaberTransformParentVrController.enabled = false;
        }
    }
    /// <summary>
    /// Undoes SaveSaberPoses: it writes the saved poses back and re-enables the controllers.
    /// </summary>
    private void RestoreSaberPoses()
    {
        if (_leftSaberTransform != null)
        {
            _leftSaberTransform.localPosition = _leftSaberPose.position;
            _leftSaberTransform.localRotation = _leftSaberPose.rotation;
            var leftSaberTransformParentVrController = _leftSaberTransform.parent.GetComponent<VRController>();
            if (leftSaberTransformParentVrController != null)
                leftSaberTransformParentVrController.enabled = true;
        }

        if (_rightSaberTransform != null)
        {
            _rightSaberTransform.localPosition = _rightSaberPose.position;
            _rightSaberTransform.localRotation = _rightSaberPose.rotation;
            var rightSaberTransformParentVrController = _rightSaberTransform.parent.GetComponent<VRController>();
            if (rightSaberTransformParentVrController != null)
                rightSaberTransformParentVrController.enabled = true;
        }
    }

    /// <summary>
    /// In one-saber mode only the saber whose type matches oneSaberType stays active. Otherwise
    /// both sabers are shown.
    /// </summary>
    private void UpdateSaberVisibility()
    {
        if (BeatSaber.oneSaberMode)
        {
            if (_leftSaberTransform != null)
                _leftSaberTransform.gameObject.SetActive(BeatSaber.oneSaberType == _leftSaber.saberType);
            if (_rightSaberTransform != null)
                _rightSaberTransform.gameObject.SetActive(BeatSaber.oneSaberType == _rightSaber.saberType);
        }
        else
        {
            if (_leftSaberTransform != null)
                _leftSaberTransform.gameObject.SetActive(true);
            if (_rightSaberTransform != null)
                _rightSaberTransform.gameObject.SetActive(true);
        }
    }
    
    private void StopNoteCutSoundEffects()
    {
        // The loop works on a copied array, so it is unaffected if finishing an effect changes the
        // container's active list.
        var noteCutSoundEffects = _noteCutSoundEffectPoolContainer.activeItems.ToArray();
        for (var i = 0; i < noteCutSoundEffects.Length; ++i)
            noteCutSoundEffects[i].StopPlayingAndFinish();

        // Resetting both previous-note times to -1 clears the timing kept from notes played before
        // the jump.
        Reflection.SetField(_noteCutSoundEffectManager, "_prevNoteATime", -1.0f);
        Reflection.SetField(_noteCutSoundEffectManager, "_prevNoteBTime", -1.0f);
    }

    private void SetReplayPose(bool active)
    {
        // This guard matters because Update calls this every frame. Without it, the saved poses
        // would be overwritten with replay-driven poses and never restored.
        if (_replayPoseActive == active)
            return;

        _replayPoseActive = active;

        if (active)
            SaveSaberPoses();
        else
            RestoreSaberPoses();

        BeatSaber.saberManager.RefreshSabers();
        // The head override is cleared on each switch. While a replay frame is found, Update sets
        // it again every frame.
        Reflection.SetField(BeatSaber.playerTransforms, "_overrideHeadPos", false);
        UpdateSaberVisibility();
    }

    public void SetLowPassFilter(bool lowPass)
    {
        if (lowPass)
            _mainAudioEffects.TriggerLowPass();
        else
            _mainAudioEffects.ResumeNormalSound();
    }

    /// <summary>
    /// Marks a scrub as open and seeks the audio in scaled time. Unlike SeekAndResync, it does not
    /// make the spawn singleton process callbacks.
    /// </summary>
    public void SeekSong(float songTime)
    {
        _rewinding = true;

        _audioTimeSyncController.SeekTo(GetScaledTime(songTime));

        ResetNoteCutSoundEffects();
    }

    /// <summary>
    /// Used when leaving a scrub. It realigns the audio and spawn callbacks to songTime without
    /// touching the rewinding flag.
    /// </summary>
    public void SeekAndResync(float songTime)
    {
        _audioTimeSyncController.SeekTo(GetScaledTime(songTime));

        MonoBehaviourSingleton<SpawnManager>.instance.ProcessCallbacks(songTime);

        ResetNoteCutSoundEffects();
    }

    public void ResetNoteCutSoundEffects()
    {
        StopNoteCutSoundEffects();

        // Each active note is handed back to the sound manager as freshly spawned, so its cut
        // sound can be scheduled again.
        foreach (var noteController in MonoBehaviourSingleton<SpawnManager>.instance.GetActiveNotes())
            _noteCutSoundEffectManager.HandleNoteWasSpawned(noteController);
    }

    /// <summary>
    /// Stops the audio if it is running and writes _songTime directly, so the clock stays at the
    /// chosen time while every spawned object is updated to it.
    /// </summary>
    public void JumpToSongTime(float songTime)
    {
        _rewinding = true;

        if (_audioTimeSyncController.state != AudioTimeSyncController.State.Stopped)
        {
            _audioTimeSyncController.StopSong();

            StopNoteCutSoundEffects();
        }

        Reflection.SetField(_audioTimeSyncController, "_songTime", songTime);

        MonoBehaviourSingleton<SpawnManager>.instance.UpdateAll(songTime, _maxTimeScale);
    }

    public void FinishRewind()
    {
        // The flag is cleared first, so IsRewinding is false for the rest of this call.
        if (IsRewinding)
        {
            _rewinding = false;

            SetReplayPose(false);

            SetLowPassFilter(false);
            // Re-seeks to the clock's current song time, so the audio and spawns match wherever
            // the scrub stopped.
            SeekAndResync(_audioTimeSyncController.songTime);

            MonoBehaviourSingleton<SpawnManager>.instance.DespawnAllDebris();
        }
    }

    /// <summary>
    /// Before the freeze key lets the song go on: a scrub still open is finished, and the cut sounds follow
    /// the notes now on the track.
    /// </summary>
    public void PrepareResume()
    {
        FinishRewind();
        ResetNoteCutSoundEffects();
    }

    public void ResumeSong()
    {
        FinishRewind();

        // A restart is needed only when the song is stopped, for example after JumpToSongTime.
        // _audioStarted is cleared before StartSong is given the scaled position.
        if (_audioTimeSyncController.state == AudioTimeSyncController.State.Stopped)
        {
            Reflection.SetField(_audioTimeSyncController, "_audioStarted", false);

            _audioTimeSyncController.StartSong(GetScaledTime(_audioTimeSyncController.songTime));
        }
    }

    /// <summary>
    /// Converts song time to audio position using the sync controller's fields. For example, with
    /// _startSongTime 2, songTime 12 and timeScale 1.25, the result is (12 - 2) / 1.25 = 8.
    /// </summary>
    public float GetScaledTime(float songTime) => (songTime - Reflection.GetField<float>(_audioTimeSyncController, "_startSongTime")) / _audioTimeSyncController.timeScale;

    private void Update()
    {
        if (!_initialized)
            return;

        // Replay poses apply only while scrubbing, or while paused with the rewinder on, and only
        // when the replay recorder has a frame for the current song time.
        if (IsRewinding || (IsRewinderActive && BeatSaber.inPause))
        {
            var replayRecorder = MonoBehaviourSingleton<ReplayRecorder>.instance;

            if (PluginConfig.instance.replayEnabled &&
                replayRecorder.IsInitialized &&
                replayRecorder.TryFindFrame(_audioTimeSyncController.songTime, out int frame, out float t))
            {
                SetReplayPose(true);
                replayRecorder.InterpolatePoses(frame, t, _headPseudoTransform, _leftSaberTransform, _rightSaberTransform);
                BeatSaber.playerTransforms.OverrideHeadPos(_headPseudoTransform.position);
                return;
            }
        }

        // Reached when no replay frame applies, which hands the sabers and head back to normal
        // tracking.
        SetReplayPose(false);
    }
}
