/*
 * Carries a client's authentication request: protocol version, identity strings, auth method, a
 * list of live channel string pairs and avatar data, all written to and read from a LiteNetLib
 * buffer in one fixed order. Deserialize reads the version first and stops if it differs from
 * PROTOCOL_VERSION, so fields after it are decoded only for a peer on the same protocol. Both
 * constructors give LiveChannels a fresh list, so the struct never holds the caller's list object.
 */
using BeatSaberPlusMultiplayerServer.Network.Types;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgAuth : INetSerializable
    {
        /// <summary>
        /// Compared against the first int read in Deserialize; a packet carrying any other value is
        /// not decoded past that int.
        /// </summary>
        internal const int PROTOCOL_VERSION = 16;

        [JsonProperty]
        internal int ProtocolVersion;
        [JsonProperty]
        internal string UserID;
        [JsonProperty]
        internal string UserName;
        [JsonProperty]
        internal string AuthToken;
        [JsonProperty]
        internal string License;
        [JsonProperty]
        internal EAuthMethod Method;
        [JsonProperty]
        internal List<(string, string)> LiveChannels;
        [JsonProperty]
        internal PlayerAvatarData AvatarData;

        /// <summary>
        /// Gives every field a starting value: version 0, empty strings, the default method and an
        /// empty channel list, so a fresh instance can be serialized as is.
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
            AvatarData = default(PlayerAvatarData);
        }

        /// <summary>
        /// Copies the channel pairs into a new list, so later changes to p_LiveChannels don't reach
        /// this packet, and converts the game avatar data through PlayerAvatarData.FromGame.
        /// </summary>
        internal CMsgAuth( int p_ProtocolVersion, string p_UserID, string p_UserName, string p_AuthToken, string p_License, EAuthMethod p_AuthMethod, List<(string, string)> p_LiveChannels, AvatarData p_AvatarData )
        {
            ProtocolVersion = p_ProtocolVersion;
            UserID = p_UserID;
            UserName = p_UserName;
            AuthToken = p_AuthToken;
            License = p_License;
            Method = p_AuthMethod;
            LiveChannels = new List<(string, string)>();
			if (p_LiveChannels != null)
                LiveChannels.AddRange( p_LiveChannels );
            AvatarData = PlayerAvatarData.FromGame(p_AvatarData);
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put( ProtocolVersion );
            p_Writer.Put( UserID );
            p_Writer.Put( UserName );
            p_Writer.Put( AuthToken );
            p_Writer.Put( License );
            p_Writer.Put( ( byte )Method );
            if ( LiveChannels == null )
                LiveChannels = new List<(string, string)>( );
            // The count goes out as one byte, so the list must hold at most 255 pairs for the
            // reader's count to match the pairs written.
            p_Writer.Put( ( byte )LiveChannels.Count );
            if ( LiveChannels != null )
            {
                for ( int i = 0; i < LiveChannels.Count; i++ )
                {
                    p_Writer.Put( LiveChannels[i].Item1 );
                    p_Writer.Put( LiveChannels[i].Item2 );
                }
            }
            p_Writer.Put( AvatarData );
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            ProtocolVersion = p_Reader.GetInt( );
            // On a version mismatch the remaining fields keep whatever they held before and the
            // rest of the buffer stays unread, so callers must check ProtocolVersion before using
            // the other fields.
            if ( ProtocolVersion != PROTOCOL_VERSION )
                return;

            UserID = p_Reader.GetString( );
            UserName = p_Reader.GetString( );
            AuthToken = p_Reader.GetString( );
            License = p_Reader.GetString( );
            Method = ( EAuthMethod )p_Reader.GetByte( );
            // An instance made with default(...) skips the constructor and has a null list, so one
            // is created before Clear and the reads.
            if ( LiveChannels == null )
                LiveChannels = new List<(string, string)>( );
            byte count = p_Reader.GetByte( );
            LiveChannels.Clear( );
            for ( int i = 0; i < count; i++ )
            {
                // The first GetString in the tuple runs first, matching Item1 then Item2 as
                // Serialize wrote them.
                LiveChannels.Add( ( p_Reader.GetString( ), p_Reader.GetString( ) ) );
            }
            AvatarData = p_Reader.Get<PlayerAvatarData>();
        }
    }
}
