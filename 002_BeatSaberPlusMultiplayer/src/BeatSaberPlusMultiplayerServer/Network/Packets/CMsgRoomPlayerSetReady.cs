/*
 * Tells the room whether the player is ready, as one bool that is the only field written and read;
 * the parameterless constructor starts as not ready.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerSetReady : INetSerializable
    {
        [JsonProperty]
        internal bool Ready;

        public CMsgRoomPlayerSetReady()
        {
            Ready = false;
        }

        internal CMsgRoomPlayerSetReady( bool p_Ready )
        {
            Ready = p_Ready;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( Ready );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            Ready = p_Reader.GetBool( );
        }
    }
}
