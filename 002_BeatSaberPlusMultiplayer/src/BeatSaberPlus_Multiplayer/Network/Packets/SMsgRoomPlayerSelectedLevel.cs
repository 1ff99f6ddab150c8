/*
 * Pairs a player's LUID with a Level value in SelectedLevel. The payload is four bytes of LUID
 * followed by the Level's own serialized form, and it is read back in that order.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomPlayerSelectedLevel : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomPlayerSelectedLevel; }
        }

        [JsonProperty]
        internal uint         LUID;
        [JsonProperty]
        internal Level        SelectedLevel;

        public SMsgRoomPlayerSelectedLevel()
        {
            LUID = 0;
            SelectedLevel = default(Level);
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
            p_Writer.Put(ref SelectedLevel);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            LUID = p_Reader.GetUInt32();
            // Read through the ref overload so SelectedLevel is filled in place; passing a copy
            // would leave the field unchanged.
            p_Reader.Get(ref SelectedLevel);
        }
    }
}
