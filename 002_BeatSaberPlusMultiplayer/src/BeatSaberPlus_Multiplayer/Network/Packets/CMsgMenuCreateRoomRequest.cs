/*
 * Holds a menu request to create a room of a given type, which goes on the wire as a single byte;
 * a new instance is ERoomType.Normal until Init sets another type.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    internal struct CMsgMenuCreateRoomRequest : IPacket
    {
        [JsonProperty] internal ERoomType RoomType;

        public EOpcode _OPCODE => EOpcode.CMsgMenuCreateRoomRequest;

        public CMsgMenuCreateRoomRequest()
        {
            RoomType = ERoomType.Normal;
        }

        internal void Init(ERoomType p_RoomType)
        {
            RoomType = p_RoomType;
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.PutUInt8((byte)RoomType);
        }

        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            // Reads back the one byte Serialize wrote and casts it to ERoomType.
            RoomType = (ERoomType)p_Reader.GetUInt8();
        }
    }
}
