/*
 * Notice that a room player's map download failed. It has no fields and both serialize methods are
 * empty, so only _OPCODE identifies it.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerMapDownloadError : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerMapDownloadError);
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
