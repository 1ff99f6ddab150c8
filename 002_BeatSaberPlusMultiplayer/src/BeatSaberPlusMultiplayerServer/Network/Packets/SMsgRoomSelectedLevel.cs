/*
 * Server packet that carries the Level selected for the whole room. It is written and read as one
 * value through the generic Put and Get, with no player id.
 */
using CP_SDK_LiteNetLib.Utils;
using BeatSaberPlusMultiplayerServer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomSelectedLevel : INetSerializable
    {
        [JsonProperty] internal Level SelectedSong;

        /// <summary>
        /// SelectedSong starts as default(Level) until it is set.
        /// </summary>
        public SMsgRoomSelectedLevel()
        {
            this.SelectedSong = default(Level);
        }

        /// <summary>
        /// Takes the Level by ref and assigns it to SelectedSong.
        /// </summary>
        internal SMsgRoomSelectedLevel(ref Level p_SelectedSong)
        {
            this.SelectedSong = p_SelectedSong;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.SelectedSong);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.SelectedSong = p_Reader.Get<Level>();
        }
    }
}
