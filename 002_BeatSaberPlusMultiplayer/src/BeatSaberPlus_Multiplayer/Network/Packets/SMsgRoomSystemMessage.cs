/*
 * Carries a single text message as a length-prefixed UTF-8 string: a four-byte byte count followed
 * by the bytes.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomSystemMessage : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomSystemMessage; }
        }

        [JsonProperty]
        internal string SystemMessage;

        public SMsgRoomSystemMessage()
        {
            // Starts empty. Null or empty text is sent as a length of 0 and read back as an empty
            // string, so Deserialize never produces a null.
            SystemMessage = string.Empty;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(SystemMessage);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            SystemMessage = p_Reader.GetString();
        }
    }
}
