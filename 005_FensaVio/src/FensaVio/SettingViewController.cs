/*
 * Binds the plugin's settings screen, defined in a BSML layout, to the shared PluginConfig values
 * and to a few actions. BSML reads and writes each UIValue property as the user changes a control.
 * Most properties pass straight through to PluginConfig.instance, while the built-in HUD entries
 * go through ConfigAccessor. Reset buttons write default values directly into PluginConfig and
 * then call UpdateView, which later emits the BSML "cancel" event so the controls re-read their
 * getters. A static instance field exposes the live controller between Awake and OnDestroy, and
 * the first activation narrows the tab selector's cells.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.ViewControllers;

namespace FensaVio
{
    /// <summary>
    /// The layout is loaded from the embedded resource named here; each UIValue, UIAction and
    /// UIComponent key in this class is matched by name against an identifier in that layout.
    /// </summary>
    [ViewDefinition("FensaVio.Settings.Setting.bsml")]
    public class SettingViewController : BSMLAutomaticViewController
    {
        /// <summary>
        /// Built once during static initialization from the plugin metadata name and version joined
        /// by a space, so it stays the same while the game runs.
        /// </summary>
        [UIValue("Version")]
        internal static string version = string.Format("{0} {1}", Plugin.Metadata.Name, Plugin.Metadata.HVersion);

        /// <summary>
        /// Fixed multi-line text bound to the layout's License value; its line breaks are embedded
        /// as \r\n pairs.
        /// </summary>
        [UIValue("License")]
        static string license = "This software contains copyrighted materials from third parties in accordance with the following licenses.\r\n\r\nSongPlayHistory is licensed under the MIT License.\r\nCopyright (c) 2019 Example Author\r\nMIT License\r\nhttps://github.com/example-author/SongPlayHistory/blob/master/LICENSE\r\n\r\nbeatleader-server\r\nCopyright (c) 2022 BeatLeader\r\nMIT License\r\nhttps://github.com/BeatLeader/beatleader-server/blob/master/LICENSE\r\n";

        /// <summary>
        /// Holds the controller that is currently alive, set in Awake and cleared in OnDestroy, so
        /// other code can test it for null before calling UpdateView on it.
        /// </summary>
        internal static SettingViewController instance;

        /// <summary>
        /// Starts as null and is filled by BSML when it parses the layout; readonly does not block
        /// that, because BSML assigns these fields through reflection.
        /// </summary>
        [UIComponent("mainTab")]
        private readonly Tab _mainTab = null;
        /// <summary>
        /// Stays null until the layout has been parsed at least once, which is why
        /// UpdateViewImmediate checks it before emitting events.
        /// </summary>
        [UIParams]
        private readonly BeatSaberMarkupLanguage.Parser.BSMLParserParams _parserParams = null;

        public SettingViewController() : base() { }

        /// <summary>
        /// Runs when Unity creates the component, before any activation, so instance is already set
        /// by the time the view can first be shown.
        /// </summary>
        void Awake() => instance = this;

        protected override void OnDestroy()
        {
            // The base cleanup runs first, and the static reference is cleared after it so no
            // caller keeps using a destroyed controller through instance.
            base.OnDestroy();
            instance = null;
        }


        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            // The base call comes first so the view and its parsed layout exist before the tab
            // cells are touched.
            base.DidActivate(firstActivation, addedToHierarchy, screenSystemEnabling);
            // Cell widths are scaled by a factor rather than set to a fixed size, so running this
            // on every activation would shrink the tabs again each time; limiting it to the first
            // activation applies the 0.75 factor exactly once.
            if (firstActivation)
            {
                AdjustTabWidth();
            }
        }


        private void AdjustTabWidth()
        {
            // Collects the text cells anywhere under the main tab's segmented selector; if there
            // are none, the loop below does nothing.
            var cells = _mainTab.selector.GetComponentsInChildren<HMUI.TextSegmentedControlCell>();
            foreach (var cell in cells)
            {
                var rt = cell.GetComponent<RectTransform>();
                // Only the width is scaled and the height is kept; for example, a cell 40 units
                // wide and 8 high becomes 30 wide and 8 high.
                rt.sizeDelta = new Vector2(rt.sizeDelta.x * 0.75f, rt.sizeDelta.y);
            }
        }

        // Key 値の更新を BSML に反映させるよう強制する & command の発火
        void UpdateViewImmediate()
        {
            // 設定画面が表示されている場合以外は何もする必要が無い
            // 起動直後（一度も設定画面を開いてない）時も注意
            if (isActiveAndEnabled && _parserParams != null)
            {
                // BSML settings that listen for "cancel" reload their shown values from their
                // getters, which is how values written directly into PluginConfig by the reset
                // handlers reach the controls.
                _parserParams.EmitEvent("cancel");
            }
        }

        /// <summary>
        /// Schedules UpdateViewImmediate through Utils.InvokeLater instead of calling it at once,
        /// passing the caller's delay along. Every reset handler calls this with 0. The deferred
        /// call checks the view state again when it runs, so calling this while the screen is
        /// closed ends with no event being emitted.
        /// </summary>
        public void UpdateView(float delay = 0f)
        {
            // The lambda runs UpdateViewImmediate only when it is invoked, so isActiveAndEnabled
            // is read at that moment rather than when the call is scheduled.
            Utils.InvokeLater(() => UpdateViewImmediate(), 0.1f, delay);
        }

        #region MAIN

        /// <summary>
        /// Has a trailing underscore because Unity's Behaviour already defines an enabled property
        /// that controls whether this component runs, and a property with that name here would hide
        /// it; the UI key stays "enabled".
        /// </summary>
        [UIValue("enabled")]
        protected bool enabled_
        {
            get => PluginConfig.instance.enabled;
            // Besides storing the flag, the setter updates Plugin.Active immediately, so toggling
            // the control takes effect without another step; OnResetMain sets the flag through
            // this property for the same reason.
            set
            {
                PluginConfig.instance.enabled = value;
                Plugin.Active = value;
            }
        }

        /// <summary>
        /// Anchor names offered for the plugin's own counters; the counter reset handlers only
        /// write entries from this list.
        /// </summary>
        [UIValue("anchorList")]
        private List<object> anchorList = new List<object>() { "(ROOT)", "EnergyPanel", "LeftPanel", "RightPanel" };

        /// <summary>
        /// The same anchors plus "(ORIGINAL)", which is the anchor every built-in element reset
        /// writes, so this list can represent those defaults.
        /// </summary>
        [UIValue("anchorList2")]
        private List<object> anchorList2 = new List<object>() { "(ROOT)", "EnergyPanel", "LeftPanel", "RightPanel", "(ORIGINAL)" };

        // uiLayer

        [UIAction("OnPreviewClick")]
        private void OnPreviewClick()
        {
            // FindObjectsOfTypeAll also returns inactive objects, so the starter is found even
            // when its button is not on screen; the match is by exact object name, and the first
            // hit is used.
            var levelStarter = UnityEngine.Resources.FindObjectsOfTypeAll<SimpleLevelStarter>().FirstOrDefault(x => x.name == "PerformanceTestLevelButton");
            // When no such object is loaded, the click does nothing.
            if (levelStarter == null) return;
            // StartLevel is named as a string and invoked through reflection, so the compiler does
            // not check that the method exists on the target.
            ReflectionUtil.InvokeMethod(levelStarter, "StartLevel");
        }

        /// <summary>
        /// Turns each stored layer number into its label for the picker; any value other than 5, 3
        /// or 6 is shown as an empty label.
        /// </summary>
        [UIAction("layerFormatter")]
        private string layerFormatter(int value)
        {
            switch (value)
            {
                case 5:
                    return "UI";
                case 3:
                    return "Third Person Only";
                case 6:
                    return "First Person Only";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The picker shows the entries in this order, and each entry needs a matching case in
        /// layerFormatter to get a label.
        /// </summary>
        [UIValue("layerChoices")]
        private List<object> layerChoices = new List<object>() { 5, 3, 6 };

        [UIValue("uiLayer")]
        private int uiLayer
        {
            // The number is stored exactly as chosen; nothing here limits it to the three choices.
            get => PluginConfig.instance.uiLayer;
            set => PluginConfig.instance.uiLayer = value;
        }

        #endregion

        #region Combo (Builtin)

        // comboVisible

        [UIValue("comboVisible")]
        private bool comboVisible
        {
            // Reads and writes go through ConfigAccessor with no key passed; OnResetBltin1 changes
            // comboVisible by writing PluginConfig.instance.comboVisible directly and then
            // refreshing the view.
            get => ConfigAccessor.Get<bool>();
            set => ConfigAccessor.Set(value);
        }

        // comboAnchor

        [UIValue("comboAnchor")]
        private string comboAnchor
        {
            // Holds one of the anchor names, with "(ORIGINAL)" as the value written on reset.
            get => ConfigAccessor.Get<string>();
            set => ConfigAccessor.Set(value);
        }

        // comboOffset

        [UIValue("comboOffset_x")]
        private float comboOffset_x
        {
            // Each axis has its own property so the layout can bind one control per axis;
            // OnResetBltin1 sets all three back to zero at once through comboOffset.
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("comboOffset_y")]
        private float comboOffset_y
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("comboOffset_z")]
        private float comboOffset_z
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        #endregion

        #region Score (Builtin)

        // scoreVisible

        [UIValue("scoreVisible")]
        private bool scoreVisible
        {
            // Score entries follow the same ConfigAccessor pattern as combo and are reset together
            // with them by OnResetBltin1.
            get => ConfigAccessor.Get<bool>();
            set => ConfigAccessor.Set(value);
        }

        // scoreAnchor

        [UIValue("scoreAnchor")]
        private string scoreAnchor
        {
            get => ConfigAccessor.Get<string>();
            set => ConfigAccessor.Set(value);
        }

        // scoreOffset

        [UIValue("scoreOffset_x")]
        private float scoreOffset_x
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("scoreOffset_y")]
        private float scoreOffset_y
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("scoreOffset_z")]
        private float scoreOffset_z
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        #endregion

        #region Multipiler (Builtin)

        // multiplierVisible

        [UIValue("multiplierVisible")]
        private bool multiplierVisible
        {
            // Multiplier entries are reset by OnResetBltin2, together with the time entries.
            get => ConfigAccessor.Get<bool>();
            set => ConfigAccessor.Set(value);
        }

        // multiplierAnchor

        [UIValue("multiplierAnchor")]
        private string multiplierAnchor
        {
            get => ConfigAccessor.Get<string>();
            set => ConfigAccessor.Set(value);
        }

        // multipierOffset

        [UIValue("multiplierOffset_x")]
        private float multiplierOffset_x
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("multiplierOffset_y")]
        private float multiplierOffset_y
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("multiplierOffset_z")]
        private float multiplierOffset_z
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        #endregion

        #region Time (Builtin)

        // timeVisible

        [UIValue("timeVisible")]
        private bool timeVisible
        {
            // Unlike the other built-in elements, time is reset to hidden by OnResetBltin2.
            get => ConfigAccessor.Get<bool>();
            set => ConfigAccessor.Set(value);
        }

        // timeAnchor

        [UIValue("timeAnchor")]
        private string timeAnchor
        {
            get => ConfigAccessor.Get<string>();
            set => ConfigAccessor.Set(value);
        }

        // timeOffset

        [UIValue("timeOffset_x")]
        private float timeOffset_x
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("timeOffset_y")]
        private float timeOffset_y
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("timeOffset_z")]
        private float timeOffset_z
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        #endregion

        #region Energy (Builtin)

        // energyVisible

        [UIValue("energyVisible")]
        private bool energyVisible
        {
            // Energy entries have their own reset handler, OnResetBltin3.
            get => ConfigAccessor.Get<bool>();
            set => ConfigAccessor.Set(value);
        }

        // energyAnchor

        [UIValue("energyAnchor")]
        private string energyAnchor
        {
            get => ConfigAccessor.Get<string>();
            set => ConfigAccessor.Set(value);
        }

        // energyOffset

        [UIValue("energyOffset_x")]
        private float energyOffset_x
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("energyOffset_y")]
        private float energyOffset_y
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("energyOffset_z")]
        private float energyOffset_z
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        #endregion

        #region PanelBG (Builtin)

        [UIValue("leftPanelBGAlpha")]
        private float leftPanelBGAlpha
        {
            // Background opacity of the left panel; OnResetBltin4 sets both panels to 0.5.
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        [UIValue("rightPanelBGAlpha")]
        private float rightPanelBGAlpha
        {
            get => ConfigAccessor.Get<float>();
            set => ConfigAccessor.Set(value);
        }

        #endregion

        // ColoredVanillaHud

        [UIValue("coloredVanillaHud")]
        public bool coloredVanillaHud
        {
            // A plain pass-through to PluginConfig with no side effect, unlike enabled_.
            get => PluginConfig.instance.coloredVanillaHud;
            set => PluginConfig.instance.coloredVanillaHud = value;
        }

        // NoSkewVahillaHud

        [UIValue("noSkewVanillaHud")]
        public bool noSkewVanillaHud
        {
            get => PluginConfig.instance.noSkewVanillaHud;
            set => PluginConfig.instance.noSkewVanillaHud = value;
        }

        // AccuracyCounter

        [UIValue("accuracyCounter")]
        public bool accuracyCounter
        {
            get => PluginConfig.instance.accuracyCounter;
            set => PluginConfig.instance.accuracyCounter = value;
        }

        [UIValue("accuracyCounterAnchor")]
        public string accuracyCounterAnchor
        {
            get => PluginConfig.instance.accuracyCounterAnchor;
            set => PluginConfig.instance.accuracyCounterAnchor = value;
        }

        [UIValue("accuracyCounterOffsetX")]
        public float accuracyCounterOffsetX
        {
            // The offset is stored as a single Vector3, so setting X builds a new vector that
            // keeps the current Y and Z; for example, (-1.1, -0.7, -0.05) with X set to 0 becomes
            // (0, -0.7, -0.05).
            get => PluginConfig.instance.accuracyCounterOffset.x;
            set => PluginConfig.instance.accuracyCounterOffset = new Vector3(value, PluginConfig.instance.accuracyCounterOffset.y,
                 PluginConfig.instance.accuracyCounterOffset.z);
        }

        [UIValue("accuracyCounterOffsetY")]
        public float accuracyCounterOffsetY
        {
            get => PluginConfig.instance.accuracyCounterOffset.y;
            set => PluginConfig.instance.accuracyCounterOffset = new Vector3(PluginConfig.instance.accuracyCounterOffset.x, value,
                 PluginConfig.instance.accuracyCounterOffset.z);
        }

        [UIValue("accuracyCounterOffsetZ")]
        public float accuracyCounterOffsetZ
        {
            get => PluginConfig.instance.accuracyCounterOffset.z;
            // Z follows the same pattern and keeps the current X and Y.
            set => PluginConfig.instance.accuracyCounterOffset = new Vector3(PluginConfig.instance.accuracyCounterOffset.x,
                 PluginConfig.instance.accuracyCounterOffset.y, value);
        }

        [UIValue("fixedColorForLowAccuracy")]
        public bool fixedColorForLowAccuracy
        {
            get => PluginConfig.instance.fixedColorForLowAccuracy;
            set => PluginConfig.instance.fixedColorForLowAccuracy = value;
        }

        [UIValue("accuracyCounterGlowOnPB")]
        public bool accuracyCounterGlowOnPB
        {
            get => PluginConfig.instance.accuracyCounterGlowOnPB;
            set => PluginConfig.instance.accuracyCounterGlowOnPB = value;
        }

        [UIValue("accuracyCounterShowRank")]
        public bool accuracyCounterShowRank
        {
            get => PluginConfig.instance.accuracyCounterShowRank;
            set => PluginConfig.instance.accuracyCounterShowRank = value;
        }


        // ProgressCounter

        [UIValue("progressCounter")]
        public bool progressCounter
        {
            get => PluginConfig.instance.progressCounter;
            set => PluginConfig.instance.progressCounter = value;
        }

        [UIValue("progressCounterAnchor")]
        public string progressCounterAnchor
        {
            get => PluginConfig.instance.progressCounterAnchor;
            set => PluginConfig.instance.progressCounterAnchor = value;
        }

        [UIValue("progressCounterOffsetX")]
        public float progressCounterOffsetX
        {
            get => PluginConfig.instance.progressCounterOffset.x;
            // Uses the same rebuild pattern as the accuracy offsets; starting from the reset value
            // (0, -0.7, -0.05), setting X to 0.3 gives (0.3, -0.7, -0.05).
            set => PluginConfig.instance.progressCounterOffset = new Vector3(value, PluginConfig.instance.progressCounterOffset.y,
                 PluginConfig.instance.progressCounterOffset.z);
        }

        [UIValue("progressCounterOffsetY")]
        public float progressCounterOffsetY
        {
            get => PluginConfig.instance.progressCounterOffset.y;
            set => PluginConfig.instance.progressCounterOffset = new Vector3(PluginConfig.instance.progressCounterOffset.x, value,
                 PluginConfig.instance.progressCounterOffset.z);
        }

        [UIValue("progressCounterOffsetZ")]
        public float progressCounterOffsetZ
        {
            get => PluginConfig.instance.progressCounterOffset.z;
            set => PluginConfig.instance.progressCounterOffset = new Vector3(PluginConfig.instance.progressCounterOffset.x,
                 PluginConfig.instance.progressCounterOffset.y, value);
        }

        [UIValue("showFailedPoint")]
        public bool showFailedPoint
        {
            get => PluginConfig.instance.showFailedPoint;
            set => PluginConfig.instance.showFailedPoint = value;
        }

        [UIValue("saveSongPlayHistory")]
        public bool saveSongPlayHistory
        {
            get => PluginConfig.instance.saveSongPlayHistory;
            set => PluginConfig.instance.saveSongPlayHistory = value;
        }

        // NotesCounter

        [UIValue("notesCounter")]
        public bool notesCounter
        {
            get => PluginConfig.instance.notesCounter;
            set => PluginConfig.instance.notesCounter = value;
        }

        [UIValue("notesCounterAnchor")]
        public string notesCounterAnchor
        {
            get => PluginConfig.instance.notesCounterAnchor;
            set => PluginConfig.instance.notesCounterAnchor = value;
        }

        [UIValue("notesCounterOffsetX")]
        public float notesCounterOffsetX
        {
            get => PluginConfig.instance.notesCounterOffset.x;
            // The notes counter offset is rebuilt the same way, with one setter per axis and the
            // other two components copied.
            set => PluginConfig.instance.notesCounterOffset = new Vector3(value, PluginConfig.instance.notesCounterOffset.y,
                 PluginConfig.instance.notesCounterOffset.z);
        }

        [UIValue("notesCounterOffsetY")]
        public float notesCounterOffsetY
        {
            get => PluginConfig.instance.notesCounterOffset.y;
            set => PluginConfig.instance.notesCounterOffset = new Vector3(PluginConfig.instance.notesCounterOffset.x, value,
                 PluginConfig.instance.notesCounterOffset.z);
        }

        [UIValue("notesCounterOffsetZ")]
        public float notesCounterOffsetZ
        {
            get => PluginConfig.instance.notesCounterOffset.z;
            set => PluginConfig.instance.notesCounterOffset = new Vector3(PluginConfig.instance.notesCounterOffset.x,
                 PluginConfig.instance.notesCounterOffset.y, value);
        }

        /// <summary>
        /// The UI key is notesCounterShowNotesCut while the C# property is named showNotesCutCount;
        /// only the key has to match the layout.
        /// </summary>
        [UIValue("notesCounterShowNotesCut")]
        public bool showNotesCutCount
        {
            get => PluginConfig.instance.notesCounterShowNotesCut;
            set => PluginConfig.instance.notesCounterShowNotesCut = value;
        }

        // PPCounter

        [UIValue("ppCounter")]
        public bool ppCounter
        {
            get => PluginConfig.instance.ppCounter;
            set => PluginConfig.instance.ppCounter = value;
        }

        [UIValue("ppCounterAnchor")]
        public string ppCounterAnchor
        {
            get => PluginConfig.instance.ppCounterAnchor;
            set => PluginConfig.instance.ppCounterAnchor = value;
        }

        [UIValue("ppCounterOffsetX")]
        public float ppCounterOffsetX
        {
            get => PluginConfig.instance.ppCounterOffset.x;
            // PP counter offsets use the same one-axis-at-a-time rebuild; the reset puts them at
            // (0, 0.1, 0) on RightPanel.
            set => PluginConfig.instance.ppCounterOffset = new Vector3(value, PluginConfig.instance.ppCounterOffset.y,
                 PluginConfig.instance.ppCounterOffset.z);
        }

        [UIValue("ppCounterOffsetY")]
        public float ppCounterOffsetY
        {
            get => PluginConfig.instance.ppCounterOffset.y;
            set => PluginConfig.instance.ppCounterOffset = new Vector3(PluginConfig.instance.ppCounterOffset.x, value,
                 PluginConfig.instance.ppCounterOffset.z);
        }

        [UIValue("ppCounterOffsetZ")]
        public float ppCounterOffsetZ
        {
            get => PluginConfig.instance.ppCounterOffset.z;
            set => PluginConfig.instance.ppCounterOffset = new Vector3(PluginConfig.instance.ppCounterOffset.x,
                 PluginConfig.instance.ppCounterOffset.y, value);
        }

        [UIValue("showAccuracyColor")]
        public bool showAccuracyColor
        {
            get => PluginConfig.instance.showAccuracyColor;
            set => PluginConfig.instance.showAccuracyColor = value;
        }

        [UIValue("showAccuracyOnNonRanked")]
        public bool showAccuracyOnNonRanked
        {
            get => PluginConfig.instance.showAccuracyOnNonRanked;
            set => PluginConfig.instance.showAccuracyOnNonRanked = value;
        }

        [UIValue("hidePPCounterOnNonRanked")]
        public bool hidePPCounterOnNonRanked
        {
            get => PluginConfig.instance.hidePPCounterOnNonRanked;
            set => PluginConfig.instance.hidePPCounterOnNonRanked = value;
        }

        /// <summary>
        /// Labels each stored source number for the picker; a stored value other than 0, 1, 10 or
        /// 11 is shown as an empty label.
        /// </summary>
        [UIAction("ppSourceFormatter")]
        private string ppSourceFormatter(int value)
        {
            switch (value)
            {
                case 0:
                    return "ScoreSaber, BeatLeader";
                case 1:
                    return "ScoreSaber Only";
                case 10:
                    return "BeatLeader, ScoreSaber";
                case 11:
                    return "BeatLeader Only";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Holds the same four values that ppSourceFormatter handles, in the order they are
        /// displayed.
        /// </summary>
        [UIValue("ppSourceChoices")]
        private List<object> ppSourceChoices = new List<object>() { 0, 1, 10, 11 };

        [UIValue("ppSource")]
        public int ppSource
        {
            // The number is stored as picked; the meaning of each value appears only in the
            // formatter's labels.
            get => PluginConfig.instance.ppSource;
            set => PluginConfig.instance.ppSource = value;
        }

        // ActivityCounter

        [UIValue("activityCounter")]
        public bool activityCounter
        {
            get => PluginConfig.instance.activityCounter;
            set => PluginConfig.instance.activityCounter = value;
        }

        [UIValue("activityCounterAnchor")]
        public string activityCounterAnchor
        {
            get => PluginConfig.instance.activityCounterAnchor;
            set => PluginConfig.instance.activityCounterAnchor = value;
        }

        [UIValue("activityCounterOffsetX")]
        public float activityCounterOffsetX
        {
            get => PluginConfig.instance.activityCounterOffset.x;
            // Activity counter offsets are rebuilt the same way; the reset value is (0, -0.8, 0)
            // on LeftPanel.
            set => PluginConfig.instance.activityCounterOffset = new Vector3(value, PluginConfig.instance.activityCounterOffset.y,
                 PluginConfig.instance.activityCounterOffset.z);
        }

        [UIValue("activityCounterOffsetY")]
        public float activityCounterOffsetY
        {
            get => PluginConfig.instance.activityCounterOffset.y;
            set => PluginConfig.instance.activityCounterOffset = new Vector3(PluginConfig.instance.activityCounterOffset.x, value,
                 PluginConfig.instance.activityCounterOffset.z);
        }

        [UIValue("activityCounterOffsetZ")]
        public float activityCounterOffsetZ
        {
            get => PluginConfig.instance.activityCounterOffset.z;
            set => PluginConfig.instance.activityCounterOffset = new Vector3(PluginConfig.instance.activityCounterOffset.x,
                 PluginConfig.instance.activityCounterOffset.y, value);
        }


        #region RESET

        /// <summary>
        /// Sets the flag through enabled_ rather than the config field so Plugin.Active follows it;
        /// the other main settings are written to PluginConfig directly.
        /// </summary>
        [UIAction("OnResetMain")]
        private void OnResetMain()
        {
            enabled_ = true;
            PluginConfig.instance.coloredVanillaHud = true;
            PluginConfig.instance.noSkewVanillaHud = false;
            PluginConfig.instance.uiLayer = 5;
            // The writes above bypass the UI properties, so the controls keep showing the old
            // values until UpdateView makes them re-read their getters.
            UpdateView(0f);
        }

        [UIAction("OnResetAccu")]
        private void OnResetAccu()
        {
            PluginConfig.instance.accuracyCounter = true;
            PluginConfig.instance.accuracyCounterAnchor = "EnergyPanel";
            // The accuracy, progress and notes resets place their counters on EnergyPanel at X
            // -1.1, 0.0 and 1.1 with the same Y and Z, so they end up side by side.
            PluginConfig.instance.accuracyCounterOffset = new Vector3(-1.1f, -0.7f, -0.05f);

            PluginConfig.instance.fixedColorForLowAccuracy = true;
            PluginConfig.instance.colorForLowAccuracy = Color.gray;
            PluginConfig.instance.accuracyCounterGlowOnPB = true;
            PluginConfig.instance.accuracyCounterShowRank = false;
            UpdateView(0f);
        }

        [UIAction("OnResetProg")]
        private void OnResetProg()
        {
            PluginConfig.instance.progressCounter = true;
            PluginConfig.instance.progressCounterAnchor = "EnergyPanel";
            PluginConfig.instance.progressCounterOffset = new Vector3(0.0f, -0.7f, -0.05f);
            PluginConfig.instance.showFailedPoint = true;
            PluginConfig.instance.saveSongPlayHistory = true;
            // Each counter reset ends with this same refresh call, after all of its fields have
            // been written.
            UpdateView(0f);
        }

        [UIAction("OnResetNote")]
        private void OnResetNote()
        {
            PluginConfig.instance.notesCounter = true;
            PluginConfig.instance.notesCounterAnchor = "EnergyPanel";
            PluginConfig.instance.notesCounterOffset = new Vector3(1.1f, -0.7f, -0.05f);
            PluginConfig.instance.notesCounterShowNotesCut = false;
            UpdateView(0f);
        }

        [UIAction("OnResetPP")]
        private void OnResetPP()
        {
            PluginConfig.instance.ppCounter = true;
            PluginConfig.instance.ppCounterAnchor = "RightPanel";
            PluginConfig.instance.ppCounterOffset = new Vector3(0.0f, 0.1f, 0.0f);
            PluginConfig.instance.showAccuracyColor = true;
            PluginConfig.instance.showAccuracyOnNonRanked = false;
            PluginConfig.instance.hidePPCounterOnNonRanked = false;
            UpdateView(0f);
        }

        [UIAction("OnResetActi")]
        private void OnResetActi()
        {
            // The activity counter is the only counter whose reset turns it off.
            PluginConfig.instance.activityCounter = false;
            PluginConfig.instance.activityCounterAnchor = "LeftPanel";
            PluginConfig.instance.activityCounterOffset = new Vector3(0.0f, -0.8f, 0.0f);
            UpdateView(0f);
        }

        [UIAction("OnResetBltin1")]
        private void OnResetBltin1()
        {
            PluginConfig.instance.comboVisible = true;
            // Every built-in element is reset to "(ORIGINAL)" with a zero offset.
            PluginConfig.instance.comboAnchor = "(ORIGINAL)";
            PluginConfig.instance.comboOffset = Vector3.zero;

            PluginConfig.instance.scoreVisible = true;
            PluginConfig.instance.scoreAnchor = "(ORIGINAL)";
            PluginConfig.instance.scoreOffset = Vector3.zero;
            UpdateView(0f);
        }

        [UIAction("OnResetBltin2")]
        private void OnResetBltin2()
        {
            PluginConfig.instance.multiplierVisible = true;
            PluginConfig.instance.multiplierAnchor = "(ORIGINAL)";
            PluginConfig.instance.multiplierOffset = Vector3.zero;

            PluginConfig.instance.timeVisible = false;
            PluginConfig.instance.timeAnchor = "(ORIGINAL)";
            PluginConfig.instance.timeOffset = Vector3.zero;
            UpdateView(0f);
        }

        [UIAction("OnResetBltin3")]
        private void OnResetBltin3()
        {
            PluginConfig.instance.energyVisible = true;
            PluginConfig.instance.energyAnchor = "(ORIGINAL)";
            PluginConfig.instance.energyOffset = Vector3.zero;
            UpdateView(0f);
        }

        [UIAction("OnResetBltin4")]
        private void OnResetBltin4()
        {
            PluginConfig.instance.leftPanelBGAlpha = 0.5f;
            PluginConfig.instance.rightPanelBGAlpha = 0.5f;
            UpdateView(0f);
        }
        #endregion

        [UIAction("OnInformationLinkClick")]
        private void OnInformationLinkClick() => Process.Start(new ProcessStartInfo(Plugin.ReadMeLink) { UseShellExecute = true });

        [UIAction("OnFenrovexModAssistantLinkClick")]
        private void OnFenrovexModAssistantLinkClick() => Process.Start(new ProcessStartInfo(Plugin.SourceLink) { UseShellExecute = true });

        [UIAction("OnTwitterLinkClick")]
        private void OnTwitterLinkClick() => Process.Start(new ProcessStartInfo("https://twitter.com/examplecreator") { UseShellExecute = true });

        [UIAction("OnYouTubeLinkClick")]
        private void OnYouTubeLinkClick() => Process.Start(new ProcessStartInfo("https://www.youtube.com/examplecreator") { UseShellExecute = true });

        [UIAction("OnFanboxLinkClick")]
        private void OnFanboxLinkClick() => Process.Start(new ProcessStartInfo("https://examplecreator.fanbox.cc/") { UseShellExecute = true });

        [UIAction("OnPatreonLinkClick")]
        private void OnPatreonLinkClick() => Process.Start(new ProcessStartInfo("https://www.patreon.com/examplecreator") { UseShellExecute = true });
    }
}
