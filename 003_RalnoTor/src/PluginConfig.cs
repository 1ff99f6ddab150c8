/*
 * Holds the settings that the RalnoTor controller reads through the static instance: platforms for
 * the menu and levels, the menu environment, note decorations, and the music file and volume for
 * the menu, a clear, a fail and a high score.
 */
namespace RalnoTor
{
    internal class PluginConfig
    {
        public static PluginConfig instance { get; internal set; }
        public virtual string menuPlatform { get; set; } = PlatformName.Disabled;
        public virtual string gamePlatform { get; set; } = PlatformName.Disabled;
        public virtual string menuEnvironment { get; set; } = EnvironmentName.Default;
        public virtual bool coloredNotes { get; set; }
        public virtual bool onlyLevitatingNotes { get; set; }
        /// <summary>
        /// How many extra copies LoadEnvironment adds behind each shown menu note; 0 adds none.
        /// </summary>
        public virtual int moreNotes { get; set; }
        public virtual bool nko { get; set; }
        public virtual string musicFile { get; set; } = MusicName.Disabled;
        public virtual float musicVolume { get; set; } = 0.5f;
        public virtual string musicFileForClear { get; set; } = MusicName.Disabled;
        public virtual string musicFileForFail { get; set; } = MusicName.Disabled;
        /// <summary>
        /// Left at Default, a high score plays the clear music.
        /// </summary>
        public virtual string musicFileForHighScore { get; set; } = MusicName.Default;
        public virtual float musicVolumeForClear { get; set; } = 0.5f;
        public virtual float musicVolumeForFail { get; set; } = 0.5f;
    }
}
