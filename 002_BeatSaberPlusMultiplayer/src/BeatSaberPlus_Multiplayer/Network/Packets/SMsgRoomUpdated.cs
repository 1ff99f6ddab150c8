/*
 * Carries one RoomData object, whose own Serialize and Deserialize define the whole payload.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomUpdated : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomUpdated; }
        }

        [JsonProperty]
        internal RoomData RoomData;

        public SMsgRoomUpdated()
        {
            // Deserialize fills this instance through FillAllocated instead of allocating a new
            // one, so it depends on the constructor having created it here.
            RoomData = new RoomData();
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(RoomData);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            p_Reader.FillAllocated(RoomData);
        }
    }
}
