/*
 * Server reply to authentication that carries an Error string and a BanReason string, both empty
 * unless set. The factories build either an all-empty success reply or a reply with only Error
 * filled, and both strings always cross the wire in the same order.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgAuthResult : INetSerializable
    {
        [JsonProperty] internal string Error;
        [JsonProperty] internal string BanReason;

        public SMsgAuthResult()
        {
            this.Error = string.Empty;
            this.BanReason = string.Empty;
        }

        /// <summary>
        /// A success reply has both strings left empty by the parameterless constructor.
        /// </summary>
        static internal SMsgAuthResult GetSuccessResponse()
        {
            return new SMsgAuthResult();
        }

        /// <summary>
        /// The initializer runs the parameterless constructor first, so BanReason stays empty and
        /// only Error is set.
        /// </summary>
        static internal SMsgAuthResult GetErrorResponse(string p_Error)
        {
            return new SMsgAuthResult { Error = p_Error };
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            // Error is written before BanReason, and Deserialize reads them back in that same
            // order.
            p_Writer.Put(this.Error);
            p_Writer.Put(this.BanReason);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.Error = p_Reader.GetString();
            this.BanReason = p_Reader.GetString();
        }
    }
}
