/*
 * Applies every Harmony patch in this assembly when the plugin is constructed, and removes them
 * when it is disabled. The one patch changes the value returned by the DateTime.Now getter, so
 * that a result on April 1 or April 22 becomes the following day.
 */
using HarmonyLib;
using IPA;
using IPA.Config;
using IPA.Config.Stores;
using IPALogger = IPA.Logging.Logger;
using System;
using System.Reflection;
using Unfunny.HarmonyPatches;

namespace Unfunny
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class Plugin
	{
        internal const string HARMONYID = "com.github.ExampleAuthor.Unfunny";
        internal static Harmony HarmonyInstance { get; private set; } = new Harmony(HARMONYID);
        internal static IPALogger Log { get; private set; }

        [Init]
        public Plugin(IPALogger logger)
        {
            Log = logger;
            HarmonyInstance.PatchAll(Assembly.GetExecutingAssembly());
        }

        [OnEnable]
        public void OnEnable()
        {

        }

        [OnDisable]
        public void OnDisable()
        {
            // UnpatchSelf removes only the patches registered under HARMONYID.
            HarmonyInstance.UnpatchSelf();
        }
    }
}
namespace Unfunny.HarmonyPatches
{
    [HarmonyPatch(typeof(DateTime), nameof(DateTime.Now), MethodType.Getter)]
    class DateTimeNow
    {
        /// <summary>
        /// Harmony runs this after the original getter and passes the return value by ref, so
        /// assigning __result changes what the caller gets.
        /// </summary>
        private static void Postfix(ref DateTime __result)
        {
            int month = __result.Month;
            int day = __result.Day;

            if ((month == 4 && day == 1) || (month == 4 && day == 22))
            {
                // For example, April 22 at 10:30 becomes April 23 at 10:30, with the time of day
                // kept.
                __result = __result.AddDays(1);
            }
        }
    }
}
