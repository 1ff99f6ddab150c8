/*
 * Shapes the JSON sent to overlay clients. An Event carries a _type string and its parts, and null
 * parts are left out of the output, so a client sees only what was filled in. The Feed methods set
 * _type: FeedEvent picks it from the first non-null part in a fixed order.
 */
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BeatSaberPlus_Multiplayer.Models.OverlayIntegration
{
    /// <summary>
    /// One message to the overlay clients: its type, and the part that the type names. Pooled:
    /// each Feed sets the type from what is filled in.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class Event
    {
        [JsonProperty] internal string _type;
        /// <summary>
        /// Written as the enum's name rather than its number; as a value type it is never null, so
        /// it appears in every message.
        /// </summary>
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))] internal ERoomState RoomState;
        [JsonProperty] internal PlayerJoinedEvent PlayerJoined;
        [JsonProperty] internal PlayerUpdatedEvent PlayerUpdated;
        [JsonProperty] internal PlayerLeavedEvent PlayerLeaved;
        [JsonProperty] internal ScoreEvent Score;

        internal void FeedRoomJoinedEvent() => _type = "roomJoined";

        internal void FeedRoomLeavedEvent() => _type = "roomLeaved";

        internal void FeedEvent()
        {
            // When several parts are set, the earliest in this order wins. With none set the type
            // is roomState; for example, a pooled Event with only RoomState changed becomes
            // roomState.
            _type = PlayerJoined != null ? "playerJoined"
                  : PlayerUpdated != null ? "playerUpdated"
                  : PlayerLeaved != null ? "playerLeaved"
                  : Score != null ? "score"
                  : "roomState";
        }
    }

    internal class PlayerJoinedEvent
    {
        [JsonProperty] internal uint LUID;
        [JsonProperty] internal string UserID;
        [JsonProperty] internal string UserName;
        [JsonProperty] internal bool Spectating;
    }

    internal class PlayerUpdatedEvent
    {
        [JsonProperty] internal uint LUID;
        [JsonProperty] internal bool Spectating;
    }

    internal class PlayerLeavedEvent
    {
        [JsonProperty] internal uint LUID;
    }

    internal class ScoreEvent
    {
        [JsonProperty] internal uint LUID;
        [JsonProperty] internal uint Score;
        [JsonProperty] internal float Accuracy;
        [JsonProperty] internal ushort Combo;
        [JsonProperty] internal ushort MissCount;
        [JsonProperty] internal bool Failed;
        [JsonProperty] internal bool Deleted;
        [JsonProperty] internal bool Spectating;
    }
}
