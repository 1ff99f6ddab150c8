/*
 * Quick-play request sent from the menu with no fields. Both serialize methods are empty, so the
 * payload is empty and only the _OPCODE value identifies the message.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgMenuQuickPlayRequest : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgMenuQuickPlayRequest);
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
