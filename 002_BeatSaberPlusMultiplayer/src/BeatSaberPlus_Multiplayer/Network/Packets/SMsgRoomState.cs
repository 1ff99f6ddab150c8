/*
 * Carries an ERoomState and a SyncedTime. The state is written as a single byte, followed by the
 * time through its own Serialize, and both are read back in that order.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomState : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomState; }
        }

        [JsonProperty]
        internal ERoomState     State;
        [JsonProperty]
        internal SyncedTime     StateTime;

        public SMsgRoomState()
        {
            // A freshly built packet has State set to SelectingSong; that enum value cast to a
            // byte is what Serialize writes.
            State = ERoomState.SelectingSong;
            StateTime = default(SyncedTime);
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt8((byte)State);
            p_Writer.Put(ref StateTime);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            State = (ERoomState)p_Reader.GetUInt8();
            p_Reader.Get(ref StateTime);
        }
    }
}
