/*
 * Reports a player's map download progress as a single float, four bytes on the wire; the
 * parameterless constructor starts at 0.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerMapDownloading : INetSerializable
    {
        [JsonProperty]
        internal float Progress;

        public CMsgRoomPlayerMapDownloading()
        {
            Progress = 0.0f;
        }

        /// <summary>
        /// Stores p_Progress as given; no range is enforced.
        /// </summary>
        internal CMsgRoomPlayerMapDownloading( float p_Progress )
        {
            Progress = p_Progress;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( Progress );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            Progress = p_Reader.GetFloat( );
        }
    }
}
