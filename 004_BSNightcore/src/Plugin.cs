/*
 * Registers a BSIPA plugin that, on start, uses Harmony to rewrite the IL of
 * GameplayCoreInstaller.InstallBindings. The transpiler finds the first place where a field of
 * this is loaded and then 1f is divided by a local. It turns that division into a plain 1f.
 */
using IPA;
using IPA.Config;
using IPA.Config.Stores;
using IPA.Loader;
using IPA.Logging;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using HarmonyLib;
using System.Reflection.Emit;
using System.Reflection;

namespace BSNightcore
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class Plugin
    {
        internal static Plugin Instance { get; private set; }
        internal static Logger Log { get; private set; }

        [Init]
        public Plugin(Logger logger)
        {
            Instance = this;
            Log = logger;
        }

        [OnStart]
        public void OnApplicationStart()
        {
            NightcorePatch.Init();
        }

        [OnExit]
        public void OnApplicationQuit()
        {
        }
    }
}

public static class NightcorePatch
{
    private static Harmony harmony;

    public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> src)
    {
        List<CodeInstruction> codes = new List<CodeInstruction>(src);
        for (int i = 0; i < codes.Count; i++)
        {
            #region Nightcore Speed
            // Matches "this.field, 1f, local, div", where 1 is divided by a local. The operand
            // check on codes[i + 2] keeps other Ldc_R4 constants from matching.
            if (codes[i].opcode == OpCodes.Ldarg_0 && codes[i + 1].opcode == OpCodes.Ldfld && codes[i + 2].opcode == OpCodes.Ldc_R4 && (float)codes[i + 2].operand == 1 && codes[i + 3].opcode == OpCodes.Ldloc_S && codes[i + 4].opcode == OpCodes.Div)
            {
                // Changing opcodes to Nop instead of removing entries keeps the list length and
                // any labels on them. It also leaves 1f on the stack where the quotient 1/local
                // was.
                codes[i + 3].opcode = OpCodes.Nop;
                codes[i + 4].opcode = OpCodes.Nop;
                // Only the first match is changed.
                break;
            }

            #endregion
        }
        return codes;
    }

    public static void Init()
    {
        harmony = new Harmony("com.ralbelio.nightcore");
        // No prefix or postfix is passed; the fourth argument installs the transpiler.
        harmony.Patch(
            typeof(GameplayCoreInstaller).GetMethod("InstallBindings"),
            null,
            null,
            new HarmonyMethod(typeof(NightcorePatch).GetMethod("Transpiler"))
        );
    }
}
