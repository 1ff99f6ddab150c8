/*
 * Has no fields and an empty payload: Serialize writes nothing and Deserialize reads nothing, so
 * the packet consists of its opcode alone.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomStopLevel : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomStopLevel; }
        }

        public void Serialize(BinaryWritter p_Writer)
        {
        }

        public void Deserialize(BinaryReader p_Reader)
        {
        }
    }
}
