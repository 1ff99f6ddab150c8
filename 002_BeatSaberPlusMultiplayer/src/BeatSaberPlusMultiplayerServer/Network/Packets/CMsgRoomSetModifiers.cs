/*
 * Client packet that carries a full Modifiers value for the room. Serialize passes it to the
 * writer's generic Put and Deserialize reads it with Get<Modifiers>, so the Modifiers type decides
 * the bytes on the wire.
 */
using CP_SDK_LiteNetLib.Utils;
using BeatSaberPlusMultiplayerServer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    struct CMsgRoomSetModifiers : INetSerializable
    {
        [JsonProperty] internal Modifiers Modifiers;

        /// <summary>
        /// Starts from default(Modifiers), so a packet built without arguments carries that type's
        /// default value.
        /// </summary>
        public CMsgRoomSetModifiers()
        {
            this.Modifiers = default(Modifiers);
        }

        internal CMsgRoomSetModifiers(Modifiers p_Modifiers)
        {
            this.Modifiers = p_Modifiers;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(Modifiers);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.Modifiers = p_Reader.Get<Modifiers>();
        }
    }
}
