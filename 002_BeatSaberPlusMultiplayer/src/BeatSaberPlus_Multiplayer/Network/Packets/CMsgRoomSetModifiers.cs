/*
 * Carries a Modifiers value to apply to the room. Init stores the caller's value, and Serialize
 * and Deserialize pass the field by ref to the writer's Put and the reader's Get.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomSetModifiers : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomSetModifiers);
            }
        }

        [JsonProperty]
        internal Modifiers Modifiers;

        public CMsgRoomSetModifiers()
        {
            // new() gives Get a constructed Modifiers to fill; a default instance skips this and
            // holds the type's default instead.
            Modifiers           = new Modifiers();
        }

        internal void Init(Modifiers p_Modifiers)
        {
            Modifiers           = p_Modifiers;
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
