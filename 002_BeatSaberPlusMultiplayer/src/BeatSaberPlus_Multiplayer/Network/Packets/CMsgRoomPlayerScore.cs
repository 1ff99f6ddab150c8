/*
 * Sends a room player's score state: points, accuracy, hit, miss and combo counts, and failed and
 * deleted flags. Init copies all seven values. Serialize writes them in declaration order with
 * matching typed writes, and Deserialize mirrors it read for read.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerScore : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerScore);
            }
        }

        [JsonProperty]
        internal uint Score;
        [JsonProperty]
        internal float Accuracy;
        /// <summary>
        /// HitCount, MissCount and Combo are ushort, so each holds 0 to 65535. Init already takes
        /// ushort, so any narrowing from a wider counter happens at the caller.
        /// </summary>
        [JsonProperty]
        internal ushort HitCount;
        [JsonProperty]
        internal ushort MissCount;
        [JsonProperty]
        internal ushort Combo;
        [JsonProperty]
        internal bool Failed;
        [JsonProperty]
        internal bool Deleted;

        public CMsgRoomPlayerScore()
        {
            Score               = 0;
            Accuracy            = 0.0f;
            HitCount            = 0;
            MissCount           = 0;
            Combo               = 0;
            Failed              = false;
            Deleted             = false;
        }

        internal void Init(uint p_Score, float p_Accuracy, ushort p_HitCount, ushort p_MissCount, ushort p_Combo, bool p_Failed, bool p_Deleted)
        {
            Score               = p_Score;
            Accuracy            = p_Accuracy;
            HitCount            = p_HitCount;
            MissCount           = p_MissCount;
            Combo               = p_Combo;
            Failed              = p_Failed;
            Deleted             = p_Deleted;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            // The order and width of these fields are the wire layout: a uint, a float, three
            // ushorts, then two bools. Changing a type or moving a line here needs the same change
            // in Deserialize, or every later field is read at the wrong offset.
            p_Writer.PutUInt32(Score);
            p_Writer.PutFloat(Accuracy);
            p_Writer.PutUInt16(HitCount);
            p_Writer.PutUInt16(MissCount);
            p_Writer.PutUInt16(Combo);
            p_Writer.PutBool(Failed);
            p_Writer.PutBool(Deleted);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Score               = p_Reader.GetUInt32();
            Accuracy            = p_Reader.GetFloat();
            HitCount            = p_Reader.GetUInt16();
            MissCount           = p_Reader.GetUInt16();
            Combo               = p_Reader.GetUInt16();
            Failed              = p_Reader.GetBool();
            Deleted             = p_Reader.GetBool();
        }
    }
}
