/*
 * Client toggle for whether a player spectates. Init sets Spectate, and the payload is that one
 * bool, written with PutBool and read with GetBool.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerSetSpectate : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerSetSpectate);
            }
        }

        [JsonProperty]
        internal bool Spectate;

        public CMsgRoomPlayerSetSpectate()
        {
            // Both new() and a default instance give false.
            Spectate               = false;
        }

        internal void Init(bool p_Spectate)
        {
            Spectate                = p_Spectate;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutBool(Spectate);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Spectate                = p_Reader.GetBool();
        }
    }
}
