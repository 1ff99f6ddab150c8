/*
 * Carries one PlayerData object, whose own Serialize and Deserialize define the whole payload.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomPlayerJoined : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomPlayerJoined; }
        }

        [JsonProperty]
        internal PlayerData       PlayerData;

        public SMsgRoomPlayerJoined()
        {
            // Deserialize fills this existing instance through FillAllocated rather than creating
            // a new one, so it depends on this allocation. Repeated reads into the same packet
            // reuse the same PlayerData.
            PlayerData = new PlayerData();
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(PlayerData);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            p_Reader.FillAllocated(PlayerData);
        }
    }
}
