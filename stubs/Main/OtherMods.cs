// Stand-in for the note tweaker mod's overrides, which the multiplayer mod calls: a soft dependency, called
// only when that plug-in is present (it is not here).
using UnityEngine;

namespace BeatSaberPlus_NoteTweaker.Patches
{
    public static class PGameNoteController
    {
        public static void SetTemp(bool enabled, float scale) { }
    }

    public static class PBurstSliderGameNoteController
    {
        public static void SetTemp(bool enabled, float scale) { }
    }

    public static class PBombNoteController
    {
        public static void SetTemp(bool enabled, float scale) { }
    }

    public static class PColorNoteVisuals
    {
        public static void SetBlockColorOverride(bool enabled, Color left, Color right) { }
    }
}
