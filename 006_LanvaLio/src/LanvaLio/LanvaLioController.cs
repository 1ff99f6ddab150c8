/*
 * Keeps one persistent controller that lets the player scrub song time in Standard levels with
 * controller sticks or triggers, and shows a floating panel next to the pause menu's level bar.
 * Scene events drive its state: a menu load tears gameplay state down through StopRewind and
 * creates or hides the panel, and a Standard game load resolves the audio components and
 * initializes the rewinder, spawn, screen and replay singletons before setting initialized. Update
 * and the pause handlers do nothing until initialized is true. Each frame Update enforces the
 * repeat range, writes _songTime directly while a rewind input is held, restores normal playback
 * on release, and toggles its own pause key.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.FloatingScreen;
using HMUI;
using PelviVik;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaLio
{
    public class LanvaLioController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake and set back to null in OnDestroy.
        /// </summary>
        public static LanvaLioController instance {
            get;
            private set;
        }

        /// <summary>
        /// Read and cleared on every Standard game scene load; it only causes a restart when that
        /// load has the same map key as the previous one.
        /// </summary>
        internal bool reviewRequested;
        /// <summary>
        /// Song time that FadeAudioRoutine passes to SeekSong when a restart is resumed.
        /// </summary>
        internal float scrubOffset;
        private FloatingScreen _floatingScreen;
        /// <summary>
        /// Gates Update and the three pause handlers; set only after every initialization step
        /// succeeds, and cleared by StopRewind.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// True while a rewind input was nonzero, so the release branch in Update restores playback
        /// once.
        /// </summary>
        private bool rewinding;
        /// <summary>
        /// This controller's own pause, toggled by pauseKey outside the game's pause menu; it is
        /// separate from BeatSaber.inPause.
        /// </summary>
        private bool paused;
        /// <summary>
        /// Map key of the last Standard load, built from level ID, difficulty and characteristic,
        /// used to detect reloads of the same map.
        /// </summary>
        private string _previousSong;
        private AudioTimeSyncController _audioTimeSyncController;
        private AudioSource _audioSource;
        private AudioListenerController _audioListenerController;
        private GameSongController _gameSongController;
        private PauseMenuManager _pauseMenuManager;
        private LevelBar _levelBar;
        /// <summary>
        /// World-space offset added to the level bar's position when placing the panel.
        /// </summary>
        private static readonly Vector3 levelBarOffset = new Vector3(-0.02f, -1.5f, -0.14f);
        private static readonly float floatingScreenCurvatureRadius = 150f;

        /// <summary>
        /// Only ever called once, mainly used to initialize variables.
        /// </summary>
        private void Awake() {
            if (instance != null) {
                Plugin.Log("Instance of " + GetType().Name + " already exists, destroying.");
                GameObject.DestroyImmediate(this);
                return;
            }
            DontDestroyOnLoad(this); // Don't destroy this object on scene changes
            instance = this;
            Plugin.Log(name + ": Awake()");
        }

        private void OnDestroy() {
            Plugin.Log(name + ": OnDestroy()");
            instance = null; // This MonoBehaviour is being destroyed, so set the static instance property to null.
        }

        private void OnEnable() {
            // Removing before adding keeps a repeated OnEnable from subscribing the same handler
            // twice.
            BeatSaber.menuSceneLoadedEvent -= OnMenuSceneLoaded;
            BeatSaber.menuSceneLoadedEvent += OnMenuSceneLoaded;
            // The menu event may already have fired before this object was enabled, so the handler
            // is run directly in that case.
            if (BeatSaber.inMenu)
                OnMenuSceneLoaded();
            BeatSaber.gameSceneLoadedEvent -= OnGameSceneLoaded;
            BeatSaber.gameSceneLoadedEvent += OnGameSceneLoaded;
            BeatSaber.didPauseEvent -= OnDidPause;
            BeatSaber.didPauseEvent += OnDidPause;
            BeatSaber.pauseWillResumeEvent -= OnPauseWillResume;
            BeatSaber.pauseWillResumeEvent += OnPauseWillResume;
            BeatSaber.pauseDidResumeEvent -= OnPauseDidResume;
            BeatSaber.pauseDidResumeEvent += OnPauseDidResume;
        }

        private void OnDisable() {
            BeatSaber.menuSceneLoadedEvent -= OnMenuSceneLoaded;
            BeatSaber.gameSceneLoadedEvent -= OnGameSceneLoaded;
            BeatSaber.didPauseEvent -= OnDidPause;
            BeatSaber.pauseWillResumeEvent -= OnPauseWillResume;
            BeatSaber.pauseDidResumeEvent -= OnPauseDidResume;
            // Once destroyed, the screen compares equal to null, so a later menu load builds a new
            // one.
            if (_floatingScreen != null) {
                GameObject.Destroy(_floatingScreen.gameObject);
            }
        }

        private void OnMenuSceneLoaded() {
            Plugin.Log("LanvaLioController.OnMenuSceneLoaded");
            // Returning to the menu clears initialized, so pause events and Update become no-ops
            // until the next successful game load.
            StopRewind();
            if (_floatingScreen == null) {
                _floatingScreen = CreateFloatingScreen();
            }
            HideModals();
        }

        private void OnGameSceneLoaded() {
            // Only Standard levels are set up; for any other level initialized is left unchanged.
            if (BeatSaber.gameLevel != GameLevel.Standard) {
                return;
            }
            InitializeOnGameSceneLoaded();
        }

        /// <summary>
        /// Returns false on the first failing step; the caller ignores the result, and failure
        /// leaves initialized untouched.
        /// </summary>
        private bool InitializeOnGameSceneLoaded() {
            Plugin.Log("LanvaLioController Initializing");
            rewinding = false;
            paused = false;
            var beatmap = BeatSaber.difficultyBeatmap;
            // For example, level ID "abc", difficulty value 3 and characteristic "Standard" give
            // "abc___3___Standard".
            var songKey = string.Format("{0}___{1}___{2}", beatmap.level.levelID, (int)beatmap.difficulty, beatmap.parentDifficultyBeatmapSet.beatmapCharacteristic.serializedName);
            var sameSong = songKey == _previousSong;
            _previousSong = songKey;
            // A restart needs both the same map and the Review button, which sets reviewRequested. It
            // then resumes from scrubOffset through FadeAudioRoutine.
            var restart = sameSong && reviewRequested;
            // Cleared here so a later load of the same map does not restart again unless Review is
            // pressed again.
            reviewRequested = false;
            _audioTimeSyncController = BeatSaber.audioTimeSyncController;
            // The chain short-circuits, so singletons listed before a failing step stay
            // initialized while the later ones are skipped. RewinderScreen receives true only when
            // the same map was reloaded without a review request.
            if (_audioTimeSyncController == null
                || !GameObjects.FindField<AudioSource>(_audioTimeSyncController, "_audioSource", out _audioSource, false)
                || !GameObjects.FindComponentInChildren<AudioListenerController>(BeatSaber.gameplayGameObject, out _audioListenerController, false, false, true)
                || !GameObjects.FindComponentInChildren<GameSongController>(BeatSaber.gameplayGameObject, out _gameSongController, false, false, true)
                || !MonoBehaviourSingleton<RewinderManager>.instance.TryInitialize()
                || !MonoBehaviourSingleton<SpawnManager>.instance.Initialize()
                || !RewinderScreen.instance.Initialize(sameSong && !restart)) {
                Plugin.Log(string.Format("Failed initializing {0}: _audioTimeSyncController={1}", "LanvaLioController", _audioTimeSyncController));
                return false;
            }
            // Recording starts only when replays are enabled and ReplayRecorder.Initialize accepts
            // the restart flag.
            if (PluginConfig.instance.replayEnabled && MonoBehaviourSingleton<ReplayRecorder>.instance.Initialize(restart))
            {
                MonoBehaviourSingleton<ReplayRecorder>.instance.StartRecording();
            }
            // Turns the rewinder on by itself when practice settings are present and
            // RewinderManager allows rewinding for this level.
            if (PluginConfig.instance.autoEnableOnPractice && BeatSaber.practiceSettings != null && MonoBehaviourSingleton<RewinderManager>.instance.IsRewindAllowedForLevel())
            {
                MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive = true;
            }
            // The same keyThreshold also serves as the dead zone in ScaleInput.
            Inputs.triggerThreshold = PluginConfig.instance.keyThreshold;
            Inputs.thumbstickThreshold = PluginConfig.instance.keyThreshold;
            initialized = true;
            Plugin.Log("LanvaLioController initialized");
            // Started after initialized is set, so Update is already running while the coroutine
            // waits for playback.
            if (restart)
            {
                StartCoroutine(FadeAudioRoutine());
            }
            return true;
        }

        private void StopRewind() {
            initialized = false;
            MonoBehaviourSingleton<SpawnManager>.instance.Deactivate();
            MonoBehaviourSingleton<RewinderManager>.instance.ResetInitialized();
            MonoBehaviourSingleton<ReplayRecorder>.instance.Deinitialize();
        }

        private void OnDidPause()
        {
            if (!initialized)
            {
                return;
            }
            MaybeShowFloatingScreen();
        }

        private void OnPauseWillResume()
        {
            if (!initialized)
            {
                return;
            }
            HideModals();
        }

        private void OnPauseDidResume()
        {
            if (!initialized)
            {
                return;
            }
            // Undoes what a scrub changed: re-enables the song controller that scrubbing disabled
            // and returns pitch to the time scale. A resume from the game menu also ends this
            // controller's own pause.
            _gameSongController.enabled = true;
            _audioSource.pitch = _audioTimeSyncController.timeScale;
            MonoBehaviourSingleton<RewinderManager>.instance.ResumeSong();
            paused = false;
        }

        private void MaybeShowFloatingScreen() {
            if (_floatingScreen != null) {
                _floatingScreen.gameObject.SetActive(true);
                // A new follow coroutine starts on every game pause.
                StartCoroutine(FollowLevelBarRoutine());
            }
        }

        /// <summary>
        /// The level bar is positioned only once the pause menu shows it, so placement waits for it
        /// to become active. The panel then takes the bar's rotation, shifted by
        /// levelBarOffset.
        /// </summary>
        private IEnumerator FollowLevelBarRoutine() {
            // If the pause menu manager or its private _levelBar field can't be found, the panel
            // is still shown at wherever it was last placed.
            _pauseMenuManager = BeatSaber.pauseMenuManager;
            if (_pauseMenuManager == null) {
                yield break;
            }
            if (!GameObjects.FindField<LevelBar>(_pauseMenuManager, "_levelBar", out _levelBar, false)) {
                yield break;
            }
            // WaitUntil checks the condition once per frame until the bar is active.
            yield return new WaitUntil(() => _levelBar.isActiveAndEnabled);
            var position = _levelBar.transform.position + levelBarOffset;
            _floatingScreen.transform.rotation = _levelBar.transform.rotation;
            _floatingScreen.transform.position = position;
        }

        private void HideModals() {
            RewinderScreen.instance.HideModals();
            if (_floatingScreen != null) {
                _floatingScreen.gameObject.SetActive(false);
            }
        }

        private FloatingScreen CreateFloatingScreen() {
            // A 100 by 100 panel with the given curvature, created inactive and shown only on
            // pause.
            FloatingScreen floatingScreen = FloatingScreen.CreateFloatingScreen(
                new Vector2(100f, 100f),
                true,
                Vector3.zero,
                Quaternion.identity,
                floatingScreenCurvatureRadius,
                false
            );
            floatingScreen.gameObject.SetActive(false);
            floatingScreen.gameObject.name = "LanvaLioFloatingScreen";
            // Parenting to this object carries the panel across scene loads together with it.
            floatingScreen.gameObject.transform.SetParent(transform);
            floatingScreen.ShowHandle = false;
            // A RewinderScreen is created only when none exists; RewinderScreen.instance is then
            // used as the panel's root view.
            if (RewinderScreen.instance == null) {
                BeatSaberUI.CreateViewController<RewinderScreen>();
            }
            floatingScreen.SetRootViewController(RewinderScreen.instance, HMUI.ViewController.AnimationType.None);
            return floatingScreen;
        }

        /// <summary>
        /// Maps a configured key code to a signed axis value. Each odd code shares its axis with
        /// the next even code, and Update inverts the direction for the even codes. Codes 1 to 4
        /// merge both sticks by keeping the value with the larger magnitude and its sign: left 0.3
        /// and right -0.8 give max 0.3 and min -0.8, and since 0.3 is not greater than 0.8 the
        /// result is -0.8. Equal magnitudes return min. Zero and unknown codes give 0.
        /// </summary>
        private float GetRewindKeyInput(int key) {
            switch (key) {
                case 1:
                case 2: {
                    var leftThumbstickVerticalValue2 = Inputs.leftThumbstickVerticalValue2;
                    var rightThumbstickVerticalValue2 = Inputs.rightThumbstickVerticalValue2;
                    var max = Mathf.Max(leftThumbstickVerticalValue2, rightThumbstickVerticalValue2);
                    var min = Mathf.Min(leftThumbstickVerticalValue2, rightThumbstickVerticalValue2);
                    return Mathf.Abs(max) > Mathf.Abs(min) ? max : min;
                }
                case 3:
                case 4: {
                    var leftThumbstickHorizontalValue2 = Inputs.leftThumbstickHorizontalValue2;
                    var rightThumbstickHorizontalValue2 = Inputs.rightThumbstickHorizontalValue2;
                    var max = Mathf.Max(leftThumbstickHorizontalValue2, rightThumbstickHorizontalValue2);
                    var min = Mathf.Min(leftThumbstickHorizontalValue2, rightThumbstickHorizontalValue2);
                    return Mathf.Abs(max) > Mathf.Abs(min) ? max : min;
                }
                case 5:
                    return Inputs.leftTriggerValue;
                case 6:
                    return Inputs.rightTriggerValue;
                case 7:
                case 8:
                    return Inputs.leftThumbstickVerticalValue2;
                case 9:
                case 10:
                    return Inputs.leftThumbstickHorizontalValue2;
                case 11:
                case 12:
                    return Inputs.rightThumbstickVerticalValue2;
                case 13:
                case 14:
                    return Inputs.rightThumbstickHorizontalValue2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Applies a dead zone and stretches the rest back toward full range. With threshold 0.2:
        /// 0.6 gives (0.6 - 0.2) × 1.25 = 0.5, 1.0 gives 1.0, 0.1 clamps to 0, and -0.6 gives -0.5.
        /// A threshold of 0 leaves the value unchanged.
        /// </summary>
        private float ScaleInput(float value) {
            var threshold = PluginConfig.instance.keyThreshold;
            if (value == 0 || threshold == 0) {
                return value;
            }
            if (value > 0) {
                return Mathf.Max(0, (value - threshold) * (1f / (1f - threshold)));
            }
            return Mathf.Min(0, (value + threshold) * (1f / (1f - threshold)));
        }

        /// <summary>
        /// Writes zero into four private score fields of the score controller through reflection;
        /// it is called before each jump in song time.
        /// </summary>
        private void DisableScoreOnNextCut() {
            PelviVik.Reflection.SetField(BeatSaber.scoreController, "_modifiedScore", 0);
            PelviVik.Reflection.SetField(BeatSaber.scoreController, "_multipliedScore", 0);
            PelviVik.Reflection.SetField(BeatSaber.scoreController, "_immediateMaxPossibleModifiedScore", 0);
            PelviVik.Reflection.SetField(BeatSaber.scoreController, "_immediateMaxPossibleMultipliedScore", 0);
        }

        private void Update()
        {
            if (!initialized)
            {
                return;
            }
            // Repeat loop: while playing, a song time outside repeatFrom to repeatTo jumps back to
            // repeatFrom. With a range of 30 to 45, a frame at 45.02 seeks to 30, zeroes the score
            // fields and clears the spawn pools.
            if (RewinderScreen.instance != null && RewinderScreen.instance.repeatEnabled
                && _audioTimeSyncController.state == AudioTimeSyncController.State.Playing
                && (_audioTimeSyncController.songTime > RewinderScreen.instance.repeatTo || _audioTimeSyncController.songTime < RewinderScreen.instance.repeatFrom))
            {
                DisableScoreOnNextCut();
                MonoBehaviourSingleton<RewinderManager>.instance.SeekAndResync(RewinderScreen.instance.repeatFrom);
                MonoBehaviourSingleton<SpawnManager>.instance.ClearPools();
            }
            // Two bindings are read. The one with the larger raw magnitude wins and uses its own
            // speed setting; on a tie the second binding wins.
            var rewindValue = GetRewindKeyInput(PluginConfig.instance.rewindKey);
            var rewindValue2 = GetRewindKeyInput(PluginConfig.instance.rewindKey2);
            float rewindSpeed;
            if (Mathf.Abs(rewindValue) > Mathf.Abs(rewindValue2))
            {
                rewindSpeed = ScaleInput(rewindValue) * PluginConfig.instance.rewindKeySpeed;
            }
            else
            {
                rewindSpeed = ScaleInput(rewindValue2) * PluginConfig.instance.rewindKeySpeed2;
            }
            var rewinderManager = MonoBehaviourSingleton<RewinderManager>.instance;
            if (Mathf.Abs(rewindSpeed) > 0F)
            {
                rewinding = true;
                // Scrubbing applies only with the rewinder active and either the game paused or
                // rewindKeyWithoutPause enabled; otherwise control falls through to the pause-key
                // handling.
                if (rewinderManager.IsRewinderActive && (BeatSaber.inPause || PluginConfig.instance.rewindKeyWithoutPause))
                {
                    var rewindKey = PluginConfig.instance.rewindKey;
                    // The inversion checks rewindKey's code only, even when the value came from
                    // rewindKey2.
                    if (rewindKey == 2 || rewindKey == 4 || rewindKey == 8 || rewindKey == 10 || rewindKey == 12 || rewindKey == 14)
                    {
                        rewindSpeed *= -1f;
                    }
                    // Uses unscaled delta time, so the step does not depend on Time.timeScale. For
                    // example, speed -2 with a frame of 0.011 s moves the time back by 0.022 s.
                    var newTime = _audioTimeSyncController.songTime + Time.unscaledDeltaTime * rewindSpeed;
                    // A step that would leave 0 to the slider's maximum is skipped for this frame,
                    // and Update falls through to the pause-key handling.
                    if (newTime >= 0F && newTime <= RewinderScreen.instance.GetSongTimeSliderMaxValue())
                    {
                        // On the first scrub frame audio control passes to this controller:
                        // RewinderManager jumps to the current time, the listener resumes,
                        // GameSongController is disabled, and the source is aligned to the song
                        // time.
                        if (!rewinderManager.IsRewinding)
                        {
                            DisableScoreOnNextCut();
                            rewinderManager.JumpToSongTime(_audioTimeSyncController.songTime);
                            _audioListenerController.Resume();
                            _gameSongController.enabled = false;
                            _audioSource.time = _audioTimeSyncController.songTime;
                        }
                        // Pitch equals the scrub speed in song seconds per real second, so forward
                        // speed 2 plays at pitch 2. Backward scrubbing instead plays at a fixed
                        // pitch of 0.5 through the low-pass filter.
                        var pitchValue = (newTime - _audioTimeSyncController.songTime) / Time.unscaledDeltaTime;
                        if (pitchValue >= 0F)
                        {
                            rewinderManager.SetLowPassFilter(false);
                        }
                        else
                        {
                            rewinderManager.SetLowPassFilter(true);
                            pitchValue = 0.5f;
                        }
                        _audioSource.pitch = pitchValue;
                        if (!_audioSource.isPlaying)
                        {
                            _audioSource.Play();
                        }
                        // Song time is written into the sync controller's private field through
                        // reflection rather than through a seek.
                        PelviVik.Reflection.SetField(_audioTimeSyncController, "_songTime", newTime);
                        // Forward movement uses the loose note update and backward movement the
                        // strict one.
                        if (rewindSpeed > 0F)
                        {
                            MonoBehaviourSingleton<SpawnManager>.instance.UpdateNotesLoose(newTime);
                        }
                        else
                        {
                            MonoBehaviourSingleton<SpawnManager>.instance.UpdateNotesStrict(newTime);
                        }
                        RewinderScreen.instance.UpdateView();
                        // Returning here skips the pause-key handling while a scrub step has been
                        // applied.
                        return;
                    }
                }
            }
            else
            {
                // Release path: the source gets normal pitch, the current song time and a stop.
                // Outside the game pause the song resumes, and if this controller's own pause was
                // active it is applied again, so that pause survives a scrub.
                if (rewinding && rewinderManager.IsRewinding)
                {
                    _audioSource.pitch = _audioTimeSyncController.timeScale;
                    _audioSource.time = _audioTimeSyncController.songTime;
                    _audioSource.Stop();
                    if (!BeatSaber.inPause)
                    {
                        rewinderManager.ResumeSong();
                        _gameSongController.enabled = true;
                        if (paused)
                        {
                            _audioListenerController.Pause();
                            _audioTimeSyncController.Pause();
                        }
                    }
                }
                rewinding = false;
            }
            // The pause key is only read in gameplay without the game's pause menu, with the
            // rewinder active and rewindKeyWithoutPause on.
            if (!rewinderManager.IsRewinderActive || BeatSaber.inPause || !PluginConfig.instance.rewindKeyWithoutPause)
            {
                return;
            }
            var pauseKey = PluginConfig.instance.pauseKey;
            // Code 0 disables the pause key, and a code equal to rewindKey is ignored because that
            // input already scrubs. Only codes 1, 3, 5 and 6 can register a press.
            if (pauseKey == 0 || pauseKey == PluginConfig.instance.rewindKey)
            {
                return;
            }
            var pausePressed = false;
            switch (pauseKey)
            {
                case 1:
                    pausePressed = Inputs.leftThumbstickDownPressed || Inputs.leftThumbstickUpPressed
                        || Inputs.rightThumbstickDownPressed || Inputs.rightThumbstickUpPressed;
                    break;
                case 3:
                    pausePressed = Inputs.leftThumbstickLeftPressed || Inputs.leftThumbstickRightPressed
                        || Inputs.rightThumbstickLeftPressed || Inputs.rightThumbstickRightPressed;
                    break;
                case 5:
                    pausePressed = Inputs.leftTriggerPressed;
                    break;
                case 6:
                    pausePressed = Inputs.rightTriggerPressed;
                    break;
            }
            if (!pausePressed)
            {
                return;
            }
            // Each press toggles between pausing and resuming both the listener and the sync
            // controller; resuming first lets RewinderManager prepare.
            if (paused)
            {
                rewinderManager.PrepareResume();
                _audioListenerController.Resume();
                _audioTimeSyncController.Resume();
                paused = false;
            }
            else
            {
                _audioListenerController.Pause();
                _audioTimeSyncController.Pause();
                paused = true;
            }
        }

        /// <summary>
        /// Resumes a review restart: it mutes the source, waits until the sync controller is
        /// playing, seeks to scrubOffset, keeps the saber manager disabled for three frames,
        /// refreshes note timings, and pauses the game. After restoring the volume it hands audio
        /// control over the same way the first scrub frame in Update does.
        /// </summary>
        private IEnumerator FadeAudioRoutine()
        {
            var volume = _audioSource.volume;
            _audioSource.volume = 0;
            while (_audioTimeSyncController != null && _audioTimeSyncController.state != AudioTimeSyncController.State.Playing)
            {
                yield return null;
            }
            // If the sync controller is gone before playback starts, the coroutine ends here.
            if (_audioTimeSyncController == null)
            {
                yield break;
            }
            MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive = true;
            MonoBehaviourSingleton<RewinderManager>.instance.SeekSong(scrubOffset);
            BeatSaber.saberManager.enabled = false;
            yield return null;
            yield return null;
            yield return null;
            MonoBehaviourSingleton<SpawnManager>.instance.RefreshNoteTimings();
            BeatSaber.saberManager.enabled = true;
            BeatSaber.pauseController.Pause();
            _audioSource.volume = volume;
            BeatSaber.saberManager.enabled = true;
            MonoBehaviourSingleton<RewinderManager>.instance.JumpToSongTime(_audioTimeSyncController.songTime);
            _audioListenerController.Resume();
            _gameSongController.enabled = false;
            _audioSource.time = _audioTimeSyncController.songTime;
        }
    }
}
