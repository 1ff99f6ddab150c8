/*
 * Has no payload; both methods are empty, so receiving the message type is the whole signal.
 */
using CP_SDK_LiteNetLib.Utils;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomBattleSaberUse : INetSerializable
    {
        public void Serialize( NetDataWriter p_Writer )
        {
        }
        
        public void Deserialize( NetDataReader p_Reader )
        {
        }
    }
}
