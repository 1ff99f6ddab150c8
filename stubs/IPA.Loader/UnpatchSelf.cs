// Stand-in for the one member of the Harmony that the mod loader ships (HarmonyX) that the mods call and that
// Lib.Harmony 2.4.3 lacks: UnpatchSelf removes the patches made under this instance's id, and no others.
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
