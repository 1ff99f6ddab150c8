/*
 * Applies and removes the Harmony patches defined in the executing assembly, with IsPatched making
 * repeated calls do nothing. ApplyPatches creates one Harmony instance on first use and reuses it.
 * RemovePatches needs that instance and does nothing until an apply has succeeded.
 */
using System;
using System.Reflection;
using HarmonyLib;
using CalroLin;

namespace CalroLin
{
    internal static class HarmonyPatcher
    {
        internal static bool IsPatched { get; private set; }

        internal static void ApplyPatches()
        {
            if (IsPatched) return;

            try
            {
                Logger.Debug("Applying Harmony patches");
                harmony = harmony ?? new Harmony(harmonyId);
                harmony.PatchAll(Assembly.GetExecutingAssembly());
                // This is set only after PatchAll returns, so a failed apply leaves IsPatched
                // false and a later call retries.
                IsPatched = true;
            }
            catch (Exception e)
            {
                Logger.Critical("Error applying Harmony patches: " + e.Message);
                Logger.Critical(e);
            }
        }

        internal static void RemovePatches()
        {
            if (!IsPatched || harmony is null) return;

            try
            {
                Logger.Debug("Removing Harmony patches");
                harmony.UnpatchSelf();
                IsPatched = false;
            }
            catch (Exception e)
            {
                Logger.Critical("Error removing Harmony patches: " + e.Message);
                Logger.Critical(e);
            }
        }

        private static Harmony harmony;
        private static readonly string harmonyId = "com.example.soundmod." + Plugin.name;
    }
}
