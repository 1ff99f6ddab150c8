/*
 * Asks to join a room by its code, sent as one string; the parameterless constructor starts with
 * an empty code rather than null.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgMenuJoinRoomRequest : INetSerializable
    {
        [JsonProperty]
        internal string Code;

        public CMsgMenuJoinRoomRequest()
        {
            Code = string.Empty;
        }

        /// <summary>
        /// Stores p_Code as given, with no check on its content.
        /// </summary>
        internal CMsgMenuJoinRoomRequest( string p_Code )
        {
            Code = p_Code;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( Code );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            Code = p_Reader.GetString( );
        }
    }
}
