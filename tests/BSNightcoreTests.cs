/*
 * Tests a mod that makes a faster song sound higher. The first test plays a level at speed 1.2
 * through the host and reads the logged pitch. It then removes the mod's Harmony patches and
 * checks that the pitch falls back to 1.00. The second test hands the mod's transpiler hand-built
 * IL and checks which instructions come back as Nop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using Xunit;

public class BSNightcoreTests
{
    private const string FasterLevel = "{ \"songLength\": 2, \"songSpeed\": 1.2, \"notes\": [ { \"time\": 1, \"player\": \"goodCut\" } ] }";

    [Fact]
    public void AFasterSongIsHeardAtAHigherPitch()
    {
        using HostRun host = new HostRun();
        // The level must still clear, and the logged pitch must equal the song speed while the
        // mod's patches are on.
        Assert.Equal(LevelCompletionResults.LevelEndStateType.Cleared, host.Play(FasterLevel).levelEndStateType);
        Assert.Contains("plays at song speed 1.20, heard at pitch 1.20", host.Output);

        // Unpatching by the mod's own Harmony ID takes out only its patches, so the second play
        // shows the pitch without the mod.
        new Harmony("com.ralbelio.nightcore").UnpatchAll("com.ralbelio.nightcore");
        host.Play(FasterLevel);
        Assert.Contains("plays at song speed 1.20, heard at pitch 1.00", host.Output);
    }

    [Fact]
    public void OnlyTheFirstDivisionOfOneByALocalIsRemoved()
    {
        var field = AccessTools.Field(typeof(GameplayCoreInstaller), "_audioManager");
        List<CodeInstruction> Division(float dividend) => new List<CodeInstruction>
        {
            new CodeInstruction(OpCodes.Ldarg_0), new CodeInstruction(OpCodes.Ldfld, field), new CodeInstruction(OpCodes.Ldc_R4, dividend),
            new CodeInstruction(OpCodes.Ldloc_S, (byte)4), new CodeInstruction(OpCodes.Div)
        };
        // Three divisions of a constant by local 4, five instructions each, at indexes 0–4 (2f),
        // 5–9 (1f) and 10–14 (1f), then ret. The checks read fixed indexes, so the transpiler has
        // to keep the instruction count: the second division's ldloc and div (8, 9) become Nop,
        // and the first (3, 4) and third (13, 14) stay.
        List<CodeInstruction> code = Division(2f).Concat(Division(1f)).Concat(Division(1f)).Append(new CodeInstruction(OpCodes.Ret)).ToList();

        OpCode[] result = NightcorePatch.Transpiler(code).Select(c => c.opcode).ToArray();

        Assert.Equal(new[] { OpCodes.Ldloc_S, OpCodes.Div, OpCodes.Nop, OpCodes.Nop, OpCodes.Ldloc_S, OpCodes.Div },
            new[] { result[3], result[4], result[8], result[9], result[13], result[14] });
    }
}
