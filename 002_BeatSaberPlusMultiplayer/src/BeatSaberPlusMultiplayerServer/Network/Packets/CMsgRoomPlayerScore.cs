/*
 * Sends one player's score line: score, accuracy, hit, miss and combo counts and two flags, in a
 * fixed order that Serialize and Deserialize share.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerScore : INetSerializable
    {
        [JsonProperty]
        internal uint Score;
        [JsonProperty]
        internal float Accuracy;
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
            Score = 0;
            Accuracy = 0;
            HitCount = 0;
            MissCount = 0;
            Combo = 0;
            Failed = false;
            Deleted = false;
        }

        internal CMsgRoomPlayerScore( uint p_Score, float p_Accuracy, ushort p_HitCount, ushort p_MissCount, ushort p_Combo, bool p_Failed, bool p_Deleted )
        {
            Score = p_Score;
            Accuracy = p_Accuracy;
            HitCount = p_HitCount;
            MissCount = p_MissCount;
            Combo = p_Combo;
            Failed = p_Failed;
            Deleted = p_Deleted;
        }

        /// <summary>
        /// Writes 16 bytes: the uint and float take four each, the three ushorts two each and each
        /// bool one; counts are ushort, so they top out at 65535.
        /// </summary>
        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( Score );
            p_Writer.Put( Accuracy );
            p_Writer.Put( HitCount );
            p_Writer.Put( MissCount );
            p_Writer.Put( Combo );
            p_Writer.Put( Failed );
            p_Writer.Put( Deleted );
        }

        /// <summary>
        /// Reads back with the same types and order; reading a ushort where a uint was written
        /// would shift every later field.
        /// </summary>
        public void Deserialize( NetDataReader p_Reader )
        {
            Score = p_Reader.GetUInt( );
            Accuracy = p_Reader.GetFloat( );
            HitCount = p_Reader.GetUShort( );
            MissCount = p_Reader.GetUShort( );
            Combo = p_Reader.GetUShort( );
            Failed = p_Reader.GetBool( );
            Deleted = p_Reader.GetBool( );
        }
    }
}
