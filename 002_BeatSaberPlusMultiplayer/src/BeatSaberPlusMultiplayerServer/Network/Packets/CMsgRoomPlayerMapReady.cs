/*
 * Has no payload: nothing is written or read, and the message type alone is the signal.
 */
using CP_SDK_LiteNetLib.Utils;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerMapReady : INetSerializable
    {
        public void Serialize( NetDataWriter p_Writer )
        {
        }

        public void Deserialize( NetDataReader p_Reader )
        {
        }
    }
}
