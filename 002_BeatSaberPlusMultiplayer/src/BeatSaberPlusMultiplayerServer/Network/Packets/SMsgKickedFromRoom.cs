/*
 * Server packet that tells a player they were removed from a room and carries the Reason text.
 * That text is written and read as a single string.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgKickedFromRoom : INetSerializable
    {
        [JsonProperty]  internal string Reason;

        /// <summary>
        /// Starts Reason as empty rather than null, so a default packet still holds a string value.
        /// </summary>
        public SMsgKickedFromRoom()
        {
            this.Reason = string.Empty;
        }

        internal SMsgKickedFromRoom(string p_Reason)
        {
            this.Reason = p_Reason;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.Reason);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.Reason = p_Reader.GetString();
        }
    }
}
