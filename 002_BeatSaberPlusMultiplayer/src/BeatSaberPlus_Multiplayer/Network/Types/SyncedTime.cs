using CP_SDK.Misc;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// A target time in Unix milliseconds sent with its send timestamp, so the receiver can shift
    /// it into local time.
    /// </summary>
    internal struct SyncedTime : BNet.ISerializable
    {
        [JsonProperty] private long m_TimeTargetMs;
        /// <summary>
        /// The write and read stamps are not part of the JSON and are only filled by Deserialize; a
        /// value that was never received leaves them at zero.
        /// </summary>
        private long m_WriteTimeMs;
        private long m_ReadTimeMs;

        public SyncedTime()
        {
            m_TimeTargetMs = 0;
            m_WriteTimeMs = 0;
            m_ReadTimeMs = 0;
        }

        internal SyncedTime(long p_TimeMS)
        {
            m_TimeTargetMs = p_TimeMS;
            m_WriteTimeMs = 0;
            m_ReadTimeMs = 0;
        }

        internal long Raw()
        {
            return m_TimeTargetMs;
        }

        /// <summary>
        /// Get a locale time with compensated latency
        /// </summary>
        internal long ToLocaleTimeMS()
        {
            // Adds the difference between receive and send clocks less the current peer latency (the
            // transit), plus the stream sync latency. Target 10000, written 5000, read 5040, latency 20 and stream 0 gives 10020.
            long latencyCorrection = m_ReadTimeMs - m_WriteTimeMs - Constants.CurrentPeerLatency + Constants.StreamSyncLatency;
            return m_TimeTargetMs + latencyCorrection;
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.PutInt64(m_TimeTargetMs);
            // The send stamp is taken now, at write time, not when the value was built.
            p_Writer.PutInt64(Time.UnixTimeNowMS());
        }
        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            m_TimeTargetMs = p_Reader.GetInt64();
            m_WriteTimeMs = p_Reader.GetInt64();
            m_ReadTimeMs = Time.UnixTimeNowMS();
        }
    }
}
