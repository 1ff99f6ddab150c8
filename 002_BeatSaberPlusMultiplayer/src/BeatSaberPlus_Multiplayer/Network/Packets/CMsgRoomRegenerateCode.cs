/*
 * Request for a new room code. It carries no fields, so the payload is empty and only _OPCODE
 * identifies it.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomRegenerateCode : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomRegenerateCode);
            }
        }

        public void Serialize(BinaryWritter p_Writer)
        {

        }

        public void Deserialize(BinaryReader p_Reader)
        {

        }
    }
}
