/*
 * Server reply to a join request that carries the room, the list of players already in it, and an
 * error text. A presence flag goes before RoomData and an int count goes before the players, and
 * Error always comes last. The error factory leaves Players null, which is sent as a count of
 * zero.
 */
using System.Collections.Generic;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomJoinResult : INetSerializable
    {
        [JsonProperty] internal RoomData RoomData;
        [JsonProperty] internal List<PlayerData> Players;
        [JsonProperty] internal string Error;

        /// <summary>
        /// Starts Players as an empty list rather than null.
        /// </summary>
        public SMsgRoomJoinResult()
        {
            this.RoomData = null;
            this.Players = new List<PlayerData>();
            this.Error = string.Empty;
        }

        /// <summary>
        /// The caller's list is stored as given, so it must not be changed before Serialize runs.
        /// </summary>
        static internal SMsgRoomJoinResult GetSuccessResponse(RoomData p_RoomData, List<PlayerData> p_Players)
        {
            return new SMsgRoomJoinResult { RoomData = p_RoomData, Players = p_Players, Error = "" };
        }

        static internal SMsgRoomJoinResult GetErrorResponse(string p_Error)
        {
            return new SMsgRoomJoinResult { RoomData = null, Players = null, Error = p_Error };
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(RoomData != null);
            if (RoomData != null)
            {
                p_Writer.Put(RoomData);
            }

            // A null list and an empty list both produce a count of 0, so the receiver cannot tell
            // them apart. Example: three players write 3 and then three PlayerData entries.
            p_Writer.Put(Players?.Count ?? 0);
            if (Players != null)
            {
                foreach (var l_Player in Players)
                {
                    p_Writer.Put(l_Player);
                }
            }

            p_Writer.Put(this.Error);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            if (p_Reader.GetBool() == true)
            {
                RoomData = p_Reader.Get<RoomData>();
            }
            else
            {
                RoomData = null;
            }

            // The count is read before the list is prepared, so a new list can be sized for it. An
            // existing list is cleared and reused, so entries from an earlier read do not remain.
            int l_Count = p_Reader.GetInt();
            if (Players == null)
            {
                Players = new List<PlayerData>(l_Count);
            }
            else
            {
                Players.Clear();
            }

            for (int l_i = 0; l_i < l_Count; ++l_i)
            {
                Players.Add(p_Reader.Get<PlayerData>());
            }

            // Error is read last, which matches where Serialize writes it.
            this.Error = p_Reader.GetString();
        }
    }
}
