/*
 * Settings store read by every patch and by the settings screen. Plugin's constructor has BSIPA
 * generate an instance, whose constructor publishes itself as instance. The properties are virtual
 * so the generated subclass can load and save them. Each property starts from the matching static
 * field in Defaults, and the settings screen's reset is given that same Defaults type.
 */
namespace CalroLin
{
    internal class PluginConfig
    {
        /// <summary>
        /// Holds the most recently constructed PluginConfig and stays null until the config is
        /// generated.
        /// </summary>
        public static PluginConfig instance { get; private set; }

        public virtual bool enabled { get; set; } = Defaults.enabled;
        /// <summary>
        /// How a volume applies depends on its patch. bombCutVolume and beforeCutVolume multiply
        /// the game's value, while the music, cut, fail, preview and fireworks volumes replace it.
        /// </summary>
        public virtual float gameMusicVolume { get; set; } = Defaults.gameMusicVolume;
        public virtual float failAudioEffectVolume { get; set; } = Defaults.failAudioEffectVolume;
        public virtual float goodCutVolume { get; set; } = Defaults.goodCutVolume;
        public virtual float badCutVolume { get; set; } = Defaults.badCutVolume;
        public virtual float bombCutVolume { get; set; } = Defaults.bombCutVolume;
        public virtual float beforeCutVolume { get; set; } = Defaults.beforeCutVolume;
        public virtual bool playBadCutSoundOnMiss { get; set; } = Defaults.playBadCutSoundOnMiss;
        public virtual int wallEffectFrequency { get; set; } = Defaults.wallEffectFrequency;
        public virtual bool fixPoodleSound { get; set; } = Defaults.fixPoodleSound;
        public virtual float menuMusicVolume { get; set; } = Defaults.menuMusicVolume;
        public virtual float menuMusicPitch { get; set; } = Defaults.menuMusicPitch;
        public virtual float songPreviewVolume { get; set; } = Defaults.songPreviewVolume;
        public virtual float highScoreVolume { get; set; } = Defaults.highScoreVolume;
        public virtual float fireworksVolume { get; set; } = Defaults.fireworksVolume;
        public virtual float clickVolume { get; set; } = Defaults.clickVolume;

        public PluginConfig()
        {
            instance = this;
        }

        /// <summary>
        /// These fields are static and writable; changing one affects later instances and resets,
        /// not an instance already built.
        /// </summary>
        internal class Defaults
        {
            public static bool enabled = true;
            public static float gameMusicVolume = 1f;
            public static float failAudioEffectVolume = 1f;
            public static float goodCutVolume = 0.5f;
            public static float badCutVolume = 0.9f;
            public static float bombCutVolume = 1f;
            public static float beforeCutVolume = 1f;
            public static bool playBadCutSoundOnMiss = false;
            public static int wallEffectFrequency = 0;
            public static bool fixPoodleSound = false;
            public static float menuMusicVolume = 0.5f;
            public static float menuMusicPitch = 1f;
            public static float songPreviewVolume = 0.5f;
            public static float highScoreVolume = 1f;
            public static float fireworksVolume = 0.6f;
            public static float clickVolume = 1f;
        }
    }
}
