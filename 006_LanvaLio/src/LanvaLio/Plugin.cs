using IPA;
using IPA.Config;
using IPA.Config.Stores;
using IPA.Loader;
using IPALogger = IPA.Logging.Logger;
using UnityEngine;
using BeatSaberMarkupLanguage;
using System;
using BeatSaberMarkupLanguage.Settings;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.Parser;
using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using IPA.Utilities;
using TMPro;
using BeatSaberMarkupLanguage.TypeHandlers;

namespace LanvaLio
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    internal class Plugin
    {
        protected static IPALogger _log;
        protected static bool _enabled;
        protected static Plugin instance { get; private set; }
        internal static PluginMetadata metadata { get; private set; }
        protected static LanvaLioController pluginController => LanvaLioController.instance;

        public static readonly string name = "LanvaLio";
        public static readonly string title = "LanvaLio";

        public static void Log(string message) { _log?.Debug(message); }
        public static void Log(Exception e) { _log?.Debug(e); }

        /// <summary>
        /// Unchanged values return early, so patches are never applied or removed twice in a row.
        /// </summary>
        public static bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;

                if (_enabled)
                {
                    HarmonyPatcher.ApplyPatches();
                    // Creates the controller only when none exists, so re-enabling does not add a
                    // second one.
                    if (pluginController == null)
                    {
                        new GameObject("LanvaLioController").AddComponent<LanvaLioController>();
                    }
                }
                else
                {
                    // The controller is destroyed at once, before the patches are removed.
                    if (pluginController != null)
                        GameObject.DestroyImmediate(pluginController.gameObject);
                    HarmonyPatcher.RemovePatches();
                }

            }
        }

        [Init]
        /// <summary>
        /// Called when the plugin is first loaded by IPA (either when the game starts or when the plugin is enabled if it starts disabled).
        /// [Init] methods that use a Constructor or called before regular methods like InitWithConfig.
        /// Only use [Init] with one Constructor.
        /// </summary>
        public Plugin(IPALogger logger, Config config, PluginMetadata metadata)
        {
            instance = this;
            _log = logger;
            Plugin.metadata = metadata;
            Log($"{metadata.Name} {metadata.HVersion}");

            Log("ReadMe: " + EmbeddedLinks.informationLink);

            // The config must be loaded before OnEnable, which reads enabled from it.
            PluginConfig.instance = config.Generated<PluginConfig>();
            Log("Config loaded");

            // The tag is registered once at load, while OnEnable can run many times.
            SliderWithButtons.Register();
        }

#pragma warning disable IDE0060
        /// <summary>
        /// Called when the plugin is enabled (including when the game starts if the plugin is enabled).
        /// </summary>
        [OnEnable]
        public void OnEnable()
        {
            // Restores the saved state. Setting true applies patches and creates the controller.
            enabled = PluginConfig.instance.enabled;
            SettingsFlowCoordinator.RegisterMenuButton();
        }

        /// <summary>
        /// Called when the plugin is disabled and on Beat Saber quit. It is important to clean up any Harmony patches, GameObjects, and Monobehaviours here.
        /// </summary>
        [OnDisable]
        public void OnDisable()
        {
            // Turns everything off without touching the saved enabled value, so the next enable
            // restores it.
            enabled = false;
            SettingsFlowCoordinator.UnregisterMenuButton();
        }

#pragma warning restore IDE0060
    }
}
