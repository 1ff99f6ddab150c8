/*
 * IPA plugin entry point. The constructor sets up the shared logger, start-up initializes overlay
 * integration, and enabling applies the assembly's Harmony patches. When BeatSaberMarkupLanguage
 * is loaded, enabling also hooks menu scene loads to register a main-menu button. Pressing that
 * button initializes the saber model provider and opens the multiplayer flow coordinator, but only
 * once ModLicense reports ready. Each stage catches and logs its own exceptions, so one failing
 * step does not abort the others.
 */
using BeatSaberMarkupLanguage.MenuButtons;
using BeatSaberMarkupLanguage.Util;
using BeatSaberPlus_Multiplayer.Managers;
using BeatSaberPlus_Multiplayer.Providers;
using BeatSaberPlus_Multiplayer.UI;
using CP_SDK.Logging;
using CP_SDK_BS.Game;
using CP_SDK_BS.UI;
using HarmonyLib;
using IPA;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using IPA.Loader;

namespace BeatSaberPlus_Multiplayer
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class Plugin
    {
        /// <summary>
        /// Harmony ID
        /// </summary>
        internal const string HarmonyID = "com.github.welbelix.beatsaberplus_multiplayer";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_Logger">IPA Logger</param>
        [Init]
        public Plugin(IPA.Logging.Logger p_Logger)
        {
            // All other code logs through Logger.Instance, so setting it in the constructor makes
            // logging available before OnStart and OnEnable run.
            Logger.Instance = new IPALogger(p_Logger);
        }

        /// <summary>
        /// Called when application start
        /// </summary>
        [OnStart]
        public void OnApplicationStart() 
        {
            try
            {
                OverlayIntegrationManager.Init();
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error($"[Plugin.OnApplicationStart] Error:");
                Logger.Instance.Error(p_Exception);
            }
        }

        /// <summary>
        /// Called when application quit
        /// </summary>
        [OnExit]
        public void OnApplicationQuit() { }

        /// <summary>
        /// Called when the plugin is enabled
        /// </summary>
        [OnEnable]
        public void OnEnable()
        {
            try
            {
                Logger.Instance.Debug("Applying Harmony patches.");

                // PatchAll applies every Harmony patch class found in this assembly under this
                // Harmony ID.
                m_Harmony = new Harmony(HarmonyID);
                m_Harmony.PatchAll(Assembly.GetExecutingAssembly());

                Logger.Instance.Debug("Adding menu button.");
                
                // The menu hook is installed only when the BeatSaberMarkupLanguage plugin is
                // present.
                if (PluginManager.GetPluginFromId("BeatSaberMarkupLanguage") != null)
                    RegisterBSMLMenuButton();
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error($"[Plugin.OnEnabled] Error:");
                Logger.Instance.Error(p_Exception);
            }
        }

        /// <summary>
        /// Register BSML button
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        private void RegisterBSMLMenuButton()
        {
            try
            {
                // The handler runs on every menu scene load, creating and registering a new button
                // each time. Any exception from subscribing is swallowed without logging.
                Logic.OnMenuSceneLoaded += Logic_OnMenuSceneLoaded;
            }
            catch (Exception) 
            {
            }
        }
        /// <summary>
        /// Called when BSML menu button is pressed
        /// </summary>
        private void OnModButtonPressed()
        {
            // If the license load has not finished, pressing the button does nothing and gives no
            // feedback.
            if (ModLicense.IsReady)
            {
                SaberModelProvider.Init();
                HMUIViewFlowCoordinator<MultiplayerPViewFlowCoordinator>.Instance().Present(true);
            }
        }
        /// <summary>
        /// Called when the menu scene is loaded
        /// </summary>
        private void Logic_OnMenuSceneLoaded()
        {
            // The button is stored in an object-typed field and cast back to MenuButton when
            // registered.
            m_MenuButton = new MenuButton("<color=#fafacd><b>Multiplayer+", "Feel good!", OnModButtonPressed, true);
            ZenjectSingleton<MenuButtons>.Instance.RegisterButton((MenuButton)m_MenuButton);
        }

        /// <summary>
        /// Harmony instance
        /// </summary>
        private static Harmony m_Harmony;
        /// <summary>
        /// Menu button
        /// </summary>
        private static object m_MenuButton;
    }
}
