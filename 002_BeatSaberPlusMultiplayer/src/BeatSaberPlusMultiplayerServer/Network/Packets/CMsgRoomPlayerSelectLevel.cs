/*
 * Sends the level a player picked, as one Level value built from a level ID, a characteristic
 * string and a difficulty byte.
 */
using BeatSaberPlusMultiplayerServer.Network.Types;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerSelectLevel : INetSerializable
    {
        [JsonProperty]
        internal Level SelectedLevel;

        public CMsgRoomPlayerSelectLevel()
        {
            SelectedLevel = default(Level);
        }

        /// <summary>
        /// Builds the Level here so callers pass plain values; the Level is then written and read
        /// through its own INetSerializable methods.
        /// </summary>
        internal CMsgRoomPlayerSelectLevel( string p_LevelID, string p_CharacteristicSO, byte p_Diff )
        {
            SelectedLevel = new Level( p_LevelID, p_CharacteristicSO, p_Diff );
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( SelectedLevel );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            SelectedLevel = p_Reader.Get<Level>( );
        }
    }
}
