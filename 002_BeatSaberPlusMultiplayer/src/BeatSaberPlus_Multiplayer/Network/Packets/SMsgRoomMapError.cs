/*
 * Server notice of a room map error. It carries no fields, so the payload is empty and only
 * _OPCODE identifies it.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct SMsgRoomMapError : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.SMsgRoomMapError);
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
