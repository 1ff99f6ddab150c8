/*
 * Keeps CustomNotes objects lighter through two reflection-based Harmony hooks that Patcher
 * applies by hand, since neither class has a HarmonyPatch attribute. After a CustomNote is
 * constructed, its AssetBundle is unloaded with false, so the bundle is released but assets
 * already loaded from it stay alive. If the CustomNotes type or a property is missing, the
 * null-conditional chains make each hook do nothing.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Parser;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using HarmonyLib;
using System;
using UnityEngine;

#pragma warning disable IDE1006

namespace RalnoTor.HarmonyPatches
{
    internal static class CustomNoteConstructor
    {
          private static void Postfix(object __instance)
        {
            ((AssetBundle)Type.GetType("CustomNotes.Data.CustomNote,CustomNotes")?.GetProperty("AssetBundle")?.GetValue(__instance))?.Unload(false);
        }
    }
    internal static class CustomNoteDestructor
    {
        private static void Prefix(object __instance)
        {
            // Before CustomNote.Destroy runs, the parent object of NoteLeft is destroyed, which
            // takes its child note objects with it.
            UnityEngine.Object.Destroy(((GameObject)Type.GetType("CustomNotes.Data.CustomNote,CustomNotes")?.GetProperty("NoteLeft")?.GetValue(__instance))?.transform.parent?.gameObject);
        }
    }
}
