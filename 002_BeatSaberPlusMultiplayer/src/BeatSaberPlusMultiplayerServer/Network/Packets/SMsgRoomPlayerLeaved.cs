/*
 * Server packet that announces a player leaving the room. Its only payload is the player's LUID,
 * written as a 4-byte unsigned int.
 */
using System;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomPlayerLeaved : INetSerializable
    {
        [JsonProperty]  internal UInt32	LUID;

        /// <summary>
        /// A LUID of 0 is the default until Deserialize or the constructor sets it.
        /// </summary>
        public SMsgRoomPlayerLeaved()
        {
            this.LUID = 0;
        }

        internal SMsgRoomPlayerLeaved(UInt32 p_LUID)
        {
            this.LUID = p_LUID;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.LUID);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.LUID = p_Reader.GetUInt();
        }
    }
}
