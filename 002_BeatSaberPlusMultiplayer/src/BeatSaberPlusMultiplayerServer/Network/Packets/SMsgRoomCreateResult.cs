/*
 * Server reply to a room creation request that carries the created room, the creator's player data
 * and an error text. The two factories fill either both objects with an empty Error, or only Error
 * with both objects null. Each object on the wire has a bool in front of it that says whether it
 * is present, so Deserialize can restore nulls.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomCreateResult : INetSerializable
    {
        [JsonProperty] internal RoomData RoomInfo;
        [JsonProperty] internal PlayerData PlayerInfo;
        [JsonProperty] internal string Error;

        public SMsgRoomCreateResult()
        {
            this.RoomInfo = null;
            this.PlayerInfo = null;
            this.Error = string.Empty;
        }

        /// <summary>
        /// A success reply sets Error to empty, so receivers can use an empty Error to tell success
        /// from failure.
        /// </summary>
        static internal SMsgRoomCreateResult GetSuccessResponse(RoomData p_RoomInfo, PlayerData p_PlayerInfo)
        {
            return new SMsgRoomCreateResult { RoomInfo = p_RoomInfo, PlayerInfo = p_PlayerInfo, Error = "" };
        }

        static internal SMsgRoomCreateResult GetErrorResponse(string p_Error)
        {
            return new SMsgRoomCreateResult { RoomInfo = null, PlayerInfo = null, Error = p_Error };
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            // Example: an error reply writes false, then false, then the error string. No RoomData
            // or PlayerData bytes follow either flag.
            p_Writer.Put(RoomInfo != null);
            if (RoomInfo != null)
            {
                p_Writer.Put(RoomInfo);
            }

            // The second presence flag comes after the room bytes, so the reader must take the
            // room bytes before it checks this flag.
            p_Writer.Put(PlayerInfo != null);
            if (PlayerInfo != null)
            {
                p_Writer.Put(PlayerInfo);
            }

            p_Writer.Put(this.Error);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            // Reads each flag in the same order Serialize wrote it, and a false flag puts null
            // back instead of reading an object.
            if (p_Reader.GetBool() == true)
            {
                RoomInfo = p_Reader.Get<RoomData>();
            }
            else
            {
                RoomInfo = null;
            }

            if (p_Reader.GetBool() == true)
            {
                PlayerInfo = p_Reader.Get<PlayerData>();
            }
            else
            {
                PlayerInfo = null;
            }

            this.Error = p_Reader.GetString();
        }
    }
}
