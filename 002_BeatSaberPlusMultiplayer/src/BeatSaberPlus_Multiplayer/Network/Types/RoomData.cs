/*
 * Describes one room: ID, type, flags, tags, join code, capacity, host LUID, state with its synced
 * timestamp, selected level and modifiers. Whole-room updates go through CopyValuesSafe(RoomData),
 * which only applies when the RoomIDs match, while each packet overload replaces one slice of
 * fields. Serialize and Deserialize share a fixed positional layout.
 */
using Newtonsoft.Json;
using System.Text;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    internal class RoomData : BNet.ISerializable
    {
        [JsonProperty] internal string RoomID;
        [JsonProperty] internal ERoomType RoomType;
        [JsonProperty] internal ERoomFlag RoomFlags;
        [JsonProperty] internal string Tags;
        [JsonProperty] internal string RoomCode;
        [JsonProperty] internal int MaxPlayers;
        [JsonProperty] internal uint HostLUID;
        [JsonProperty] internal ERoomState State;
        [JsonProperty] internal SyncedTime StateTime;
        [JsonProperty] internal Level SelectedLevel;
        [JsonProperty] internal Modifiers Modifiers;

        internal void InitFrom(RoomData p_Other)
        {
            // Adopts the other RoomID first so the ID check in CopyValuesSafe passes and all
            // fields are copied.
            RoomID = p_Other.RoomID;
            CopyValuesSafe(p_Other);
        }

        internal void CopyValuesSafe(RoomData p_Other)
        {
            // RoomIDs are compared by string value; a null source or a different ID changes
            // nothing.
            if (p_Other == null || p_Other.RoomID != RoomID)
                return;
            RoomType        = p_Other.RoomType;
            RoomFlags       = p_Other.RoomFlags;
            Tags            = p_Other.Tags;
            RoomCode        = p_Other.RoomCode;
            MaxPlayers      = p_Other.MaxPlayers;
            HostLUID        = p_Other.HostLUID;
            State           = p_Other.State;
            StateTime       = p_Other.StateTime;
            SelectedLevel   = p_Other.SelectedLevel;
            Modifiers       = p_Other.Modifiers;
        }

        internal void CopyValuesSafe(ref Packets.SMsgRoomState p_Other)
        {
            // Unlike the PlayerData packet overloads, these apply without a room ID check, so the
            // caller decides which room a packet belongs to.
            State = p_Other.State;
            StateTime = p_Other.StateTime;
        }
        internal void CopyValuesSafe(ref Packets.SMsgRoomSelectedLevel p_Other)
        {
            SelectedLevel = p_Other.SelectedLevel;
        }
        internal void CopyValuesSafe(ref Packets.SMsgRoomModifiers p_Other)
        {
            Modifiers = p_Other.Modifiers;
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.Put(RoomID);
            p_Writer.PutUInt8((byte)RoomType);
            // Flags go out as a full 32-bit value, while type and state use one byte each.
            p_Writer.PutUInt32((uint)RoomFlags);
            p_Writer.Put(Tags);
            p_Writer.Put(RoomCode);
            p_Writer.PutInt32(MaxPlayers);
            p_Writer.PutUInt32(HostLUID);
            p_Writer.PutUInt8((byte)State);
            // StateTime writes its target time plus the sender's clock, which ToLocaleTimeMS later
            // uses for latency correction.
            p_Writer.Put(ref StateTime);
            p_Writer.Put(ref SelectedLevel);
            p_Writer.Put(ref Modifiers);
        }

        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            RoomID = p_Reader.GetString();
            RoomType = (ERoomType)p_Reader.GetUInt8();
            RoomFlags = (ERoomFlag)p_Reader.GetUInt32();
            Tags = p_Reader.GetString();
            RoomCode = p_Reader.GetString();
            MaxPlayers = p_Reader.GetInt32();
            HostLUID = p_Reader.GetUInt32();
            State = (ERoomState)p_Reader.GetUInt8();
            p_Reader.Get(ref StateTime);
            p_Reader.Get(ref SelectedLevel);
            p_Reader.Get(ref Modifiers);
        }
    }
}
