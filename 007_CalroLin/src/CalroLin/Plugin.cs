/*
 * BSIPA entry point. The constructor wires up the logger and generates the stored PluginConfig,
 * and this must happen before anything reads PluginConfig.instance. OnEnable and OnDisable drive
 * the static enabled switch, which applies or removes the Harmony patches, and they add or remove
 * the settings menu button.
 */
using IPA;
using IPA.Config.Stores;

namespace CalroLin
{
    [Plugin(RuntimeOptions.DynamicInit)]
    internal class Plugin
    {
        internal static Plugin instance { get; private set; }
        internal static IPA.Loader.PluginMetadata metadata { get; private set; }
        private static bool _enabled = false;
        /// <summary>
        /// The setter acts only on a real change, so writing the same value again never applies or
        /// removes the patches twice.
        /// </summary>
        internal static bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    if (value)
                    {
                        HarmonyPatcher.ApplyPatches();
                    }
                    else
                    {
                        HarmonyPatcher.RemovePatches();
                    }
                    _enabled = value;
                }
            }
        }
        public static readonly string name = "CalroLin";
        public static readonly string title = "CalroLin";

        [Init]
        public Plugin(IPA.Logging.Logger logger, IPA.Config.Config config, IPA.Loader.PluginMetadata metadata)
        {
            instance = this;
            Plugin.metadata = metadata;
            // Assigned before the first Debug call, because the Logger wrappers drop messages
            // while logger is null.
            Logger.logger = logger;
            Logger.Debug($"{metadata.Name} {metadata.HVersion}");
            Logger.Debug($"ReadMe: {ExternalLinks.ReadMeLink}");
            config.Generated<PluginConfig>();
            Logger.Debug("Config loaded");
        }

        [OnEnable]
        public void OnEnable()
        {
            enabled = PluginConfig.instance.enabled;
            ModFlowCoordinator.AddMenuButton();
        }

        [OnDisable]
        public void OnDisable()
        {
            enabled = false;
            ModFlowCoordinator.RemoveMenuButton();
        }
    }
}
