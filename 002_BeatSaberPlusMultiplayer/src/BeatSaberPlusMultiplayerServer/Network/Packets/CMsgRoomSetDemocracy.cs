/*
 * Client packet that carries one Democracy flag for a room. Serialize writes it as a single bool
 * and Deserialize reads it back, so the flag must stay the only field on the wire.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    struct CMsgRoomSetDemocracy : INetSerializable
    {
        [JsonProperty] internal bool Democracy;

        /// <summary>
        /// Starts the flag at false, so an instance filled by Deserialize begins from a known
        /// cleared value.
        /// </summary>
        public CMsgRoomSetDemocracy()
        {
            this.Democracy = false;
        }

        internal CMsgRoomSetDemocracy(bool p_State)
        {
            this.Democracy = p_State;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.Democracy);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.Democracy = p_Reader.GetBool();
        }
    }
}
