/*
 * Tells the room whether the player wants to spectate, as one bool that is the whole payload; the
 * parameterless constructor starts with spectating off.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerSetSpectate : INetSerializable
    {
        [JsonProperty]
        internal bool Spectate;

        public CMsgRoomPlayerSetSpectate()
        {
            Spectate = false;
        }

        internal CMsgRoomPlayerSetSpectate( bool p_Spectate )
        {
            Spectate = p_Spectate;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( Spectate );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            Spectate = p_Reader.GetBool( );
        }
    }
}
