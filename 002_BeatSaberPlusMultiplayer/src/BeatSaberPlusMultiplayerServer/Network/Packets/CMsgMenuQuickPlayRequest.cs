/*
 * Has no payload: Serialize and Deserialize do nothing, so the message type alone carries the
 * request.
 */
using CP_SDK_LiteNetLib.Utils;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgMenuQuickPlayRequest : INetSerializable
    {
        public void Serialize( NetDataWriter p_Writer )
        {
        }

        public void Deserialize( NetDataReader p_Reader )
        {
        }
    }
}
