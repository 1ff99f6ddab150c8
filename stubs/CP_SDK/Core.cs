// Stand-in for the maker's SDK core (CP_SDK): the product name, the generic scene it follows from the game's
// scenes, its logger and the modules, which its own plug-in finds in the loaded assemblies and enables.
using System;
using System.Linq;
using IPA;
using UnityEngine.SceneManagement;

namespace CP_SDK
{
    public enum EGenericScene
    {
        None,
        Menu,
        Playing,
        Game = Playing
    }

    public enum EIModuleBaseType
    {
        GameMod
    }

    public enum EIModuleBaseActivationType
    {
        Automatic
    }

    public static class ChatPlexSDK
    {
        public static string ProductName => "BeatSaber";

        public static EGenericScene ActiveGenericScene { get; private set; } = EGenericScene.None;

        public static event Action<EGenericScene> OnGenericSceneChange;

        public static Logging.ILogger Logger { get; } = new Logging.IPALogger(new IPA.Logging.Logger("CP_SDK"));

        internal static void SceneChanged(Scene previous, Scene next)
        {
            EGenericScene scene = next.name == "MainMenu" ? EGenericScene.Menu : next.name == "GameCore" ? EGenericScene.Playing : EGenericScene.None;
            if (scene == EGenericScene.None || scene == ActiveGenericScene)
                return;

            ActiveGenericScene = scene;
            OnGenericSceneChange?.Invoke(scene);
            if (scene == EGenericScene.Menu)
                CP_SDK_BS.Game.Logic.RaiseMenuSceneLoaded();
            else
                CP_SDK_BS.Game.Logic.RaiseLevelStarted();
        }
    }

    public abstract class ModuleBase<T> : IModuleBase where T : ModuleBase<T>
    {
        public static T Instance { get; private set; }

        protected ModuleBase()
        {
            Instance = (T)this;
        }

        public abstract EIModuleBaseType Type { get; }
        public abstract string Name { get; }
        public abstract string FancyName { get; }
        public abstract string Description { get; }
        public abstract bool UseChatFeatures { get; }
        public abstract bool IsEnabled { get; set; }
        public abstract EIModuleBaseActivationType ActivationType { get; }

        protected abstract void OnEnable();
        protected abstract void OnDisable();
        protected abstract (UI.IViewController p_MainMenu, UI.IViewController p_LeftMenu, UI.IViewController p_RightMenu) GetSettingsViewControllersImplementation();

        public bool IsActive { get; private set; }

        public (UI.IViewController, UI.IViewController, UI.IViewController) GetSettingsViewControllers() => GetSettingsViewControllersImplementation();

        public void Enable()
        {
            if (IsActive) return;
            IsActive = true;
            OnEnable();
        }

        public void Disable()
        {
            if (!IsActive) return;
            IsActive = false;
            OnDisable();
        }
    }

    public interface IModuleBase
    {
        (UI.IViewController, UI.IViewController, UI.IViewController) GetSettingsViewControllers();
        bool IsEnabled { get; }
        EIModuleBaseActivationType ActivationType { get; }
        void Enable();
        void Disable();
    }

    /// <summary>The SDK's own plug-in: follows the scenes and enables the modules found in the loaded assemblies.</summary>
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class SDKPlugin
    {
        public static IModuleBase[] Modules { get; private set; } = Array.Empty<IModuleBase>();

        [OnEnable]
        public void OnEnable()
        {
            SceneManager.activeSceneChanged += ChatPlexSDK.SceneChanged;
            string l_Self = typeof(SDKPlugin).Assembly.GetName().Name;
            Modules = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == l_Self))
                .SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && typeof(IModuleBase).IsAssignableFrom(t))
                .Select(t => (IModuleBase)Activator.CreateInstance(t, true))
                .ToArray();
            foreach (IModuleBase module in Modules.Where(m => m.IsEnabled && m.ActivationType == EIModuleBaseActivationType.Automatic))
                module.Enable();
        }

        [OnDisable]
        public void OnDisable()
        {
            SceneManager.activeSceneChanged -= ChatPlexSDK.SceneChanged;
            foreach (IModuleBase module in Modules)
                module.Disable();
            Modules = Array.Empty<IModuleBase>();
        }
    }
}

namespace CP_SDK.Logging
{
    public abstract class ILogger
    {
        public abstract void Error(string p_Message);
        public abstract void Error(Exception p_Exception);
        public abstract void Debug(string p_Message);
    }

    public class IPALogger : ILogger
    {
        private readonly IPA.Logging.Logger m_Logger;

        public IPALogger(IPA.Logging.Logger p_Logger) { m_Logger = p_Logger; }

        public override void Error(string p_Message) => m_Logger.Error(p_Message);
        public override void Error(Exception p_Exception) => m_Logger.Error(p_Exception);
        public override void Debug(string p_Message) => m_Logger.Debug(p_Message);
    }
}

namespace CP_SDK.Misc
{
    public static class Time
    {
        public static long UnixTimeNowMS() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static DateTime FromUnixTimeMS(long p_Time) => DateTimeOffset.FromUnixTimeMilliseconds(p_Time).LocalDateTime;
    }
}
