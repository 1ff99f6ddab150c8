/*
 * Holds the plugin's user settings as one class of auto-properties with defaults: switches and
 * colors for the vanilla HUD, and for each HUD element or counter a visibility flag, an anchor
 * name and a Vector3 offset. The properties are virtual and carry IPA.Config.Stores attributes,
 * which is the form IPA's generated config stores use to load and save them. A static instance
 * property gives one shared slot for a config object and stays null until something assigns it.
 * The nested ColorForScore type pairs a score threshold with a color for the colorForScore list.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FensaVio
{
    internal class PluginConfig
    {
        public static PluginConfig instance { get; set; }
        public virtual bool enabled { get; set; } = true;
        public virtual bool noSkewVanillaHud { get; set; }
        public virtual bool coloredVanillaHud { get; set; } = true;
        public virtual bool timeVisible { get; set; }
        public virtual bool comboVisible { get; set; } = true;
        /// <summary>
        /// The game's own HUD elements default their anchor to the literal "(ORIGINAL)", while the
        /// added counters further down default to panel names such as "EnergyPanel". Anchors are
        /// free strings, and this class does not check them.
        /// </summary>
        public virtual string comboAnchor { get; set; } = "(ORIGINAL)";
        /// <summary>
        /// NonNullable tells the IPA store to read and write this value without a null case. Every
        /// offset for the game's own elements defaults to zero.
        /// </summary>
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 comboOffset { get; set; } = Vector3.zero;
        public virtual bool scoreVisible { get; set; } = true;
        public virtual string scoreAnchor { get; set; } = "(ORIGINAL)";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 scoreOffset { get; set; } = Vector3.zero;
        public virtual bool multiplierVisible { get; set; } = true;
        public virtual string multiplierAnchor { get; set; } = "(ORIGINAL)";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 multiplierOffset { get; set; } = Vector3.zero;
        public virtual string timeAnchor { get; set; } = "(ORIGINAL)";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 timeOffset { get; set; } = Vector3.zero;
        public virtual bool energyVisible { get; set; } = true;
        public virtual string energyAnchor { get; set; } = "(ORIGINAL)";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 energyOffset { get; set; } = Vector3.zero;
        /// <summary>
        /// Background opacity of the two side panels, on Unity's 0–1 alpha scale, where 0.5 is half
        /// transparent.
        /// </summary>
        public virtual float leftPanelBGAlpha { get; set; } = 0.5f;
        public virtual float rightPanelBGAlpha { get; set; } = 0.5f;
        public virtual bool accuracyCounter { get; set; } = true;
        public virtual string accuracyCounterAnchor { get; set; } = "EnergyPanel";
        /// <summary>
        /// The accuracy, progress and notes counters all default to EnergyPanel with y -0.7 and z
        /// -0.05. Their x values of -1.1, 0 and 1.1 place them 1.1 units apart in one row.
        /// </summary>
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 accuracyCounterOffset { get; set; } = new Vector3(-1.1f, -0.7f, -0.05f);
        public virtual bool accuracyCounterShowRank { get; set; }
        public virtual bool fixedColorForLowAccuracy { get; set; } = true;
        /// <summary>
        /// This is a Unity Color, while ColorForScore stores Color32. Unity converts between the
        /// two implicitly.
        /// </summary>
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Color colorForLowAccuracy { get; set; } = Color.gray;
        public virtual bool accuracyCounterGlowOnPB { get; set; } = true;
        public virtual bool progressCounter { get; set; } = true;
        public virtual string progressCounterAnchor { get; set; } = "EnergyPanel";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 progressCounterOffset { get; set; } = new Vector3(0, -0.7f, -0.05f);
        public virtual bool showFailedPoint { get; set; } = true;
        public virtual bool saveSongPlayHistory { get; set; } = true;
        public virtual bool notesCounter { get; set; } = true;
        public virtual string notesCounterAnchor { get; set; } = "EnergyPanel";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 notesCounterOffset { get; set; } = new Vector3(1.1f, -0.7f, -0.05f);
        public virtual bool notesCounterShowNotesCut { get; set; }
        public virtual bool ppCounter { get; set; } = true;
        public virtual string ppCounterAnchor { get; set; } = "RightPanel";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 ppCounterOffset { get; set; } = new Vector3(0, 0.1f, 0);
        public virtual bool showAccuracyColor { get; set; } = true;
        public virtual bool showAccuracyOnNonRanked { get; set; }
        public virtual bool hidePPCounterOnNonRanked { get; set; }
        public virtual int ppSource { get; set; }
        public virtual bool activityCounter { get; set; }
        public virtual string activityCounterAnchor { get; set; } = "LeftPanel";
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Vector3 activityCounterOffset { get; set; } = new Vector3(0, -0.8f, 0);
        public virtual string activityCounterPulsoidApiUrl { get; set; } = "";
        /// <summary>
        /// The map-info service giving the BeatLeader modifier ratings; empty asks none.
        /// </summary>
        public virtual string modifiersRatingApiUrl { get; set; } = "";
        /// <summary>
        /// The ListConverter converts each ColorForScore entry on its own when the list is saved or
        /// loaded. The defaults are listed from the highest threshold, 0.90, down to 0.0, and the
        /// 0.35, 0.20 and 0.0 entries share red.
        /// </summary>
        [IPA.Config.Stores.Attributes.UseConverter(typeof(IPA.Config.Stores.Converters.ListConverter<ColorForScore>))]
        public virtual System.Collections.Generic.List<ColorForScore> colorForScore { get; set; } = new System.Collections.Generic.List<ColorForScore>()
        {
            new PluginConfig.ColorForScore(){ color= Color.cyan, score = 0.90f},
            new PluginConfig.ColorForScore(){ color= Color.green, score = 0.80f },
            new PluginConfig.ColorForScore(){ color= Color.yellow, score = 0.65f },
            new PluginConfig.ColorForScore(){ color= Colors.orange, score = 0.50f },
            new PluginConfig.ColorForScore(){ color= Color.red, score = 0.35f },
            new PluginConfig.ColorForScore(){ color= Color.red, score = 0.20f },
            new PluginConfig.ColorForScore(){ color= Color.red, score = 0.0f },
        };
        /// <summary>
        /// Glow colors for the notes counter and for the game's own combo and multiplier texts, all
        /// cyan by default.
        /// </summary>
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Color glowColorForNotesCounter { get; set; } = Color.cyan;
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Color glowColorForBuiltinCombo { get; set; } = Color.cyan;
        [IPA.Config.Stores.Attributes.NonNullable] public virtual Color glowColorForBuiltinMultiplier { get; set; } = Color.cyan;
        /// <summary>
        /// Unity's built-in UI layer is index 5, and this default matches it.
        /// </summary>
        public virtual int uiLayer { get; set; } = 5;

        /// <summary>
        /// Public static fields named like the properties above, copied onto them by
        /// ConfigAccessor.Reset. The settings screen's reset buttons write their defaults
        /// themselves, so none is listed yet.
        /// </summary>
        internal static class Defaults
        {
        }

        /// <summary>
        /// Marked Serializable with public fields so that color and score can be serialized as
        /// plain members.
        /// </summary>
        [System.Serializable]
        internal class ColorForScore
        {
            /// <summary>
            /// Color32 holds 0–255 byte channels. The Color values used in the list defaults
            /// convert to it implicitly.
            /// </summary>
            public Color32 color;
            /// <summary>
            /// Threshold on the 0–1 scale used by the defaults, such as 0.90.
            /// </summary>
            public float score;
        }
    }
}
