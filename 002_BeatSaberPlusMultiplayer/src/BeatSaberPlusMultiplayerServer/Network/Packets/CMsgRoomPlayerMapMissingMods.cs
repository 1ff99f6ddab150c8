/*
 * Has no payload; both methods are empty, so the message type alone carries the notice.
 */
using CP_SDK_LiteNetLib.Utils;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerMapMissingMods : INetSerializable
    {
        public void Serialize( NetDataWriter p_Writer )
        {
        }

        public void Deserialize( NetDataReader p_Reader )
        {
        }
    }
}
