/*
 * Server packet that relays one player's Modifiers to the room. The sender is identified by LUID,
 * which goes first as a uint and is followed by the Modifiers value through the generic Put and
 * Get.
 */
using CP_SDK_LiteNetLib.Utils;
using BeatSaberPlusMultiplayerServer.Network.Types;
using Newtonsoft.Json;
using System;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomPlayerModifiers : INetSerializable
    {
        [JsonProperty] internal UInt32 LUID;
        [JsonProperty] internal Modifiers Modifiers;

        public SMsgRoomPlayerModifiers()
        {
            this.LUID = 0;
            this.Modifiers = default(Modifiers);
        }

        /// <summary>
        /// Takes the Modifiers by ref and assigns it together with the sender's LUID.
        /// </summary>
        internal SMsgRoomPlayerModifiers(UInt32 p_LUID, ref Modifiers p_Modifiers)
        {
            this.LUID = p_LUID;
            this.Modifiers = p_Modifiers;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(LUID);
            p_Writer.Put(this.Modifiers);
        }

        /// <summary>
        /// Reads the LUID first and then Modifiers, because the receiver must know whose modifiers
        /// they are in the same order Serialize wrote them.
        /// </summary>
        public void Deserialize(NetDataReader p_Reader)
        {
            this.LUID = p_Reader.GetUInt();
            this.Modifiers = p_Reader.Get<Modifiers>();
        }
    }
}
