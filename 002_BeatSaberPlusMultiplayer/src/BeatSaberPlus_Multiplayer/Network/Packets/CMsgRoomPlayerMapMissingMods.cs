/*
 * Notice that a room player lacks mods the map needs. It carries no fields, so the payload is
 * empty and _OPCODE alone tells it apart.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerMapMissingMods : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerMapMissingMods);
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
