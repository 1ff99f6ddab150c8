/*
 * Settings screen bound through BSML. Each UIValue property reads and writes PluginConfig through
 * a shared PelviVik.Config wrapper, and the UIAction methods handle reset and the link buttons.
 * Changes to menu music volume or pitch are debounced; half a second after the last change, the
 * menu music is handed back to SongPreviewPlayer so the new values can be heard. The enabled
 * toggle and reset also switch the Harmony patches through Plugin.enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Parser;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using UnityEngine;
using static PelviVik.FieldAccessor<SongPreviewPlayer, UnityEngine.AudioClip>;

namespace CalroLin.Settings
{
    [ViewDefinition("CalroLin.Settings.Setting.bsml")]
    internal class SettingViewController : BSMLAutomaticViewController
    {
        /// <summary>
        /// Filled by BSML when the view is parsed. It is null before that, which
        /// OnPluginConfigChanged tolerates.
        /// </summary>
        [UIParams] private BSMLParserParams _parserParams;
        internal static SettingViewController instance { get; private set; }

        /// <summary>
        /// Created when the class is first initialized and bound to PluginConfig.instance as it is
        /// at that moment, so the config has to be generated before this screen is built.
        /// </summary>
        private static PelviVik.Config<PluginConfig> _config = new PelviVik.Config<PluginConfig>(PluginConfig.instance);
        private static T Get<T>() => _config.Get<T>();
        private static void Set<T>(T value) => _config.Set<T>(value);
        private static void Reset() => _config.Reset<PluginConfig.Defaults>();

        internal void OnPluginConfigChanged()
        {
            // The BSML cancel event makes the bound controls re-read their getters, so they show
            // values changed elsewhere, such as by a reset.
            _parserParams?.EmitEvent("cancel");
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Closing the screen stops the replay coroutine, so a pending replay is dropped and the
        /// next change starts a new one.
        /// </summary>
        private void OnDisable()
        {
            _playMenuMusicTime = 0f;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            instance = null;
        }

        // ===== Settings =====
        [UIValue("version")] private static readonly string _version = string.Format("{0} {1}", Plugin.metadata.Name, Plugin.metadata.HVersion);
        /// <summary>
        /// Writes both the stored flag and Plugin.enabled, so toggling applies or removes the
        /// patches at once.
        /// </summary>
        [UIValue("enabled")] private bool enabled_
        {
            get => PluginConfig.instance.enabled;
            set
            {
                PluginConfig.instance.enabled = value;
                Plugin.enabled = value;
            }
        }

        [UIAction("OnResetClick")] private void OnResetClick()
        {
            // Defaults are restored first, so the enabled sync, the control refresh and the music
            // replay all see the reset values.
            Reset();
            Plugin.enabled = PluginConfig.instance.enabled;
            OnPluginConfigChanged();
            PlayMenuMusic();
        }

        [UIValue("gameMusicVolume")] public float gameMusicVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("failAudioEffectVolume")] public float failAudioEffectVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("goodCutVolume")] public float goodCutVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("badCutVolume")] public float badCutVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("beforeCutVolume")] public float beforeCutVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("bombCutVolume")] public float bombCutVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("wallEffectFrequency")] public int wallEffectFrequency { get => Get<int>(); set { Set(value); } }
        [UIValue("playBadCutSoundOnMiss")] public bool playBadCutSoundOnMiss { get => Get<bool>(); set { Set(value); } }
        [UIValue("menuMusicVolume")]
        public float menuMusicVolume
        {
            get => Get<float>();
            set
            {
                Set(value);
                PlayMenuMusic();
            }
        }
        [UIValue("menuMusicPitch")]
        public float menuMusicPitch
        {
            get => Get<float>();
            set
            {
                Set(value);
                PlayMenuMusic();
            }
        }
        /// <summary>
        /// Debounce: each call moves the deadline half a second ahead, and only a call made while
        /// no replay is pending (time 0) starts the coroutine. For example, changes at 10.0 s and
        /// 10.3 s give a single replay after 10.8 s.
        /// </summary>
        private void PlayMenuMusic()
        {
            if (_playMenuMusicTime == 0f)
            {
                _playMenuMusicTime = Time.realtimeSinceStartup + 0.5f;
                StartCoroutine(PlayMenuMusicCoroutine());
            }
            else
            {
                _playMenuMusicTime = Time.realtimeSinceStartup + 0.5f;
            }
        }
        private IEnumerator PlayMenuMusicCoroutine()
        {
            while(isActiveAndEnabled)
            {
                // Clearing the time first lets the next change start a new coroutine. The default
                // clip is read, the private field is set to null, and the same clip is passed to
                // CrossfadeToNewDefault, so the player takes it up again as a new default. If no
                // player is found, nothing is replayed.
                if (Time.realtimeSinceStartup > _playMenuMusicTime)
                {
                    _playMenuMusicTime = 0f;
                    SongPreviewPlayer songPreviewPlayer = FindObjectOfType<SongPreviewPlayer>();
                    if (songPreviewPlayer != null)
                    {
                        var _defaultAudioClip = _songPreviewPlayerDefaultAudioClip(ref songPreviewPlayer);
                        _songPreviewPlayerDefaultAudioClip(ref songPreviewPlayer) = null;
                        songPreviewPlayer.CrossfadeToNewDefault(_defaultAudioClip);
                    }
                    break;
                }
                yield return null;
            }
        }
        [UIValue("songPreviewVolume")] public float songPreviewVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("highScoreVolume")] public float highScoreVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("fireworksVolume")] public float fireworksVolume { get => Get<float>(); set { Set(value); } }
        [UIValue("clickVolume")] public float clickVolume { get => Get<float>(); set { Set(value); } }

        [UIValue("fixPoodleSound")] public bool fixPoodleSound { get => Get<bool>(); set { Set(value); } }

        /// <summary>
        /// Opens the link through the shell, so the system's default handler for it is used.
        /// </summary>
        [UIAction("OnInformationLinkClick")] private void OnInformationLinkClick()
        {
            Process.Start(new ProcessStartInfo(ExternalLinks.ReadMeLink) { UseShellExecute = true });
        }

        [UIAction("OnFenrovexModAssistantLinkClick")] private void OnFenrovexModAssistantLinkClick()
        {
            Process.Start(new ProcessStartInfo(ExternalLinks.ModAssistantLink) { UseShellExecute = true });
        }

        [UIAction("OnTwitterLinkClick")] private void OnTwitterLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://twitter.com/soundcreator") { UseShellExecute = true });
        }
        [UIAction("OnYouTubeLinkClick")] private void OnYouTubeLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://www.youtube.com/soundcreator") { UseShellExecute = true });
        }
        [UIAction("OnFanboxLinkClick")] private void OnFanboxLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://soundcreator.fanbox.cc/") { UseShellExecute = true });
        }
        [UIAction("OnPatreonLinkClick")] private void OnPatreonLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://www.patreon.com/soundcreator") { UseShellExecute = true });
        }

        [UIValue("license")] private static readonly string _license = @"This software contains copyrighted materials from third parties in accordance with the following licenses.

BSIPA
Copyright (c) 2019 Anairkoen Schno
MIT License
https://github.com/bsmg/BeatSaber-IPA-Reloaded
https://github.com/bsmg/BeatSaber-IPA-Reloaded/blob/master/LICENSE
";
        /// <summary>
        /// Accessor to SongPreviewPlayer's private default clip field, which the coroutine reads
        /// and writes by ref.
        /// </summary>
        private PelviVik.FieldAccessor<SongPreviewPlayer, AudioClip>.Accessor _songPreviewPlayerDefaultAudioClip = GetAccessor("_defaultAudioClip");
        /// <summary>
        /// Realtime deadline for the pending menu music replay; 0 means no replay is pending.
        /// </summary>
        private float _playMenuMusicTime = 0f;
    }
}
