using BeatSaberMarkupLanguage.Attributes;

namespace PelviVik.Settings
{
    /// <summary>
    /// The gameplay-setup tab with the controller thresholds. Its values are bound to the config by
    /// their [UIValue] ids.
    /// </summary>
    internal class Setting
    {
        private static readonly Config<PluginConfig> _config = new Config<PluginConfig>(PluginConfig.instance);
        private static T Get<T>() => _config.Get<T>();
        private static void Set<T>(T value) => _config.Set<T>(value);

        internal static Setting instance { get; } = new Setting();

        internal static void RegisterTab()
        {
            UI.addTab.Invoke(UI.gameplaySetup, new object[] { Plugin.title, "PelviVik.Settings.Setting.bsml", instance });
        }

        [UIValue("triggerThreshold")] public float triggerThreshold { get => Get<float>(); set { Set(value); } }
        [UIValue("thumbstickThreshold")] public float thumbstickThreshold { get => Get<float>(); set { Set(value); } }
    }
}
