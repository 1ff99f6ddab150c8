using System.Reflection;
using HarmonyLib;

namespace FensaVio
{
    /// <summary>
    /// Starts and stops the parts of the mod that live outside the counters controller: its Harmony
    /// patches and the play history. Plugin.Active calls the Initialize methods once per off-to-on
    /// switch and Shutdown once per on-to-off switch.
    /// </summary>
    internal static class FeatureManager
    {
        private static Harmony _harmony;

        internal static void Initialize()
        {
            _harmony = new Harmony("com.examplecreator.FensaVio");
            _harmony.PatchAll(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// The settings screen is reached from its menu button, which OnEnable registers whether the
        /// mod is on or off, so the UI has nothing more to start here.
        /// </summary>
        internal static void InitializeUi()
        {
        }

        /// <summary>
        /// The counters are created by the controller when a level's scene becomes active.
        /// </summary>
        internal static void InitializeLevels()
        {
        }

        /// <summary>
        /// Results are taken by the history tracker at the end of each level.
        /// </summary>
        internal static void InitializeResults()
        {
        }

        /// <summary>
        /// Loads the saved plays, which give the personal best and the failed-point marks.
        /// </summary>
        internal static void InitializeHistory()
        {
            RecordStore.Load();
        }

        internal static void Shutdown()
        {
            _harmony?.UnpatchSelf();
            _harmony = null;
        }
    }
}
