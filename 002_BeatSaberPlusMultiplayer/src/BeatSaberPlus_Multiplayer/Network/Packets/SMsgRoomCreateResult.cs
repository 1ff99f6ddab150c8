/*
 * Server reply to a room-creation request, carrying optional room data, optional player data and
 * an error string. Each optional part goes on the wire as a bool presence flag followed by its
 * body when present, and the error string always ends the message. Deserialize reuses the
 * instances held in the private fields rather than creating new ones for each message.
 */
using System.Text;
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    struct SMsgRoomCreateResult : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.SMsgRoomCreateResult);
            }
        }

        /// <summary>
        /// These are private and lack JsonProperty, so Newtonsoft's JSON output skips these reuse
        /// buffers.
        /// </summary>
        private RoomData m_RoomData;
        private PlayerData m_PlayerData;

        [JsonProperty]
        internal RoomData RoomData;
        [JsonProperty]
        internal PlayerData PlayerData;
        [JsonProperty]
        internal string Error;

        public SMsgRoomCreateResult()
        {
            m_RoomData  = new RoomData();
            m_PlayerData = new PlayerData();

            RoomData    = null;
            PlayerData  = null;
            Error       = string.Empty;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            // Example: with no room and a player present, the writes are false, true, the player
            // body, then Error.
            p_Writer.PutBool(RoomData != null);
            if (RoomData != null)
                p_Writer.Put(RoomData);

            p_Writer.PutBool(PlayerData != null);
            if (PlayerData != null)
                p_Writer.Put(PlayerData);

            p_Writer.Put(Error);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            if (p_Reader.GetBool())
            {
                RoomData    = m_RoomData;
                p_Reader.FillAllocated(RoomData);
            }
            else
                RoomData    = null;

            if (p_Reader.GetBool())
            {
                PlayerData  = m_PlayerData;
                p_Reader.FillAllocated(PlayerData);
            }
            else
                PlayerData  = null;

            Error           = p_Reader.GetString();
        }
    }
}
