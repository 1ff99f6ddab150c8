/*
 * Replaces BeatmapCallbacksController.ManualUpdate while the rewinder is active so song time can
 * move backward as well as forward. On a forward step, each callbacks group walks the shared
 * beatmap item list from its last processed node and fires callbacks for items now due. Then, in
 * either direction, each group walks back from its last processed node over events not yet due,
 * replays the previous event of the same type (or a default) to undo them, and moves
 * lastProcessedNode back with it. The controller's private fields are written through refs, so the
 * game's own bookkeeping stays in step.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using Reflection = PelviVik.Reflection;
using IPA.Utilities;
using PelviVik;

namespace LanvaLio.HarmonyPatches
{
    [HarmonyPatch(typeof(BeatmapCallbacksController), "ManualUpdate")]
    internal class BeatmapCallbacksControllerManualUpdate
    {
        private static bool Prefix(
                BeatmapCallbacksController __instance,
                float songTime,
                ref float ____prevSongTime,
                ref float ____songTime,
                ref bool ____processingCallbacks,
                Dictionary<float, CallbacksInTime> ____callbacksInTimes,
                IReadonlyBeatmapData ____beatmapData,
                float ____startFilterTime)
        {
            // Returning true lets the game's own ManualUpdate run unchanged.
            if (!MonoBehaviourSingleton<RewinderManager>.instance.IsRewinderActive) return true;

            // A repeat of the same time fires and undoes nothing; a step backward goes on to the
            // undo pass.
            if (songTime == ____prevSongTime) return false;

            ____songTime = songTime;
            ____processingCallbacks = true;
            if (songTime > ____prevSongTime)
            {
                foreach (KeyValuePair<float, CallbacksInTime> pair in ____callbacksInTimes)
                {
                    CallbacksInTime callbacksInTime = pair.Value;
                    // After the last item there is nothing more to hand over; only no item processed yet starts at the first.
                    for (LinkedListNode<BeatmapDataItem> linkedListNode = callbacksInTime.lastProcessedNode != null ? callbacksInTime.lastProcessedNode.Next :
                                                                          ____beatmapData.allBeatmapDataItems.First;
                         linkedListNode != null; linkedListNode = linkedListNode.Next)
                    {
                        BeatmapDataItem value = linkedListNode.Value;
                        // An item is due once its time minus aheadTime reaches songTime; with
                        // aheadTime 0.5 and songTime 10, an item at 10.3 fires (9.8) and one at
                        // 10.6 stops the walk.
                        if (value.time - callbacksInTime.aheadTime > songTime) break;

                        // && binds tighter than ||, so events always fire while objects fire only
                        // at or after startFilterTime.
                        if (value.type == BeatmapDataItem.BeatmapDataItemType.BeatmapEvent ||
                            value.type == BeatmapDataItem.BeatmapDataItemType.BeatmapObject &&
                            value.time >= ____startFilterTime)
                        {
                            callbacksInTime.CallCallbacks(value);
                        }
                        // Advances even for filtered items, so they are not visited again.
                        callbacksInTime.lastProcessedNode = linkedListNode;
                    }
                }
            }

            foreach (KeyValuePair<float, CallbacksInTime> pair in ____callbacksInTimes)
            {
                CallbacksInTime callbacksInTime = pair.Value;
                LinkedListNode<BeatmapDataItem> linkedListNode = callbacksInTime.lastProcessedNode;
                while (linkedListNode != null)
                {
                    BeatmapDataItem value = linkedListNode.Value;
                    // Stops at the first item already due or at any non-event; objects are never
                    // undone and they end the walk.
                    if (value.time - callbacksInTime.aheadTime <= songTime ||
                        value.type != BeatmapDataItem.BeatmapDataItemType.BeatmapEvent)
                    {
                        break;
                    }

                    BeatmapEventData beatmapEventData = (BeatmapEventData)value;
                    if (beatmapEventData.previousSameTypeEventData != null)
                    {
                        // Replaying the previous event of the same type restores the state from
                        // before the undone event.
                        callbacksInTime.CallCallbacks(beatmapEventData.previousSameTypeEventData);
                    }
                    else
                    {
                        BeatmapEventData @default = beatmapEventData.GetDefault(beatmapEventData);
                        if (@default != null) callbacksInTime.CallCallbacks(@default);
                    }
                    linkedListNode = linkedListNode.Previous;
                    // Becomes null after the first item is undone, so the next forward pass starts
                    // again from First; going from 12 to 8 with aheadTime 0 undoes events at 11
                    // and 10 and stops at one at 7.
                    callbacksInTime.lastProcessedNode = linkedListNode;
                }
            }
            // Stored so the next call can tell forward from backward.
            ____prevSongTime = songTime;
            ____processingCallbacks = false;
            return false;
        }
    }
}
