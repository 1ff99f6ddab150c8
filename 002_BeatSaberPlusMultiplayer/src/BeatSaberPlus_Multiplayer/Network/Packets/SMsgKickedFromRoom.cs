/*
 * Server notice that the client was removed from its room, with a reason string. Serialize writes
 * Reason and Deserialize reads it back; new() starts it empty, while default leaves it null.
 */
using System.Text;
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct SMsgKickedFromRoom : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.SMsgKickedFromRoom);
            }
        }

        [JsonProperty]
        internal string Reason;

        public SMsgKickedFromRoom()
        {
            Reason = string.Empty;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(Reason);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Reason = p_Reader.GetString();
        }
    }
}
