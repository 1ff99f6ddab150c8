/*
 * Room request that names one member by LUID to become host. Init stores the id, Serialize writes
 * it as a UInt32 and Deserialize reads it back, so the payload is that single value.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomMakeHost : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomMakeHost);
            }
        }

        [JsonProperty]
        internal uint LUID;

        public CMsgRoomMakeHost()
        {
            // Zero is the id sent when no Init call follows.
            LUID = 0;
        }

        internal void Init(uint p_LUID)
        {
            LUID = p_LUID;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            LUID = p_Reader.GetUInt32();
        }
    }
}
