/*
 * Owns the one Harmony instance and applies and removes this plugin's patches. Patch applies every
 * attribute-marked patch class in this assembly. PatchCustomNotesMod hooks the CustomNotes mod by
 * reflection, and only if that mod is loaded. Each call creates the shared Harmony lazily, so the
 * two calls may come in either order. Each flag is set only on success, so a failed or skipped
 * call can be retried. Unpatch clears both groups at once.
 */
using HarmonyLib;
using System;
using System.Reflection;

namespace RalnoTor.HarmonyPatches
{
    internal static class Patcher
    {
        /// <summary>
        /// The same id must be used for patching and for UnpatchSelf, which removes only the
        /// patches registered under it.
        /// </summary>
        internal static readonly string harmonyId = "com.github.dralator." + Plugin.Name;

        internal static Harmony harmony;
        internal static bool isPatched { get; private set; }
        internal static bool isCustomNotePatched { get; private set; }

        internal static void PatchCustomNotesMod()
        {
            if (isCustomNotePatched == false)
            {
                if (harmony == null)
                {
                    harmony = new Harmony(harmonyId);
                }

                try
                {
                    Type customNoteType = Type.GetType("CustomNotes.Data.CustomNote,CustomNotes");
                    // Type.GetType returns null when the CustomNotes assembly is not loaded;
                    // nothing is patched then, and isCustomNotePatched stays false, so a later
                    // call can try again.
                    if (customNoteType != null)
                    {
                        Plugin.Log("CustomNotes mod found");
                        // Targets the CustomNote constructor that takes a single string; the
                        // postfix receives the new instance as __instance.
                        var originalCustomNoteConstructor = customNoteType.GetConstructor(new[] { typeof(string) });
                        var postfixCustomNoteConstructor = typeof(CustomNoteConstructor).GetMethod("Postfix", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod);
                        harmony.Patch(originalCustomNoteConstructor, postfix: new HarmonyMethod(postfixCustomNoteConstructor));

                        var originalCustomNoteDestructor = customNoteType.GetMethod("Destroy");
                        var prefixCustomNoteDestructor = typeof(CustomNoteDestructor).GetMethod("Prefix", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod);
                        harmony.Patch(originalCustomNoteDestructor, prefix: new HarmonyMethod(prefixCustomNoteDestructor));

                        // Set only after both the constructor and Destroy hooks are in place.
                        isCustomNotePatched = true;
                        Plugin.Log("CustomNote patched");
                    }
                }
                catch (Exception e1)
                {
                    Plugin.Log("Error applying Harmony patches: " + e1.Message);
                    Plugin.Log(e1);

                }
            }
        }

        internal static void Patch()
        {
            if (isPatched == false)
            {
                if (harmony == null)
                {
                    harmony = new Harmony(harmonyId);
                }

                try
                {
                    Plugin.Log("Applying Harmony patches");
                    // This picks up only classes marked with HarmonyPatch, so
                    // CustomNoteConstructor and CustomNoteDestructor are left to
                    // PatchCustomNotesMod.
                    harmony.PatchAll(Assembly.GetExecutingAssembly());
                    isPatched = true;
                }
                catch (Exception e1)
                {
                    Plugin.Log("Error applying Harmony patches: " + e1.Message);
                    Plugin.Log(e1);
                }
            }
        }

        internal static void Unpatch()
        {
            // This does nothing unless Patch or PatchCustomNotesMod has succeeded.
            if (harmony != null && (isPatched || isCustomNotePatched))
            {
                try
                {
                    Plugin.Log("Removing Harmony patches");
                    // Removes both the attribute patches and the CustomNotes hooks, because all
                    // were registered under harmonyId; this is why both flags are reset together.
                    harmony.UnpatchSelf();
                    isPatched = false;
                    isCustomNotePatched = false;
                }
                catch (Exception e1)
                {
                    Plugin.Log("Error removing Harmony patches: " + e1.Message);
                    Plugin.Log(e1);
                }
            }
        }
    }
}
