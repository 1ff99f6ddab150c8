/*
 * Packet with an empty payload: serializing writes no bytes and deserializing reads none.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomBattleSaberUse : IPacket
    {
        /// <summary>
        /// The opcode is the only thing that distinguishes this message from other packets.
        /// </summary>
        public EOpcode _OPCODE => EOpcode.CMsgRoomBattleSaberUse;
        
        public void Serialize(BinaryWritter p_Writer)
        {
        }
        
        public void Deserialize(BinaryReader p_Reader)
        {
        }
    }
}
