/*
 * A Beat Saber Markup Language settings screen for the plugin. Most controls bind through UIValue
 * properties that read and write settings via a shared config helper. Button handlers reset the
 * settings or open web pages in the system's default handler. A per-frame Update shows live
 * thumbstick and trigger readings, and two link strings are read once from an embedded resource on
 * first use.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Parser;
using BeatSaberMarkupLanguage.ViewControllers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace LanvaLio {
    /// <summary>
    /// The layout comes from the embedded BSML resource named here, and its tags reach members by
    /// the ids in the UIValue, UIComponent and UIAction attributes, not by member names.
    /// </summary>
    [ViewDefinition("LanvaLio.Settings.Setting.bsml")]
    internal class SettingViewController : BSMLAutomaticViewController {
        /// <summary>
        /// A static initializer, so one helper wraps whatever PluginConfig.instance holds when the
        /// class is first used, and every open view shares it.
        /// </summary>
        private static PelviVik.Config<PluginConfig> _config = new PelviVik.Config<PluginConfig>(PluginConfig.instance);
        /// <summary>
        /// The wrappers pass only a type and a value, so each property below decides nothing about
        /// storage beyond what the helper does with them.
        /// </summary>
        private static T Get<T>() => _config.Get<T>();
        private static void Set<T>(T value) => _config.Set(value);
        private static void Reset() => _config.Reset<PluginConfig.Defaults>();



        /// <summary>
        /// Built once from the plugin metadata, joining the name and version with a space.
        /// </summary>
        [UIValue("version")]
        internal static string version = $"{Plugin.metadata.Name} {Plugin.metadata.HVersion}";

        /// <summary>
        /// Static text shown in the view; it is verbatim, so its line breaks appear as written.
        /// </summary>
        [UIValue("license")]
        private static string license =
@"This software contains copyrighted materials from third parties in accordance with the following licenses.

BSIPA
Copyright (c) 2019 Jordan Doe
MIT License
https://github.com/bsmg/BeatSaber-IPA-Reloaded
https://github.com/bsmg/BeatSaber-IPA-Reloaded/blob/master/LICENSE

Beat Saber Markup Language
Copyright (c) 2019 Alex Roe
MIT License
https://github.com/monkeymanboy/BeatSaberMarkupLanguage
https://github.com/monkeymanboy/BeatSaberMarkupLanguage/blob/master/LICENSE
";

        /// <summary>
        /// Points at the live controller: Awake sets it and OnDestroy clears it, so outside code
        /// sees null once the view is gone.
        /// </summary>
        internal static SettingViewController instance;

        /// <summary>
        /// Injected by BSML after parsing; it stays null until then, which is why UpdateView uses a
        /// null-conditional call.
        /// </summary>
        [UIParams]
        private BSMLParserParams _parserParams;

        [UIComponent("thumbstickVerticalText")]
        private TextMeshProUGUI _thumbstickVerticalText;

        [UIComponent("thumbstickHorizontalText")]
        private TextMeshProUGUI _thumbstickHorizontalText;

        [UIComponent("triggerText")]
        private TextMeshProUGUI _triggerText;

        private void Awake() {
            instance = this;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            instance = null;
        }

        /// <summary>
        /// Returns the argument with the greater magnitude, and right on a tie: left -0.8 with
        /// right 0.5 gives -0.8.
        /// </summary>
        private float GetLargerValue(float left, float right) {
            if (Mathf.Abs(left) > Mathf.Abs(right)) return left;
            return right;
        }

        /// <summary>
        /// Runs every frame, but the labels are written only while the view is active and its
        /// components have been injected.
        /// </summary>
        private void Update() {
            if (isActiveAndEnabled) {
                if (_thumbstickHorizontalText != null) {
                    float thumbstickHorizontal = PelviVik.Inputs.anyThumbstickHorizontalValue2 * 1f;
                    float thumbstickVertical = PelviVik.Inputs.anyThumbstickVerticalValue2 * 1f;

                    _thumbstickVerticalText.text = $"Thumbstick Vertical Value: {thumbstickVertical:0.00}";
                    _thumbstickHorizontalText.text = $"Thumbstick Horizontal Value: {thumbstickHorizontal:0.00}";

                    // Shows the higher of the two triggers, and a missing controller counts as 0:
                    // left 0.456 with no right controller gives "0.46".
                    _triggerText.text = $"Trigger Value: {Mathf.Max(PelviVik.BeatSaber.leftVRController?.triggerValue ?? 0f, PelviVik.BeatSaber.rightVRController?.triggerValue ?? 0f):0.00}";
                }
            }
        }

        /// <summary>
        /// Emits the "cancel" event, which BSML setting components listen for to read their values
        /// again from the getters.
        /// </summary>
        public void UpdateView() => _parserParams?.EmitEvent("cancel");

        [UIValue("enabled")]
        private bool enabled_ {
            get => PluginConfig.instance.enabled;
            // Unlike the other settings, this writes the config field directly and also mirrors
            // the value into Plugin.enabled, so the change takes effect at once.
            set {
                PluginConfig.instance.enabled = value;
                Plugin.enabled = value;
            }
        }

        [UIValue("autoEnableOnPractice")]
        private bool autoEnableOnPractice {
            get => Get<bool>();
            set => Set(value);
        }

        [UIValue("noFailOnRewind")]
        private bool noFailOnRewind {
            get => Get<bool>();
            set => Set(value);
        }



        [UIValue("replayEnabled")]
        private bool replayEnabled {
            get => Get<bool>();
            set {
                Set(value);

                // Turning the setting off also refreshes the sabers when a saber manager exists,
                // and the null check skips this outside a level.
                if (!value && PelviVik.BeatSaber.saberManager != null) PelviVik.BeatSaber.saberManager.RefreshSabers();
            }
        }

        [UIValue("reviewEnabled")]
        private bool reviewEnabled {
            get => Get<bool>();
            set => Set(value);
        }

        [UIValue("rewindKeyWithoutPause")]
        private bool rewindKeyWithoutPause {
            get => Get<bool>();
            set => Set(value);
        }

        [UIValue("rewindKeySpeed")]
        private float rewindKeySpeed {
            get => Get<float>();
            set => Set(value);
        }

        [UIValue("rewindKeySpeed2")]
        private float rewindKeySpeed2 {
            get => Get<float>();
            set => Set(value);
        }

        /// <summary>
        /// Boxed ints because BSML list choices are List&lt;object&gt;; the values 0 to 14 match
        /// the cases in rewindKeyFormatter.
        /// </summary>
        [UIValue("rewindKeyChoices")]
        public List<object> rewindKeyChoices = new List<object>
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14
        };

        [UIValue("rewindKey")]
        public int rewindKey {
            get => Get<int>();
            set => Set(value);
        }

        [UIValue("rewindKey2")]
        public int rewindKey2 {
            get => Get<int>();
            set => Set(value);
        }

        [UIAction("rewindKeyFormatter")]
        public string rewindKeyFormatter(int value) {
            switch (value) {
                case 0: return "None";
                case 1: return "Thumbstick Up/Down";
                case 2: return "Thumbstick Down/Up";
                case 3: return "Thumbstick Left/Right";
                case 4: return "Thumbstick Right/Left";
                case 5: return "Left Trigger";
                case 6: return "Right Trigger";
                case 7: return "Left Thumb Up/Down";
                case 8: return "Left Thumb Down/Up";
                case 9: return "Left Thumb Left/Right";
                case 10: return "Left Thumb Right/Left";
                case 11: return "Right Thumb Up/Down";
                case 12: return "Right Thumb Down/Up";
                case 13: return "Right Thumb Left/Right";
                case 14: return "Right Thumb Right/Left";
            }
            return "";
        }

        /// <summary>
        /// Offers a subset of the rewind codes, so the stored pause value is always one of these
        /// five numbers when set through the dropdown.
        /// </summary>
        [UIValue("pauseKeyChoices")]
        public List<object> pauseKeyChoices = new List<object>
        {
            0, 1, 3, 5, 6
        };

        [UIValue("pauseKey")]
        public int pauseKey {
            get => Get<int>();
            set => Set(value);
        }

        [UIAction("OnResetClick")]
        private void OnResetClick() {
            Reset();
            UpdateView();
        }

        [UIValue("disableRestrictions")]
        private bool disableRestrictions {
            get => Get<bool>();
            set => Set(value);
        }

        [UIValue("keyThreshold")]
        public float keyThreshold {
            get => Get<float>();
            set => Set(value);
        }



        private static string _informationLink = null;
        private static string _modAssistantLink = null;

        /// <summary>
        /// Loads lazily: the first read triggers GetLinksResource, and later reads return the
        /// cached string.
        /// </summary>
        internal static string informationLink {
            get {
                if (_informationLink == null) {
                    GetLinksResource();
                }
                return _informationLink;
            }
        }

        internal static string modAssistantLink {
            get {
                if (_modAssistantLink == null) {
                    GetLinksResource();
                }
                return _modAssistantLink;
            }
        }

        /// <summary>
        /// Fills both links in one pass and uses _modAssistantLink as the "already loaded" flag, so
        /// the resource is read at most once after it succeeds.
        /// </summary>
        private static void GetLinksResource() {
            if (_modAssistantLink == null) {
                // The resource name is Plugin.name followed by ".EmbeddedLinks.txt"; its first
                // line is the information link and its second is the other link.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Plugin.name + ".EmbeddedLinks.txt")) {
                    using (StreamReader streamReader = new StreamReader(stream)) {
                        _informationLink = streamReader.ReadLine().Trim();
                        if (!_informationLink.StartsWith("https://")) _informationLink = "";

                        _modAssistantLink = streamReader.ReadLine().Trim();
                        if (!_modAssistantLink.StartsWith("https://")) _modAssistantLink = "";
                    }
                }
            }
        }

        /// <summary>
        /// UseShellExecute is set so that the operating system opens the address with its default
        /// handler rather than treating it as an executable.
        /// </summary>
        [UIAction("OnInformationLinkClick")]
        private void OnInformationLinkClick() => Process.Start(new ProcessStartInfo(informationLink) { UseShellExecute = true });

        [UIAction("OnObleZoLinkClick")]
        private void OnObleZoLinkClick() => Process.Start(new ProcessStartInfo(modAssistantLink) { UseShellExecute = true });

        [UIAction("OnTwitterLinkClick")]
        private void OnTwitterLinkClick() => Process.Start(new ProcessStartInfo("https://twitter.com/sampleauthor") { UseShellExecute = true });
        [UIAction("OnYouTubeLinkClick")]
        private void OnYouTubeLinkClick() => Process.Start(new ProcessStartInfo("https://www.youtube.com/sampleauthor") { UseShellExecute = true });
        /// <summary>
        /// BSML finds this handler by the action id in the attribute, so the method's own name
        /// plays no part in the binding.
        /// </summary>
        [UIAction("OnFanboxLinkClick")]
        private void OnDonateLinkClick() => Process.Start(new ProcessStartInfo("https://sampleauthor.fanbox.example/") { UseShellExecute = true });
        [UIAction("OnPatreonLinkClick")]
        private void OnPatreonLinkClick() => Process.Start(new ProcessStartInfo("https://www.patreon.com/sampleauthor") { UseShellExecute = true });
    }
}
