/*
 * Has no payload: Serialize and Deserialize are empty, so the message type itself is the report.
 */
using CP_SDK_LiteNetLib.Utils;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerMapDownloadError : INetSerializable
    {
        public void Serialize( NetDataWriter p_Writer )
        {
        }

        public void Deserialize( NetDataReader p_Reader )
        {
        }
    }
}
