/*
 * Client toggle for a player's ready state. Init sets Ready, and the payload is that one bool,
 * written with PutBool and read with GetBool.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerSetReady : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerSetReady);
            }
        }

        [JsonProperty]
        internal bool Ready;

        public CMsgRoomPlayerSetReady()
        {
            // new() starts the player as not ready; a default instance has the same false value.
            Ready               = false;
        }

        internal void Init(bool p_Ready)
        {
            Ready               = p_Ready;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutBool(Ready);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Ready               = p_Reader.GetBool();
        }
    }
}
