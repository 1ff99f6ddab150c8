/*
 * Request to stop the level in progress. It carries no fields, so the payload is empty and _OPCODE
 * alone tells it apart.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomStopLevel : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomStopLevel);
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
