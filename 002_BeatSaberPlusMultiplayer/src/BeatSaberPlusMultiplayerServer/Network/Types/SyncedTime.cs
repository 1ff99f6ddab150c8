/*
 * Carries a target time in milliseconds and, on arrival, estimates where it falls on the local
 * clock: Serialize appends the sender's current time and Deserialize records the receiver's.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct SyncedTime : INetSerializable
    {
        [JsonProperty]
        private long m_TimeTargetMs;

        private long m_WriteTimeMs;
        private long m_ReadTimeMs;

        public SyncedTime()
        {
            m_TimeTargetMs = 0;
            m_WriteTimeMs = 0;
            m_ReadTimeMs = 0;
        }

        internal SyncedTime( long p_TimeMS )
        {
            m_TimeTargetMs = p_TimeMS;
            m_WriteTimeMs = 0;
            m_ReadTimeMs = 0;
        }

        internal long Raw( )
        {
            return m_TimeTargetMs;
        }

        /// <summary>
        /// Adds transit time (read minus write) plus the two latency constants; e.g. target 10000,
        /// write 5000, read 5040 and constants summing to 60 give 10100. A value built locally has
        /// both stamps at 0, so only the constants are added.
        /// </summary>
        internal long ToLocaleTimeMS( )
        {
            long latency = m_ReadTimeMs - m_WriteTimeMs + BeatSaberPlus_Multiplayer.Constants.CurrentPeerLatency + BeatSaberPlus_Multiplayer.Constants.StreamSyncLatency;
            return m_TimeTargetMs + latency;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( m_TimeTargetMs );
            p_Writer.Put( CP_SDK.Misc.Time.UnixTimeNowMS( ) );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            m_TimeTargetMs = p_Reader.GetLong( );
            m_WriteTimeMs = p_Reader.GetLong( );
            m_ReadTimeMs = CP_SDK.Misc.Time.UnixTimeNowMS( );
        }
    }
}
