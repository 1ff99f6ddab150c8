/*
 * Carries one Level value in SelectedLevel and no other fields, so the payload is exactly what
 * Level's own Serialize writes.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomSelectedLevel : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomSelectedLevel; }
        }

        [JsonProperty]
        internal Level           SelectedLevel;

        public SMsgRoomSelectedLevel()
        {
            SelectedLevel = default(Level);
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(ref SelectedLevel);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            // Read through the ref overload so that SelectedLevel is filled in place rather than
            // in a copy.
            p_Reader.Get(ref SelectedLevel);
        }
    }
}
