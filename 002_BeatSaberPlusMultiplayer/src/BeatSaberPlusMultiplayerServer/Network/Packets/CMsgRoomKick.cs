/*
 * Names the player to remove from a room by the uint LUID, sent as four bytes; the parameterless
 * constructor sets it to 0.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomKick : INetSerializable
    {
        [JsonProperty]
        internal uint LUID;

        public CMsgRoomKick()
        {
            LUID = 0;
        }

        internal CMsgRoomKick( uint p_LUID )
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
