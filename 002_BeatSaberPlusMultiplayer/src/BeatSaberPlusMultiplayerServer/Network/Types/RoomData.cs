/*
 * Holds a room's shared description and sends it as one record in a fixed order: ID, type, flags,
 * tags, code, player cap, host LUID, state with its synced time, selected level and modifiers.
 * CopyValuesSafe updates an existing instance from a full record or from single-topic room
 * packets, and no overload touches RoomID or RoomType, so those two keep identifying the same room
 * across updates.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal class RoomData : INetSerializable
    {
        [JsonProperty]
        internal string      RoomID;
        [JsonProperty]
        internal ERoomType   RoomType;
        [JsonProperty]
        internal ERoomFlag   RoomFlags;
        [JsonProperty]
        internal string      Tags;
        [JsonProperty]
        internal string      RoomCode;
        [JsonProperty]
        internal int         MaxPlayers;
        [JsonProperty]
        internal uint        HostLUID;
        [JsonProperty]
        internal ERoomState  State;
        [JsonProperty]
        internal SyncedTime  StateTime;
        [JsonProperty]
        internal Level       SelectedLevel;
        [JsonProperty]
        internal Modifiers   Modifiers;

        /// <summary>
        /// Ignores null or a record for another room, so an update meant for room B leaves room A
        /// unchanged; RoomType is kept even when the IDs match.
        /// </summary>
        internal void CopyValuesSafe( RoomData p_Other )
        {
            if ( p_Other == null || p_Other.RoomID != RoomID )
                return;
            RoomFlags = p_Other.RoomFlags;
            Tags = p_Other.Tags;
            RoomCode = p_Other.RoomCode;
            MaxPlayers = p_Other.MaxPlayers;
            HostLUID = p_Other.HostLUID;
            State = p_Other.State;
            StateTime = p_Other.StateTime;
            SelectedLevel = p_Other.SelectedLevel;
            Modifiers = p_Other.Modifiers;
        }

        /// <summary>
        /// Takes State and StateTime together so the state and its time always come from the same
        /// packet.
        /// </summary>
        internal void CopyValuesSafe( ref Packets.SMsgRoomState p_Other )
        {
            State = p_Other.State;
            StateTime = p_Other.StateTime;
        }

        internal void CopyValuesSafe( ref Packets.SMsgRoomSelectedLevel p_Other )
        {
            SelectedLevel = p_Other.SelectedSong;
        }

        internal void CopyValuesSafe( ref Packets.SMsgRoomModifiers p_Other )
        {
            Modifiers = p_Other.Modifiers;
        }

        /// <summary>
        /// Flags go out as a four-byte uint while type and state go out as single bytes;
        /// Deserialize must read the same widths in the same order.
        /// </summary>
        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( RoomID );
            p_Writer.Put( ( byte )RoomType );
            p_Writer.Put( ( uint )RoomFlags );
            p_Writer.Put( Tags );
            p_Writer.Put( RoomCode );
            p_Writer.Put( MaxPlayers );
            p_Writer.Put( HostLUID );
            p_Writer.Put( ( byte )State );
            p_Writer.Put( StateTime );
            p_Writer.Put( SelectedLevel );
            p_Writer.Put( Modifiers );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            RoomID = p_Reader.GetString( );
            RoomType = ( ERoomType )p_Reader.GetByte( );
            RoomFlags = ( ERoomFlag )p_Reader.GetUInt( );
            Tags = p_Reader.GetString( );
            RoomCode = p_Reader.GetString( );
            MaxPlayers = p_Reader.GetInt( );
            HostLUID = p_Reader.GetUInt( );
            State = ( ERoomState )p_Reader.GetByte( );
            StateTime = p_Reader.Get<SyncedTime>( );
            SelectedLevel = p_Reader.Get<Level>( );
            Modifiers = p_Reader.Get<Modifiers>( );
        }
    }
}
