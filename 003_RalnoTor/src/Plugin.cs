/*
 * Hooks the mod into the loader's life cycle. The constructor stores the logger, the metadata and
 * the generated config. OnEnable applies the patches, creates the controller GameObject when none
 * is found and registers the settings button. OnDisable undoes these steps in reverse order. Log
 * does nothing until the constructor has set the logger.
 */
using System;
using IPA;
using IPA.Config;
using IPA.Config.Stores;
using IPA.Loader;
using IPALogger = IPA.Logging.Logger;
using RalnoTor.HarmonyPatches;
using UnityEngine;

namespace RalnoTor
{
    /// <summary>
    /// DynamicInit lets the loader enable and disable the plugin while the game runs, so OnEnable
    /// and OnDisable may each be called more than once.
    /// </summary>
    [Plugin(RuntimeOptions.DynamicInit)]
    internal class Plugin
    {
        private static IPALogger _log;
        internal static Plugin instance { get; private set; }
        internal static PluginMetadata metadata { get; private set; }
        internal static RalnoTorController pluginController => RalnoTorController.instance;

        /// <summary>
        /// Null until the loader has given the metadata.
        /// </summary>
        public static string Name => metadata == null ? null : $"{metadata.Name} {metadata.HVersion}";
        public static readonly string MenuName = "RalnoTor";

        public static void Log(string message) { _log?.Debug(message); }
        public static void Log(Exception e) { _log?.Debug(e); }

        [Init]
        public Plugin(IPALogger logger, Config config, PluginMetadata metadata)
        {
            instance = this;
            _log = logger;
            Plugin.metadata = metadata;
            Log(Name);
            // The config must be loaded before OnEnable, which creates the controller that reads it.
            PluginConfig.instance = config.Generated<PluginConfig>();
            Log("Config loaded");
        }

        [OnEnable]
        public void OnEnable()
        {
            Patcher.Patch();
            Patcher.PatchCustomNotesMod();
            if (pluginController == null)
            {
                new GameObject("RalnoTorController").AddComponent<RalnoTorController>();
            }
            SettingFlowCoordinator.RegisterButton();
        }

        [OnDisable]
        public void OnDisable()
        {
            SettingFlowCoordinator.UnregisterButton();
            if (pluginController != null)
            {
                // Destroying the GameObject removes the controller along with it.
                GameObject.Destroy(pluginController.gameObject);
            }
            Patcher.Unpatch();
        }
    }
}
