/*
 * While the rewinder is active, gives a cut note and its NoteCutInfo the same fresh copy of the
 * note's NoteData before BeatmapObjectManager handles the cut. The rest of the cut handling then
 * works on that copy.
 */
using HarmonyLib;
using PelviVik;
using IPA.Utilities;

namespace LanvaLio.HarmonyPatches
{
    [HarmonyPatch(typeof(BeatmapObjectManager), nameof(BeatmapObjectManager.HandleNoteControllerNoteWasCut))]
    internal class BeatmapObjectManagerHandleNoteControllerNoteWasCut
    {
        private static void Prefix(BeatmapObjectManager __instance, NoteController noteController, ref NoteCutInfo noteCutInfo)
        {
            if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive)
            {
                NoteData noteData = noteController.noteData.CopyWith();
                // Private fields are written through FieldAccessor; the ref parameters let the
                // writes reach the caller's values.
                _noteController_noteData(ref noteController) = noteData;
                _noteCutInfo_noteData(ref noteCutInfo) = noteData;
            }
        }

        private static FieldAccessor<NoteController, NoteData>.Accessor _noteController_noteData =
            FieldAccessor<NoteController, NoteData>.GetAccessor("_noteData");

        private static FieldAccessor<NoteCutInfo, NoteData>.Accessor _noteCutInfo_noteData =
            FieldAccessor<NoteCutInfo, NoteData>.GetAccessor("noteData");
    }
}
