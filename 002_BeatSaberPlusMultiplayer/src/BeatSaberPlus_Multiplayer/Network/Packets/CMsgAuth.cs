/*
 * Builds the authentication message a client sends and converts it to and from the binary wire
 * format. It carries the protocol version, identity, token, license, auth method, live channel
 * pairs and avatar appearance. Init fills it from game-side values and converts the avatar through
 * PlayerAvatarData.FromGame. Serialize and Deserialize must visit the fields in the same order,
 * because the stream has no field tags. Deserialize reads the version first and stops there when
 * it differs from PROTOCOL_VERSION.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    internal struct CMsgAuth : IPacket
    {
        /// <summary>
        /// The only version Deserialize accepts; a packet carrying any other value ends up with
        /// just ProtocolVersion filled in.
        /// </summary>
        internal const int PROTOCOL_VERSION = 16;
        [JsonProperty] internal int ProtocolVersion;
        [JsonProperty] internal string UserID;
        [JsonProperty] internal string UserName;
        [JsonProperty] internal string AuthToken;
        [JsonProperty] internal string License;
        [JsonProperty] internal EAuthMethod Method;
        [JsonProperty] internal List<(string, string)> LiveChannels;
        [JsonProperty] internal PlayerAvatarData AvatarData;

        public EOpcode _OPCODE => EOpcode.CMsgAuth;

        /// <summary>
        /// Starts with version 0, empty strings and an empty list, so Deserialize, which clears and
        /// appends to LiveChannels, has a list to work on.
        /// </summary>
        public CMsgAuth()
        {
            ProtocolVersion = 0;
            UserID = string.Empty;
            UserName = string.Empty;
            AuthToken = string.Empty;
            License = string.Empty;
            Method = EAuthMethod.Default;
            LiveChannels = new List<(string, string)>();
            AvatarData = default;
        }
        internal void Init(int p_ProtocolVersion, string p_UserID, string p_UserName, string p_AuthToken, string p_License, EAuthMethod p_AuthMethod, List<(string, string)> p_LiveChannels, BeatSaber.BeatAvatarSDK.AvatarData p_AvatarData)
        {
            ProtocolVersion = p_ProtocolVersion;
            UserID = p_UserID;
            UserName = p_UserName;
            AuthToken = p_AuthToken;
            License = p_License;
            Method = p_AuthMethod;
            // Allocates a fresh list and copies the caller's pairs into it, so later changes to
            // p_LiveChannels do not reach this packet.
            LiveChannels = new List<(string, string)>();
            LiveChannels.Clear();
            LiveChannels.AddRange(p_LiveChannels);
            AvatarData = PlayerAvatarData.FromGame(p_AvatarData);
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.PutInt32(ProtocolVersion);
            p_Writer.Put(UserID);
            p_Writer.Put(UserName);
            p_Writer.Put(AuthToken);
            p_Writer.Put(License);
            p_Writer.PutUInt8((byte)Method);
            // The pair count is sent as a single byte, so the format carries at most 255 channel
            // pairs; each pair follows as two strings.
            p_Writer.PutUInt8((byte)LiveChannels?.Count);
            for (int l_I = 0; l_I < LiveChannels.Count; ++l_I)
            {
                p_Writer.Put(LiveChannels[l_I].Item1);
                p_Writer.Put(LiveChannels[l_I].Item2);
            }
            p_Writer.Put(ref AvatarData);
        }

        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            ProtocolVersion = p_Reader.GetInt32();
            // On a version mismatch the other fields keep whatever values they already held, and
            // the rest of the payload is left unread.
            if (ProtocolVersion != PROTOCOL_VERSION)
                return;
            UserID = p_Reader.GetString();
            UserName = p_Reader.GetString();
            AuthToken = p_Reader.GetString();
            License = p_Reader.GetString();
            Method = (EAuthMethod)p_Reader.GetUInt8();
            LiveChannels.Clear();
            // Mirrors Serialize: one count byte, then that many string pairs, each read first item
            // then second.
            byte l_Count = p_Reader.GetUInt8();
            for (int l_I = 0; l_I < l_Count; ++l_I)
                LiveChannels.Add(new(p_Reader.GetString(), p_Reader.GetString()));
            p_Reader.Get(ref AvatarData);
        }
    }
}
