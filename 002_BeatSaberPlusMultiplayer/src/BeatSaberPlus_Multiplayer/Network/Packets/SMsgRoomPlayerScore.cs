/*
 * Carries a player's scoring figures as a fixed 22-byte payload. LUID and Score are four-byte
 * unsigned integers and Accuracy is a four-byte float (12 bytes). HitCount, MissCount, Combo and
 * MaxCombo are two-byte unsigned integers (8 bytes). The Failed and Deleted flags take one byte
 * each (2 bytes). Deserialize reads the fields in exactly the order and widths Serialize writes
 * them.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomPlayerScore : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomPlayerScore; }
        }

        [JsonProperty]
        internal uint         LUID;
        [JsonProperty]
        internal uint         Score;
        [JsonProperty]
        internal float        Accuracy;
        /// <summary>
        /// These counters are ushort, so each one holds only values from 0 to 65535.
        /// </summary>
        [JsonProperty]
        internal ushort       HitCount;
        [JsonProperty]
        internal ushort       MissCount;
        [JsonProperty]
        internal ushort       Combo;
        [JsonProperty]
        internal ushort       MaxCombo;
        /// <summary>
        /// Written as 1 or 0; on read, any nonzero byte counts as true.
        /// </summary>
        [JsonProperty]
        internal bool         Failed;
        [JsonProperty]
        internal bool         Deleted;

        public SMsgRoomPlayerScore()
        {
            LUID        = 0;
            Score       = 0;
            Accuracy    = 0;
            HitCount    = 0;
            MissCount   = 0;
            Combo       = 0;
            MaxCombo    = 0;
            Failed      = false;
            Deleted     = false;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
            p_Writer.PutUInt32(Score);
            p_Writer.PutFloat(Accuracy);
            p_Writer.PutUInt16(HitCount);
            p_Writer.PutUInt16(MissCount);
            p_Writer.PutUInt16(Combo);
            p_Writer.PutUInt16(MaxCombo);
            p_Writer.PutBool(Failed);
            p_Writer.PutBool(Deleted);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            LUID        = p_Reader.GetUInt32();
            Score       = p_Reader.GetUInt32();
            Accuracy    = p_Reader.GetFloat();
            HitCount    = p_Reader.GetUInt16();
            MissCount   = p_Reader.GetUInt16();
            Combo       = p_Reader.GetUInt16();
            MaxCombo    = p_Reader.GetUInt16();
            Failed      = p_Reader.GetBool();
            Deleted     = p_Reader.GetBool();
        }
    }
}
