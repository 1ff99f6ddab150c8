/*
 * Pairs a player's LUID with a Modifiers value. The payload is four bytes of LUID followed by
 * whatever Modifiers.Serialize writes, and it is read back in the same order.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomPlayerModifiers : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomPlayerModifiers; }
        }

        [JsonProperty]
        internal uint         LUID;
        [JsonProperty]
        internal Modifiers    Modifiers;

        public SMsgRoomPlayerModifiers()
        {
            LUID = 0;
            Modifiers = default(Modifiers);
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
            p_Writer.Put(ref Modifiers);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            LUID = p_Reader.GetUInt32();
            // The ref overload fills the Modifiers field in place; passing a copy would leave the
            // field at its default.
            p_Reader.Get(ref Modifiers);
        }
    }
}
