using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Models.LoadBalancer
{
    /// <summary>
    /// The load balancer's answer to a room search.
    /// </summary>
    public class FindRoomReply
    {
        [JsonProperty] public bool error;
        [JsonProperty] public Room[] rooms;
    }

    /// <summary>
    /// A public room as the load balancer lists it.
    /// </summary>
    public class Room
    {
        [JsonProperty] public string code;
        [JsonProperty] public string name;
        [JsonProperty] public int players;
        [JsonProperty] public int maxPlayers;
    }
}
