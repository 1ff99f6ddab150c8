/*
 * Room request that names one member by LUID to kick. Init stores the id, Serialize writes it as a
 * UInt32 and Deserialize reads it back, so the payload is that one value.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomKick : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomKick);
            }
        }

        [JsonProperty]
        internal uint LUID;

        public CMsgRoomKick()
        {
            // Zero is the id this packet carries when Init is never called.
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
