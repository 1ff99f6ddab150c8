/*
 * Sends a player's list of live channel string pairs as a one-byte count followed by each pair's
 * two strings.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerLiveChannels : INetSerializable
    {
        [JsonProperty]
        internal List<(string, string)> LiveChannels;

        public CMsgRoomPlayerLiveChannels()
        {
            LiveChannels = new List<(string, string)>();
        }

        /// <summary>
        /// Copies into a new list so the packet keeps its own entries; a null argument yields an
        /// empty list.
        /// </summary>
        internal CMsgRoomPlayerLiveChannels( List<(string, string)> p_LiveChannels )
        {
            LiveChannels = new List<(string, string)>( );
            if ( p_LiveChannels != null )
                LiveChannels.AddRange( p_LiveChannels );
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            if ( LiveChannels == null )
                LiveChannels = new List<(string, string)>( );
            // A one-byte count means the list must hold at most 255 pairs for the reader to
            // recover them all.
            p_Writer.Put( ( byte )LiveChannels.Count );
            if ( LiveChannels != null )
            {
                for ( int i = 0; i < LiveChannels.Count; i++ )
                {
                    p_Writer.Put( LiveChannels[i].Item1 );
                    p_Writer.Put( LiveChannels[i].Item2 );
                }
            }
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            // Needed for instances made with default(...), whose list is null; Clear then drops
            // any entries left from an earlier read.
            if ( LiveChannels == null )
                LiveChannels = new List<(string, string)>( );
            byte count = p_Reader.GetByte( );
            LiveChannels.Clear( );
            for ( int i = 0; i < count; i++ )
            {
                LiveChannels.Add( ( p_Reader.GetString( ), p_Reader.GetString( ) ) );
            }
        }
    }
}
