/*
 * Notice that a room player has the map ready. It carries no fields, so the payload is empty and
 * _OPCODE alone tells it apart.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerMapReady : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerMapReady);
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
