/*
 * Asks for a new room of a given type; the type travels as a single byte, so ERoomType values must
 * fit in 0 to 255 to survive the round trip.
 */
using BeatSaberPlusMultiplayerServer.Network.Types;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgMenuCreateRoomRequest : INetSerializable
    {
        [JsonProperty]
        internal ERoomType RoomType;

        public CMsgMenuCreateRoomRequest()
        {
            RoomType = ERoomType.Normal;
        }

        internal CMsgMenuCreateRoomRequest( ERoomType p_RoomType )
        {
            RoomType = p_RoomType;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( ( byte )RoomType );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            RoomType = ( ERoomType )p_Reader.GetByte( );
        }
    }
}
