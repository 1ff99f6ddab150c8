/*
 * Server answer to authentication, holding an error text and a ban reason, written and read as
 * strings in that order. The two static helpers build the answers: success leaves both strings
 * empty, while an error result sets only Error.
 */
using System.Text;
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct SMsgAuthResult : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.SMsgAuthResult);
            }
        }

        [JsonProperty]
        internal string Error;
        [JsonProperty]
        internal string BanReason;

        public SMsgAuthResult()
        {
            Error               = string.Empty;
            BanReason           = string.Empty;
        }

        internal static SMsgAuthResult GetSuccessResponse()
        {
            return (new SMsgAuthResult());
        }

        internal static SMsgAuthResult GetErrorResponse(string p_Error)
        {
            // The object initializer runs after the parameterless constructor, so BanReason stays
            // string.Empty.
            return (new SMsgAuthResult() { Error = p_Error });
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(Error);
            p_Writer.Put(BanReason);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Error               = p_Reader.GetString();
            BanReason           = p_Reader.GetString();
        }
    }
}
