// Stand-ins for two other mods the multiplayer mod calls: BS_Utils' score submission switch, which holds the
// mods keeping submission off, and the note tweaker's overrides, a soft dependency called only when that
// plug-in is present (it is not here).
using System.Collections.Generic;
using UnityEngine;

namespace BS_Utils.Gameplay
{
    public static class ScoreSubmission
    {
        private static readonly HashSet<string> _prolongedDisablers = new HashSet<string>();

        /// <summary>Scores are not submitted while any mod keeps submission disabled.</summary>
        public static bool Disabled => _prolongedDisablers.Count > 0;

        public static void ProlongedDisableSubmission(string mod) => _prolongedDisablers.Add(mod);

        public static void RemoveProlongedDisable(string mod) => _prolongedDisablers.Remove(mod);
    }
}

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
