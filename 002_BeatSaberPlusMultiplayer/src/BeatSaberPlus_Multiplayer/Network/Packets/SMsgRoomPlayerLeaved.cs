/*
 * Carries only a player's LUID, written and read as a four-byte unsigned integer, so the payload
 * is always four bytes.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomPlayerLeaved : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomPlayerLeaved; }
        }

        [JsonProperty]
        internal uint        LUID;

        public SMsgRoomPlayerLeaved()
        {
            LUID = 0;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
        }

        /// <summary>
        /// Consumes exactly four bytes, and throws if fewer remain in the reader.
        /// </summary>
        public void Deserialize(BinaryReader p_Reader)
        {
            LUID = p_Reader.GetUInt32();
        }
    }
}
