/*
 * Server packet that carries an updated RoomData. Unlike the create and join results, it puts no
 * presence flag before RoomData and writes the value directly through the generic Put.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomUpdated : INetSerializable
    {
        [JsonProperty] internal RoomData RoomData;

        /// <summary>
        /// RoomData starts as null until the constructor or Deserialize sets it.
        /// </summary>
        public SMsgRoomUpdated()
        {
            this.RoomData = null;
        }

        internal SMsgRoomUpdated(RoomData p_RoomData)
        {
            this.RoomData = p_RoomData;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.RoomData);
        }

        /// <summary>
        /// Reads a RoomData back unconditionally, since no flag was written before it.
        /// </summary>
        public void Deserialize(NetDataReader p_Reader)
        {
            this.RoomData = p_Reader.Get<RoomData>();
        }
    }
}
