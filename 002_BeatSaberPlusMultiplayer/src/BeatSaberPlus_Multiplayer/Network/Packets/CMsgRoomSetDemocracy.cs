/*
 * Client setting for the room's democracy flag. Init copies the given state into Democracy, and
 * the payload is that one bool, written and read in the same place.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomSetDemocracy : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomSetDemocracy);
            }
        }

        [JsonProperty]
        internal bool Democracy;

        public CMsgRoomSetDemocracy()
        {
            // Both new() and a default instance give false.
            Democracy             = false;
        }

        internal void Init(bool p_State)
        {
            Democracy               = p_State;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutBool(Democracy);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Democracy               = p_Reader.GetBool();
        }
    }
}
