/*
 * Server message carrying the room's current modifiers. Serialize and Deserialize pass the
 * Modifiers field by ref to the writer and reader. Unlike the client-side set message, it has no
 * Init, so the field is assigned directly.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct SMsgRoomModifiers : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.SMsgRoomModifiers);
            }
        }

        [JsonProperty]
        internal Modifiers Modifiers;

        public SMsgRoomModifiers()
        {
            Modifiers = new Modifiers();
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(ref Modifiers);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            p_Reader.Get(ref Modifiers);
        }
    }
}
