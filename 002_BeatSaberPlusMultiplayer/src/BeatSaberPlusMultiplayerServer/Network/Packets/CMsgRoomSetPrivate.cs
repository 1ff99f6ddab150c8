/*
 * Client packet that carries one Private flag for a room. It is written as a single bool and read
 * back the same way, with false as the default.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    struct CMsgRoomSetPrivate : INetSerializable
    {
        [JsonProperty] internal bool Private;

        public CMsgRoomSetPrivate()
        {
            this.Private = false;
        }

        /// <summary>
        /// The p_IsLocked argument is stored in Private, so a locked request means a private room.
        /// </summary>
        internal CMsgRoomSetPrivate(bool p_IsLocked)
        {
            this.Private = p_IsLocked;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.Private);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.Private = p_Reader.GetBool();
        }
    }
}
