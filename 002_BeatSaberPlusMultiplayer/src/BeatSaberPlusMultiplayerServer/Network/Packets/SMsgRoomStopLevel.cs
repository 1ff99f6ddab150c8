/*
 * Empty server packet that sends its signal by its type alone, so it has no payload to write or
 * read.
 */
using CP_SDK_LiteNetLib.Utils;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    struct SMsgRoomStopLevel : INetSerializable
    {
        public void Serialize(NetDataWriter p_Writer) { }

        public void Deserialize(NetDataReader p_Reader) { }
    }
}
