/*
 * Server packet that relays one player's live score to the room. It carries the LUID, the score,
 * the accuracy, four 16-bit counters, and Failed and Deleted flags. Serialize and Deserialize go
 * through the nine fields in the same fixed order, so the layout is set by position alone.
 */
using CP_SDK_LiteNetLib.Utils;
using BeatSaberPlusMultiplayerServer.Network.Types;
using Newtonsoft.Json;
using System;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomPlayerScore : INetSerializable
    {
        /// <summary>
        /// Identifies the player this score belongs to.
        /// </summary>
        [JsonProperty] internal UInt32 LUID;
        [JsonProperty] internal UInt32 Score;
        [JsonProperty] internal float Accuracy;
        /// <summary>
        /// HitCount, MissCount, Combo and MaxCombo are UInt16, so each one holds values from 0 to
        /// 65535 only.
        /// </summary>
        [JsonProperty] internal UInt16 HitCount;
        [JsonProperty] internal UInt16 MissCount;
        [JsonProperty] internal UInt16 Combo;
        [JsonProperty] internal UInt16 MaxCombo;
        [JsonProperty] internal bool Failed;
        [JsonProperty] internal bool Deleted;

        public SMsgRoomPlayerScore()
        {
            this.LUID = 0;
            this.Score = 0;
            this.Accuracy = 0;
            this.HitCount = 0;
            this.MissCount = 0;
            this.Combo = 0;
            this.MaxCombo = 0;
            this.Failed = false;
            this.Deleted = false;
        }

        /// <summary>
        /// The constructor copies every argument one to one, so callers must pass them in the
        /// declared order, because the four UInt16 counters would accept each other's values
        /// without error.
        /// </summary>
        internal SMsgRoomPlayerScore(UInt32 p_LUID, UInt32 p_Score, float p_Accuracy, UInt16 p_HitCount, UInt16 p_MissCount, UInt16 p_Combo, UInt16 p_MaxCombo, bool p_Failed, bool p_Deleted)
        {
            this.LUID = p_LUID;
            this.Score = p_Score;
            this.Accuracy = p_Accuracy;
            this.HitCount = p_HitCount;
            this.MissCount = p_MissCount;
            this.Combo = p_Combo;
            this.MaxCombo = p_MaxCombo;
            this.Failed = p_Failed;
            this.Deleted = p_Deleted;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            // With the library's usual sizes the layout is uint 4, uint 4, float 4, four ushorts 2
            // each, and two bools 1 each, so 4+4+4+8+2 = 22 bytes.
            p_Writer.Put(LUID);
            p_Writer.Put(Score);
            p_Writer.Put(Accuracy);
            p_Writer.Put(HitCount);
            p_Writer.Put(MissCount);
            p_Writer.Put(Combo);
            p_Writer.Put(MaxCombo);
            p_Writer.Put(Failed);
            p_Writer.Put(Deleted);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            // Each getter must match the type of its Put: the uints are read with GetUInt, the
            // float with GetFloat, the counters with GetUShort, and the flags with GetBool.
            this.LUID = p_Reader.GetUInt();
            this.Score = p_Reader.GetUInt();
            this.Accuracy = p_Reader.GetFloat();
            this.HitCount = p_Reader.GetUShort();
            this.MissCount = p_Reader.GetUShort();
            this.Combo = p_Reader.GetUShort();
            this.MaxCombo = p_Reader.GetUShort();
            this.Failed = p_Reader.GetBool();
            this.Deleted = p_Reader.GetBool();
        }
    }
}
