/*
 * Holds the plugin's saved settings, each property starting from its value in Defaults, or from
 * true, 0 or false where none is given. Plugin's constructor fills the single instance from the
 * IPA config store, and Plugin's OnEnable then reads enabled from it.
 */
using IPA.Config.Stores;
using System.Runtime.CompilerServices;

namespace LanvaLio
{
    internal class PluginConfig
    {
        /// <summary>
        /// Initial values for the property initializers below; being static readonly, they keep
        /// these values when the properties are changed.
        /// </summary>
        internal class Defaults
        {
            public static readonly bool autoEnableOnPractice = false;
            public static readonly bool noFailOnRewind = true;
            public static readonly bool replayEnabled = true;
            public static readonly bool reviewEnabled = true;
            public static readonly bool rewindKeyWithoutPause = true;
            public static readonly float rewindKeySpeed = 2f;
            public static readonly float rewindKeySpeed2 = 0.2f;
            public static readonly int rewindKey = 1; // RMouseButton;
            public static readonly int rewindKey2 = 0; // None;
            public static readonly int pauseKey = 0; // None
        }

        /// <summary>
        /// Null until Plugin's constructor assigns the store-generated object, so anything reading
        /// it, such as OnEnable, must run after that constructor.
        /// </summary>
        public static PluginConfig instance { get; internal set; }
        /// <summary>
        /// Has no initializer, so it starts at 0f; disableRestrictions likewise starts false.
        /// </summary>
        public virtual float keyThreshold { get; set; }
        public virtual bool disableRestrictions { get; set; }
        /// <summary>
        /// Defaults to true with no entry in Defaults.
        /// </summary>
        public virtual bool enabled { get; set; } = true;
        public virtual bool autoEnableOnPractice { get; set; } = Defaults.autoEnableOnPractice;
        public virtual bool noFailOnRewind { get; set; } = Defaults.noFailOnRewind;
        public virtual bool replayEnabled { get; set; } = Defaults.replayEnabled;
        public virtual bool reviewEnabled { get; set; } = Defaults.reviewEnabled;
        public virtual bool rewindKeyWithoutPause { get; set; } = Defaults.rewindKeyWithoutPause;
        public virtual float rewindKeySpeed { get; set; } = Defaults.rewindKeySpeed;
        public virtual float rewindKeySpeed2 { get; set; } = Defaults.rewindKeySpeed2;
        public virtual int rewindKey { get; set; } = Defaults.rewindKey;
        public virtual int rewindKey2 { get; set; } = Defaults.rewindKey2;
        public virtual int pauseKey { get; set; } = Defaults.pauseKey;
    }
}
