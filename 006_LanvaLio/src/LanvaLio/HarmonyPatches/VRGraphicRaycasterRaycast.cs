using HarmonyLib;
using UnityEngine;
using PelviVik;

namespace LanvaLio.HarmonyPatches
{
    [HarmonyPatch(typeof(VRUIControls.VRGraphicRaycaster), nameof(VRUIControls.VRGraphicRaycaster.Raycast))]
    internal class VRGraphicRaycasterRaycast : VRUIControls.VRGraphicRaycaster
    {
        /// <summary>
        /// While the rewinder is active, these layers are removed from the blocking mask so
        /// gameplay objects do not stop UI pointer raycasts; the postfix puts the mask back.
        /// </summary>
        private static void Prefix(ref LayerMask ____blockingMask, out LayerMask __state)
        {
            __state = ____blockingMask;
            if (MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive)
            {
                ____blockingMask &= ~(1 << Layers.Note);
                ____blockingMask &= ~(1 << Layers.NoteDebris);
                ____blockingMask &= ~(1 << Layers.Obstacle);
                ____blockingMask &= ~(1 << Layers.Saber);
                ____blockingMask &= ~(1 << 29);
                ____blockingMask &= ~(1 << 30);
            }
        }

        private static void Postfix(ref LayerMask ____blockingMask, LayerMask __state) => ____blockingMask = __state;
    }
}
