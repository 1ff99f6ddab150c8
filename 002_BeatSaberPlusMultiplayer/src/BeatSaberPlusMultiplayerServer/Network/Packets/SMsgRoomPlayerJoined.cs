/*
 * Server packet that announces a player joining the room and carries that player's PlayerData. It
 * is written and read with the generic Put and Get, and no presence flag is sent.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomPlayerJoined : INetSerializable
    {
        [JsonProperty] internal PlayerData PlayerData;

        /// <summary>
        /// PlayerData starts as null, so a packet sent without a player has nothing valid to
        /// serialize.
        /// </summary>
        public SMsgRoomPlayerJoined()
        {
            this.PlayerData = null;
        }

        internal SMsgRoomPlayerJoined(PlayerData p_PlayerData)
        {
            this.PlayerData = p_PlayerData;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.PlayerData);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.PlayerData = p_Reader.Get<PlayerData>();
        }
    }
}
