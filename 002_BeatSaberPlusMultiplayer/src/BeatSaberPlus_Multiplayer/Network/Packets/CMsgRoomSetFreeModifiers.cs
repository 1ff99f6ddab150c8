/*
 * Client setting for the room's free-modifiers flag. Init copies the given state, and the payload
 * is the single bool, written with PutBool and read with GetBool.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomSetFreeModifiers : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomSetFreeModifiers);
            }
        }

        [JsonProperty]
        internal bool FreeModifiers;

        public CMsgRoomSetFreeModifiers()
        {
            // Both new() and a default instance give false.
            FreeModifiers       = false;
        }

        internal void Init(bool p_State)
        {
            FreeModifiers       = p_State;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutBool(FreeModifiers);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            FreeModifiers       = p_Reader.GetBool();
        }
    }
}
