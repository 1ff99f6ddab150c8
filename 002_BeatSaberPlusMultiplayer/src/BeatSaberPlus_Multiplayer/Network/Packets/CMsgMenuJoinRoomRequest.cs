/*
 * Client request to join a room by its code. Init stores the code, Serialize writes it as one
 * string and Deserialize reads it back, so the whole payload is that single string.
 */
using System.Text;
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgMenuJoinRoomRequest : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgMenuJoinRoomRequest);
            }
        }

        [JsonProperty]
        internal string Code;

        public CMsgMenuJoinRoomRequest()
        {
            // Only a new() call runs this; a default instance skips it and leaves Code null rather
            // than empty.
            Code                = string.Empty;
        }

        internal void Init(string p_Code)
        {
            Code                = p_Code;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(Code);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Code                = p_Reader.GetString();
        }
    }
}
