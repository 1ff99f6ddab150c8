/*
 * Server packet that tells the room which Level one player has selected. It carries the player's
 * LUID first as a uint, then the Level through the generic Put and Get.
 */
using CP_SDK_LiteNetLib.Utils;
using BeatSaberPlusMultiplayerServer.Network.Types;
using Newtonsoft.Json;
using System;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomPlayerSelectedLevel : INetSerializable
    {
        [JsonProperty] internal UInt32  LUID;
        [JsonProperty] internal Level   SelectedLevel;

        /// <summary>
        /// Starts with LUID 0 and default(Level) until the constructor or Deserialize sets them.
        /// </summary>
        public SMsgRoomPlayerSelectedLevel()
        {
            this.LUID = 0;
            this.SelectedLevel = default(Level);
        }

        /// <summary>
        /// Takes the Level by ref and assigns it, together with the LUID of the player who chose
        /// it.
        /// </summary>
        internal SMsgRoomPlayerSelectedLevel(UInt32 p_LUID, ref Level p_SelectedLevel)
        {
            this.LUID = p_LUID;
            this.SelectedLevel = p_SelectedLevel;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.LUID);
            p_Writer.Put(this.SelectedLevel);
        }

        /// <summary>
        /// The read order is LUID then Level, which mirrors Serialize, so the LUID comes first on
        /// the wire.
        /// </summary>
        public void Deserialize(NetDataReader p_Reader)
        {
            this.LUID = p_Reader.GetUInt();
            this.SelectedLevel = p_Reader.Get<Level>();
        }
    }
}
