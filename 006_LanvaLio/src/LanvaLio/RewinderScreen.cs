/*
 * A BSML view lets the player, while a level is paused, move the song position, change playback
 * speed, set a repeat range and edit plugin options. Buttons and sliders drive property setters.
 * These either forward to the RewinderManager singleton, write private fields of the
 * AudioTimeSyncController by reflection, or store values in the plugin config through a typed
 * helper. Initialize must succeed, binding the sync controller and the callbacks updater and
 * sizing the sliders to the song, before the time and speed setters have any effect. After most
 * changes, UpdateView refreshes the modals and recomputes which controls are interactable.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Parser;
using BeatSaberMarkupLanguage.ViewControllers;
using PelviVik;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using HMUI;
using TMPro;
using Polyglot;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaLio
{
    [ViewDefinition("LanvaLio.RewinderScreen.bsml")]
    class RewinderScreen : BSMLAutomaticViewController
    {
        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy, so it is null whenever no screen exists and
        /// callers must check it.
        /// </summary>
        internal static RewinderScreen instance { get; private set; }

        /// <summary>
        /// Bound in Initialize and null until then; while null, songTime reads 0 and timeScale
        /// reads 1, and their setters do nothing.
        /// </summary>
        private AudioTimeSyncController _audioTimeSyncController;
        /// <summary>
        /// Located under the gameplay object by Initialize, then paused or resumed by
        /// UpdatePauseState.
        /// </summary>
        private BeatmapCallbacksUpdater _beatmapCallbacksUpdater;

        #region Components

        /// <summary>
        /// Initialize makes this checkbox non-interactable when the map has rotation events or
        /// animated-track or noodle features, unless restrictions are disabled in the config.
        /// </summary>
        [UIComponent("rewinderEnabledCheckBox")]
        public BeatSaberMarkupLanguage.Components.Settings.ToggleSetting _rewinderEnabledCheckBox;

        [UIComponent("disableScoreSubmissionText")]
        public TextMeshProUGUI _disableScoreSubmissionText;

        [UIComponent("notSupportNoodleMapText")]
        public TextMeshProUGUI _notSupportNoodleMapText;

        [UIComponent("notSupportRotationMapText")]
        public TextMeshProUGUI _notSupportRotationMapText;

        /// <summary>
        /// The six step buttons and the song time and speed sliders are interactable only while the
        /// rewinder is on; see UpdateInteractable.
        /// </summary>
        [UIComponent("back1000msButton")]
        public Button _back1000msButton;

        [UIComponent("back100msButton")]
        public Button _back100msButton;

        [UIComponent("back10msButton")]
        public Button _back10msButton;

        [UIComponent("forward10msButton")]
        public Button _forward10msButton;

        [UIComponent("forward100msButton")]
        public Button _forward100msButton;

        [UIComponent("forward1000msButton")]
        public Button _forward1000msButton;

        [UIComponent("songTimeSlider")]
        public SliderWithButtonsSetting _songTimeSlider;

        [UIComponent("timeScaleSlider")]
        public SliderWithButtonsSetting _timeScaleSlider;

        [UIComponent("repeatCheckBox")]
        public BeatSaberMarkupLanguage.Components.Settings.ToggleSetting _repeatCheckBox;

        [UIComponent("repeatFromButton")]
        public Button _repeatFromButton;

        [UIComponent("repeatToButton")]
        public Button _repeatToButton;

        [UIComponent("repeatFromSlider")]
        public SliderWithButtonsSetting _repeatFromSlider;

        [UIComponent("repeatToSlider")]
        public SliderWithButtonsSetting _repeatToSlider;

        [UIComponent("settingsModal")]
        public ModalView _settingsModal;

        [UIComponent("aboutModal")]
        public ModalView _aboutModal;

        /// <summary>
        /// Used by UpdateView to emit the "cancel" event.
        /// </summary>
        [UIParams]
        public BSMLParserParams _parserParams;

        #endregion

        /// <summary>
        /// Repeat state in song seconds. Initialize clears _repeat every time, but it keeps the
        /// range on a retry.
        /// </summary>
        public bool _repeat;
        public float _repeatFrom;
        public float _repeatTo;

        [UIValue("version")]
        internal static string version = $"{Plugin.metadata.Name} {Plugin.metadata.HVersion}";

        /// <summary>
        /// Shared by all instances. The option properties read and write config entries through Get
        /// and Set, and Reset passes PluginConfig.Defaults to the wrapper.
        /// </summary>
        private static PelviVik.Config<PluginConfig> _configUtils = new PelviVik.Config<PluginConfig>(PluginConfig.instance);

        private static T Get<T>() => _configUtils.Get<T>();

        private static void Set<T>(T value) => _configUtils.Set(value);

        private static void Reset() => _configUtils.Reset<PluginConfig.Defaults>();

        /// <summary>
        /// The flag lives in RewinderManager, not in this view. Setting it refreshes the controls
        /// first, then applies the pause-state change at once, so notes reappear or hide while
        /// still paused.
        /// </summary>
        [UIValue("rewinderEnabled")]
        public bool rewinderEnabled
        {
            get => MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive;
            set
            {
                MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive = value;
                UpdateView();
                UpdatePauseState();
            }
        }

        #region songTime

        /// <summary>
        /// Each step button moves the position by a fixed amount, clamped to 0 or to the slider
        /// maximum. For example, at 0.4 s a one-second step back gives max(0, -0.6) = 0. Because
        /// the songTime setter only acts when the rewinder is on and the game is paused, a click at
        /// other times only refreshes the view.
        /// </summary>
        [UIAction("OnBack1000msClick")]
        public void OnBack1000msClick()
        {
            songTime = Mathf.Max(0, songTime - 1f);
            UpdateView();
        }

        [UIAction("OnBack100msClick")]
        public void OnBack100msClick()
        {
            songTime = Mathf.Max(0, songTime - 0.1f);
            UpdateView();
        }

        [UIAction("OnBack10msClick")]
        public void OnBack10msClick()
        {
            songTime = Mathf.Max(0, songTime - 0.01f);
            UpdateView();
        }

        [UIAction("OnForward10msClick")]
        public void OnForward10msClick()
        {
            // The upper clamp is the slider maximum, which Initialize sets to the song end time
            // floored. With an end of 183.7 s the limit is 183, so stepping forward one second
            // from 182.5 s stops at 183.
            songTime = Mathf.Min(_songTimeSlider.slider.maxValue, songTime + 0.01f);
            UpdateView();
        }

        [UIAction("OnForward100msClick")]
        public void OnForward100msClick()
        {
            songTime = Mathf.Min(_songTimeSlider.slider.maxValue, songTime + 0.1f);
            UpdateView();
        }

        [UIAction("OnForward1000msClick")]
        public void OnForward1000msClick()
        {
            songTime = Mathf.Min(_songTimeSlider.slider.maxValue, songTime + 1f);
            UpdateView();
        }

        /// <summary>
        /// Converts an absolute song time into an offset from the controller's private start time,
        /// scaled by the current speed. For example, with a start of 10 s, a song time of 40 s and
        /// a time scale of 1.5, the result is (40 - 10) / 1.5 = 20.
        /// </summary>
        public float SongTimeToStartTimeOffset(float songTime)
        {
            return (songTime - Reflection.GetField<float>(_audioTimeSyncController, "_startSongTime")) / _audioTimeSyncController.timeScale;
        }

        /// <summary>
        /// The getter reads the live controller position. The setter is ignored unless the rewinder
        /// is on and the game is paused, and the jump itself is done by RewinderManager.
        /// </summary>
        [UIValue("songTime")]
        public float songTime
        {
            get
            {
                return (_audioTimeSyncController != null) ? _audioTimeSyncController.songTime : 0;
            }
            set
            {
                if (rewinderEnabled && BeatSaber.inPause)
                {
                    MonoBehaviourSingleton<RewinderManager>.instance.JumpToSongTime(value);
                }
            }
        }

        #endregion

        #region timeScale

        /// <summary>
        /// The setter stops the song if it is not already stopped, then writes both the
        /// controller's private time scale and the audio source pitch, so game timing and audio
        /// playback run at the same rate.
        /// </summary>
        [UIValue("timeScale")]
        public float timeScale
        {
            get
            {
                return (_audioTimeSyncController != null) ? _audioTimeSyncController.timeScale : 1f;
            }
            set
            {
                if (rewinderEnabled && _audioTimeSyncController != null)
                {
                    if (_audioTimeSyncController.state != AudioTimeSyncController.State.Stopped)
                    {
                        _audioTimeSyncController.StopSong();
                    }

                    Reflection.SetField(_audioTimeSyncController, "_timeScale", value);

                    Reflection.GetField<AudioSource>(_audioTimeSyncController, "_audioSource").pitch = value;
                }
            }
        }

        /// <summary>
        /// Shows the scale as a rounded percentage, so 1.25 is shown as "125% Speed".
        /// </summary>
        [UIAction("timeScaleFormatter")]
        public string timeScaleFormatter(float value)
        {
            return String.Format("{0}% Speed", Mathf.RoundToInt(value * 100));
        }

        #endregion

        #region repeat

        [UIValue("repeat")]
        public bool repeat
        {
            get { return _repeat; }
            set
            {
                _repeat = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Repeat counts as active only with the rewinder on, the repeat box checked, a start above
        /// zero and a range of at least 0.9 s. So a start of 0 always disables it, while a range of
        /// 10 to 10.95 enables it.
        /// </summary>
        public bool repeatEnabled
        {
            get { return rewinderEnabled && repeat && repeatFrom > 0 && (repeatTo - repeatFrom) >= 0.9f; }
        }

        /// <summary>
        /// Captures the current position as the range start; the repeatFrom setter may then move
        /// repeatTo.
        /// </summary>
        [UIAction("OnRepeatFromClick")]
        public void OnRepeatFromClick()
        {
            repeatFrom = songTime;
            UpdateView();
        }

        [UIAction("OnRepeatToClick")]
        public void OnRepeatToClick()
        {
            repeatTo = songTime;
            UpdateView();
        }

        /// <summary>
        /// Keeps the position inside the range and keeps the end at least one second after the
        /// start. For example, with the end at 45 and the position at 30, setting the start to 50
        /// asks for a jump to 50, which only happens while paused with the rewinder on. It also
        /// moves the end to 51.
        /// </summary>
        [UIValue("repeatFrom")]
        public float repeatFrom
        {
            get { return _repeatFrom; }
            set
            {
                _repeatFrom = value;

                if (songTime < _repeatFrom)
                {
                    songTime = _repeatFrom;
                    UpdateView();
                }

                if (_repeatTo < (_repeatFrom + 1f))
                {
                    _repeatTo = _repeatFrom + 1f;
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// Mirror of repeatFrom. An end below the current position requests a jump back to the end,
        /// and the start is pulled down so it sits at least one second before the end; setting the
        /// end to 20 with the start at 25 gives a start of 19.
        /// </summary>
        [UIValue("repeatTo")]
        public float repeatTo
        {
            get { return _repeatTo; }
            set
            {
                _repeatTo = value;

                if (_repeatTo < songTime)
                {
                    songTime = _repeatTo;
                    UpdateView();
                }

                if (_repeatFrom > _repeatTo - 1)
                {
                    _repeatFrom = _repeatTo - 1;
                    UpdateView();
                }
            }
        }

        #endregion

        #region Options

        /// <summary>
        /// Each option property reads and writes the config immediately; there is no separate save
        /// step.
        /// </summary>
        [UIValue("autoEnableOnPractice")]
        public bool autoEnableOnPractice
        {
            get => Get<bool>();
            set => Set(value);
        }

        /// <summary>
        /// Turning replay off refreshes the sabers, but only when a saber manager exists, for
        /// example inside a level.
        /// </summary>
        [UIValue("replayEnabled")]
        public bool replayEnabled
        {
            get => Get<bool>();
            set
            {
                Set(value);
                if (!value && BeatSaber.saberManager != null)
                {
                    BeatSaber.saberManager.RefreshSabers();
                }
            }
        }

        [UIValue("rewindKeyWithoutPause")]
        public bool rewindKeyWithoutPause
        {
            get => Get<bool>();
            set => Set(value);
        }

        [UIValue("rewindKeySpeed")]
        public float rewindKeySpeed
        {
            get => Get<float>();
            set => Set(value);
        }

        /// <summary>
        /// Codes 0 to 14 map to the labels in rewindKeyFormatter. They are boxed into a List of
        /// object for the BSML list setting.
        /// </summary>
        [UIValue("rewindKeyChoices")]
        public List<object> rewindKeyChoices = new List<object>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 };

        [UIValue("rewindKey")]
        public int rewindKey
        {
            get => Get<int>();
            set => Set(value);
        }

        /// <summary>
        /// Any code outside 0 to 14 shows as an empty label.
        /// </summary>
        [UIAction("rewindKeyFormatter")]
        public string rewindKeyFormatter(int value)
        {
            switch (value)
            {
                case 0:
                    return "None";
                case 1:
                    return "Thumbstick Up/Down";
                case 2:
                    return "Thumbstick Down/Up";
                case 3:
                    return "Thumbstick Left/Right";
                case 4:
                    return "Thumbstick Right/Left";
                case 5:
                    return "Left Trigger";
                case 6:
                    return "Right Trigger";
                case 7:
                    return "Left Thumb Up/Down";
                case 8:
                    return "Left Thumb Down/Up";
                case 9:
                    return "Left Thumb Left/Right";
                case 10:
                    return "Left Thumb Right/Left";
                case 11:
                    return "Right Thumb Up/Down";
                case 12:
                    return "Right Thumb Down/Up";
                case 13:
                    return "Right Thumb Left/Right";
                case 14:
                    return "Right Thumb Right/Left";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Uses the same numbering as rewindKey, limited to none, the two thumbstick axes with
        /// their default direction and the two triggers.
        /// </summary>
        [UIValue("pauseKeyChoices")]
        public List<object> pauseKeyChoices = new List<object>() { 0, 1, 3, 5, 6 };

        [UIValue("pauseKey")]
        public int pauseKey
        {
            get => Get<int>();
            set => Set(value);
        }

        /// <summary>
        /// Restores the defaults and then refreshes the view, so open modals reload their values
        /// from the config.
        /// </summary>
        [UIAction("OnResetClick")]
        public void OnResetClick()
        {
            Reset();
            UpdateView();
        }

        #endregion

        /// <summary>
        /// Registers the static instance as soon as the component exists.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            instance = null;
        }

        /// <summary>
        /// Refreshing on enable picks up rewinder or pause changes made while the screen was
        /// hidden.
        /// </summary>
        private void OnEnable()
        {
            UpdateView();
            UpdatePauseState();
        }

        /// <summary>
        /// Does nothing while the view is inactive. Otherwise it closes the modals so they refresh,
        /// then recomputes which controls are interactable.
        /// </summary>
        public void UpdateView()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            _parserParams?.EmitEvent("cancel"); // Force refresh modal text.
            UpdateInteractable();
        }

        /// <summary>
        /// Returns early while the first button is unset, meaning the BSML components are not yet
        /// bound. The repeat controls need both the rewinder and the repeat flag to be on.
        /// </summary>
        private void UpdateInteractable()
        {
            if (_back1000msButton == null)
            {
                return;
            }

            _back1000msButton.interactable = rewinderEnabled;
            _back100msButton.interactable = rewinderEnabled;
            _back10msButton.interactable = rewinderEnabled;
            _forward10msButton.interactable = rewinderEnabled;
            _forward100msButton.interactable = rewinderEnabled;
            _forward1000msButton.interactable = rewinderEnabled;
            _songTimeSlider.interactable = rewinderEnabled;
            _timeScaleSlider.interactable = rewinderEnabled;
            _repeatCheckBox.interactable = rewinderEnabled;
            _repeatFromButton.interactable = rewinderEnabled && _repeat;
            _repeatToButton.interactable = rewinderEnabled && _repeat;
            _repeatFromSlider.interactable = rewinderEnabled && _repeat;
            _repeatToSlider.interactable = rewinderEnabled && _repeat;
        }

        /// <summary>
        /// Acts only when the game is both in a level and paused. With the rewinder on, it resumes
        /// the beatmap callbacks, refreshes the sabers and shows and unfreezes notes so rewinding
        /// is visible. With it off, it pauses the callbacks and hides and freezes the objects
        /// again.
        /// </summary>
        private void UpdatePauseState()
        {
            if (BeatSaber.inGame && BeatSaber.inPause)
            {
                if (rewinderEnabled)
                {
                    _beatmapCallbacksUpdater.Resume();
                    BeatSaber.saberManager.RefreshSabers();
                    BeatSaber.beatmapObjectManager.HideAllBeatmapObjects(false);
                    BeatSaber.beatmapObjectManager.PauseAllBeatmapObjects(false);
                }
                else
                {
                    _beatmapCallbacksUpdater?.Pause();
                    BeatSaber.beatmapObjectManager.HideAllBeatmapObjects(true);
                    BeatSaber.beatmapObjectManager.PauseAllBeatmapObjects(true);
                }
            }
        }

        /// <summary>
        /// Hides without animation only the modals that are currently open.
        /// </summary>
        public void HideModals()
        {
            if (_settingsModal.isActiveAndEnabled)
            {
                _settingsModal.Hide(false);
            }

            if (_aboutModal.isActiveAndEnabled)
            {
                _aboutModal.Hide(false);
            }
        }

        /// <summary>
        /// Flooring to whole seconds keeps the slider maximum an integer, which the step count in
        /// Initialize relies on.
        /// </summary>
        public float GetSongTimeSliderMaxValue()
        {
            return Mathf.FloorToInt(_audioTimeSyncController.songEndTime);
        }

        /// <summary>
        /// Returns false and logs when the sync controller, the song slider or the callbacks
        /// updater is missing, so the caller can try again. Passing retry as true keeps the repeat
        /// range from the previous attempt.
        /// </summary>
        public bool Initialize(bool retry)
        {
            _audioTimeSyncController = BeatSaber.audioTimeSyncController;
            if (_audioTimeSyncController == null || _songTimeSlider == null || !GameObjects.FindComponentInChildren<BeatmapCallbacksUpdater>(BeatSaber.gameplayGameObject, out _beatmapCallbacksUpdater, false, false, true))
            {
                Plugin.Log(string.Format("Failed initializing {0}: _audioTimeSyncController={1}, _songTimeSlider={2}", nameof(RewinderScreen), _audioTimeSyncController, _songTimeSlider));
                return false;
            }

            _songTimeSlider.slider.maxValue = GetSongTimeSliderMaxValue();
            // Gives 0.01 s resolution. A maximum of 183 gives 183 * 100 + 1 = 18301 steps, one for
            // each hundredth from 0 to 183 inclusive.
            _songTimeSlider.slider.numberOfSteps = Mathf.RoundToInt(_songTimeSlider.slider.maxValue) * 100 + 1;
            _songTimeSlider.slider.value = songTime;

            // The repeat sliders share the song slider's range and step count, so their values
            // line up with song positions.
            _repeatFromSlider.slider.maxValue = _songTimeSlider.slider.maxValue;
            _repeatFromSlider.slider.numberOfSteps = _songTimeSlider.slider.numberOfSteps;

            _repeatToSlider.slider.maxValue = _songTimeSlider.slider.maxValue;
            _repeatToSlider.slider.numberOfSteps = _songTimeSlider.slider.numberOfSteps;

            // A retry keeps the previous range, but the repeat flag below is cleared in both
            // cases.
            if (!retry)
            {
                _repeatFrom = 0;
                _repeatTo = 0;
            }
            _repeat = false;

            // Check restrictions
            _disableScoreSubmissionText.gameObject.SetActive(false);
            _notSupportNoodleMapText.gameObject.SetActive(false);
            _notSupportRotationMapText.gameObject.SetActive(false);
            // The checks run in order: rotation events first, then animated tracks, then noodle
            // maps. Only when none match is the checkbox enabled and the score-submission notice
            // shown. Setting disableRestrictions in the config skips all three checks.
            if (!PluginConfig.instance.disableRestrictions)
            {
                if (Beatmap.HasRotationEvent(BeatSaber.beatmapData))
                {
                    _rewinderEnabledCheckBox.interactable = false;
                    _notSupportRotationMapText.gameObject.SetActive(true);
                }
                else if (Beatmap.HasAnimateTrack(BeatSaber.beatmapData))
                {
                    _rewinderEnabledCheckBox.interactable = false;
                    _notSupportNoodleMapText.gameObject.SetActive(true);
                }
                else if (Beatmap.IsNoodleMap(BeatSaber.difficultyBeatmap))
                {
                    _rewinderEnabledCheckBox.interactable = false;
                    _notSupportNoodleMapText.gameObject.SetActive(true);
                }
                else
                {
                    _rewinderEnabledCheckBox.interactable = true;
                    _disableScoreSubmissionText.gameObject.SetActive(true);
                }
            }
            else
            {
                _rewinderEnabledCheckBox.interactable = true;
                _disableScoreSubmissionText.gameObject.SetActive(true);
            }

            Plugin.Log($"{nameof(RewinderScreen)} initialized");
            return true;
        }

        [UIAction("OnInformationLinkClick")]
        private void OnInformationLinkClick()
        {
            // Shell execution hands the configured link to the system's default handler.
            Process.Start(new ProcessStartInfo(SettingViewController.informationLink) { UseShellExecute = true });
        }

        [UIAction("OnFenrovexModAssistantLinkClick")]
        private void OnFenrovexModAssistantLinkClick()
        {
            Process.Start(new ProcessStartInfo(SettingViewController.modAssistantLink) { UseShellExecute = true });
        }

        [UIAction("OnTwitterLinkClick")]
        private void OnTwitterLinkClick()
        {
            // This and the following handlers open fixed external profile pages the same way.
            Process.Start(new ProcessStartInfo("https://twitter.com/example_creator") { UseShellExecute = true });
        }

        [UIAction("OnYouTubeLinkClick")]
        private void OnYouTubeLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://www.youtube.com/example_creator") { UseShellExecute = true });
        }

        /// <summary>
        /// BSML binds by the attribute string, so the action name differs from the method name
        /// here.
        /// </summary>
        [UIAction("OnFanboxLinkClick")]
        private void OnDonateLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://creator.fanbox.example/") { UseShellExecute = true });
        }

        [UIAction("OnPatreonLinkClick")]
        private void OnPatreonLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://www.patreon.com/example_creator") { UseShellExecute = true });
        }
    }
}
