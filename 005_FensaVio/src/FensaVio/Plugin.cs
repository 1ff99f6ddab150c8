/*
 * Runs as a dynamically initialised BSIPA plugin. The constructor stores the logger, metadata and
 * generated config; OnEnable turns features on or off according to that config and adds a menu
 * button; OnDisable turns them off and removes the button. The Active property is the single
 * switch. Setting it true runs the FeatureManager initialisers, registers components and spawns
 * the CountersController object. Setting it false destroys that object and shuts features down.
 * The readme and source links are read from an embedded resource during static initialisation,
 * before the constructor logs them.
 */
using IPA;
using IPA.Config.Stores;
using HarmonyLib;
using SongDetailsCache;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BS_Utils.Utilities;
using UnityEngine;
using IPALogger = IPA.Logging.Logger;

namespace FensaVio {
    [Plugin(RuntimeOptions.DynamicInit)]
    public class Plugin {
        internal static string AssemblyName => "FensaVio";
        internal static string DisplayName => "FensaVio";
        protected static Plugin instance { get; private set; }
        internal static IPA.Loader.PluginMetadata Metadata { get; private set; }
        internal static CountersController Controller => CountersController._instance;
        internal static string ReadMeLink { get; private set; }
        internal static string SourceLink { get; private set; }
        protected static IPALogger _log;
        /// <summary>
        /// Backing flag for Active; starts false, so the first enable always takes the initialising
        /// branch.
        /// </summary>
        private static bool _active = false;
        internal static bool Active {
            get { return _active; }
            set {
                // The setter acts only on a real change, so assigning the same value twice neither
                // re-runs the initialisers nor destroys the controller a second time.
                if(_active != value) {
                    _active = value;

                    if(value) {
                        FeatureManager.Initialize();
                        FeatureManager.InitializeUi();
                        FeatureManager.InitializeLevels();
                        FeatureManager.InitializeResults();
                        FeatureManager.InitializeHistory();
                        ComponentRegistry.Register();
                        // Controller reads CountersController._instance, so an existing controller
                        // is reused and only one is created.
                        if(Controller == null) {
                            new GameObject($"{AssemblyName}Controller").AddComponent<CountersController>();
                        }
                    } else {
                        if(Controller != null) {
                            GameObject.DestroyImmediate(Controller.gameObject);
                        }
                        FeatureManager.Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// This field exists only for its initializer, which calls GetLinks during static
        /// initialisation so that ReadMeLink is already set when the constructor logs it.
        /// </summary>
        private static bool _ = GetLinks();

        private static string GetLinkLine(string line) {
            if(!line.StartsWith("https://")) {
                return "";
            }
            int invalidCharPos = line.IndexOf('\0');
            if(invalidCharPos != -1) {
                line = line.Substring(0, invalidCharPos);
            }
            return line.Trim();
        }
        private static bool GetLinks() {
            // The first line of the embedded resource becomes the readme link and the second
            // becomes the source link.
            using(Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(AssemblyName + ".Resources.EmbeddedLinks.txt"))
            using(StreamReader file = new StreamReader(stream)) {
                ReadMeLink = GetLinkLine(file.ReadLine());
                SourceLink = GetLinkLine(file.ReadLine());
                return true;
            }
        }
        internal static void LogDebug(string s) {
            _log?.Debug(s);
        }
        internal static void LogDebug(Exception e) {
            _log?.Debug(e);
        }
        /// <summary>
        /// Called when loading from IPA (either game or restart).
        /// </summary>
        [Init]
        public Plugin(IPALogger logger, IPA.Config.Config conf, IPA.Loader.PluginMetadata metadata) {
            instance = this;
            _log = logger;
            Metadata = metadata;
            LogDebug($"{metadata.Name} {metadata.HVersion}");
            LogDebug($"ReadMe: {ReadMeLink}");
            PluginConfig.instance = conf.Generated<PluginConfig>();
            LogDebug("Config loaded");
        }

        #region OnEnable, OnDisable
        /// <summary>
        /// OnEnable
        /// Called after 'Constructor'.
        /// </summary>
        [OnEnable]
        public void OnEnable() {
            // Active follows the saved enabled flag, so enabling the plugin while its config says
            // disabled starts no features here.
            Active = PluginConfig.instance.enabled;

            CountersFlowCoordinator.RegisterMenuButton();

            //SongPlayHistory
            Type spht = Type.GetType($"SongPlayHistory.Plugin,SongPlayHistory");
            Type sphct = Type.GetType($"SongPlayHistoryContinued.Plugin,SongPlayHistoryContinued");
            // The built-in HistoryTracker is created only when neither SongPlayHistory variant's
            // Plugin type can be loaded by its assembly-qualified name.
            if(spht == null && sphct == null) {
                LogDebug("SongPlayHistory not found");
                PersistentSingleton<HistoryTracker>.TouchInstance();
            }
        }

        /// <summary>
        /// OnDisable
        /// Called when disabled by the player.
        /// </summary>
        [OnDisable]
        public void OnDisable() {
            Active = false;

            CountersFlowCoordinator.UnregisterMenuButton();
        }
        #endregion
    }
}
