using IPA;
using IPA.Config;
using IPA.Config.Stores;
using PelviVik.Settings;
using UnityEngine;

namespace PelviVik
{
    /// <summary>
    /// SingleStartInit means IPA builds this class once and then calls OnEnable and OnDisable.
    /// </summary>
    [Plugin(RuntimeOptions.SingleStartInit)]
    class Plugin
    {
        internal static Plugin instance { get; private set; }
        internal static IPA.Loader.PluginMetadata metadata { get; private set; }
        internal static BeatSaber pluginController => BeatSaber.instance;
        public static readonly string name = "PelviVik";
        public static readonly string title = "PelviVik";

        #region Init/Events

        /// <summary>
        /// This constructor is called when the plugin is started up by IPA.
        /// It is only invoked once during the lifetime of the application.
        /// </summary>
        /// <param name="logger">An <see cref="IPA.Logging.Logger"/> specific to this plugin you can use to write logs to the IPA log.</param>
        /// <param name="config">The <see cref="Config"/> of this Plugin.</param>
        /// <param name="metadata">The <see cref="IPA.Loader.PluginMetadata"/> of this Plugin.</param>
        [Init]
        public Plugin(IPA.Logging.Logger logger, Config config, IPA.Loader.PluginMetadata metadata)
        {
            instance = this;
            Plugin.metadata = metadata;
            // Assigned before any log call; earlier Debug calls would be lost.
            Logger.logger = logger;
            Logger.Debug($"{metadata.Name} {metadata.HVersion}");
            Logger.Debug("ReadMe: " + EmbeddedLinks.informationLink);
            // The config must exist before the controllers below read thresholds through
            // PluginConfig.instance.
            GeneratedStore.Generated<PluginConfig>(config);
            new ConfigFileWatcher<PluginConfig>(PluginConfig.instance);
            Logger.Debug("Config loaded");
            // These calls create the persistent components now instead of on first access.
            BeatSaber.TouchInstance();
            Inputs.TouchInstance();
        }

        [OnEnable]
        public void OnEnable()
        {
            HarmonyHelper.ApplyHarmonyPatches();
            // Registers the settings tab each time the plugin is enabled, while OnDisable does
            // nothing to remove it.
            Setting.RegisterTab();
        }

        [OnDisable]
        public void OnDisable()
        {
            HarmonyHelper.RemoveHarmonyPatches();
        }

        #endregion
    }
}
