/*
 * Holds shared tuning values as mutable static fields rather than constants, so other code can
 * change them at runtime; StreamSyncLatency, for one, is overwritten by the stream sync chat
 * command in Multiplayer.
 */
using UnityEngine;

namespace BeatSaberPlus_Multiplayer
{
    /// <summary>
    /// Constants
    /// </summary>
    internal static class Constants
    {
        internal static string  LoadBalancerEndpoint                = "https://multiplayer-balancer.example";
        internal static int     TickRate                            = 40;
        internal static int     LocalPlayerIKRate                   = 15;
        internal static int     RankIndicatorRate                   = 2;
        internal static int     ScoreBoardRate                      = 2;
        internal static Vector3 ScreenSystemPosition_Small          = new Vector3(0f, 0.15f, 0.25f);
        internal static Vector3 ScreenSystemScale_Small             = Vector3.one * 0.85f;
        /// <summary>
        /// Both latency values start at zero. The stream sync value is stored exactly as the chat
        /// command parsed it, and that command reports it in milliseconds.
        /// </summary>
        internal static long    CurrentPeerLatency                  = 0;
        internal static long    StreamSyncLatency                   = 0;
    }
}
