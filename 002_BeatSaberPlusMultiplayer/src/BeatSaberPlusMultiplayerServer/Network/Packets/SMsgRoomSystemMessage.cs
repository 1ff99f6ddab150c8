/*
 * Server packet that carries a single SystemMessage string for the room. It is written and read as
 * one string.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomSystemMessage : INetSerializable
    {
        [JsonProperty] internal string SystemMessage;

        /// <summary>
        /// SystemMessage starts empty rather than null.
        /// </summary>
        public SMsgRoomSystemMessage()
        {
            this.SystemMessage = string.Empty;
        }

        /// <summary>
        /// Stores the message text exactly as passed, with no trimming or checks.
        /// </summary>
        internal SMsgRoomSystemMessage(string p_SystemMessage)
        {
            this.SystemMessage = p_SystemMessage;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.SystemMessage);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.SystemMessage = p_Reader.GetString();
        }
    }
}
