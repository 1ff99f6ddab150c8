/*
 * Names by LUID the player to become room host; Serialize and Deserialize handle only that one
 * uint field, so the payload is four bytes.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomMakeHost : INetSerializable
    {
        [JsonProperty]
        internal uint LUID;

        public CMsgRoomMakeHost()
        {
            LUID = 0;
        }

        internal CMsgRoomMakeHost( uint p_LUID )
        {
            LUID = p_LUID;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( LUID );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            LUID = p_Reader.GetUInt( );
        }
    }
}
