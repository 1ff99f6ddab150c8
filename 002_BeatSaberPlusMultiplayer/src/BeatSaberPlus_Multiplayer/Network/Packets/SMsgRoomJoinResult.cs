/*
 * Server reply to joining a room: optional room data, the list of players and an error string.
 * Room data goes as a presence flag then its body, the players as an Int32 count followed by each
 * entry, and Error comes last. Deserialize reads the same sequence, reusing a preallocated
 * RoomData and rebuilding Players.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    struct SMsgRoomJoinResult : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.SMsgRoomJoinResult);
            }
        }

        private RoomData m_RoomData;
        [JsonProperty]
        internal RoomData RoomData;
        [JsonProperty]
        internal List<PlayerData> Players;
        [JsonProperty]
        internal string Error;

        public SMsgRoomJoinResult()
        {
            m_RoomData  = new RoomData();

            RoomData    = null;
            Players     = new List<PlayerData>();
            Error       = string.Empty;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutBool(RoomData != null);
            if (RoomData != null)
                p_Writer.Put(RoomData);

            p_Writer.PutInt32(Players.Count);
            for (int i = 0; i < Players.Count; ++i)
                p_Writer.Put(Players[i]);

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

            // Clearing first keeps players from an earlier message out of the result.
            Players.Clear();
            // The loop counts down from the value read. For 3, i-- > 0 passes at 3, 2 and 1 and
            // adds three players; a zero or negative count adds none.
            for (int i = p_Reader.GetInt32(); i-- > 0;)
                Players.Add(p_Reader.GetAllocate<PlayerData>());

            Error       = p_Reader.GetString();
        }
    }
}
