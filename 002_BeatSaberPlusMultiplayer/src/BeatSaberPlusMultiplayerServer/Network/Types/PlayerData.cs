/*
 * Holds the full state of one player in a room: identity, live channels, avatar, chosen level,
 * modifiers, readiness and live score. It is sent whole through Serialize and Deserialize. The
 * CopyValuesSafe overloads merge partial updates into an existing instance, and each acts only
 * when the source carries the same LUID. The identity strings and avatar data are set only through
 * Deserialize or direct assignment, never through CopyValuesSafe.
 */
using BeatSaberPlusMultiplayerServer.Network.Packets;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal class PlayerData : INetSerializable
    {
        /// <summary>
        /// LUID is the key that every CopyValuesSafe overload checks before changing anything.
        /// </summary>
        [JsonProperty] internal uint LUID;

        [JsonProperty] internal string UserID;
        [JsonProperty] internal string UserName;
        [JsonProperty] internal string FancyUserName;

        /// <summary>
        /// Each entry is a pair of strings, written to the wire as Item1 then Item2.
        /// </summary>
        [JsonProperty] internal List<(string, string)> LiveChannels;

        [JsonProperty] internal PlayerAvatarData AvatarData;

        [JsonProperty] internal Level SelectedLevel;

        [JsonProperty] internal Modifiers Modifiers;
        
        [JsonProperty] internal bool IsReady;
        [JsonProperty] internal bool Spectate;
        [JsonProperty] internal EPlayerState State;
        [JsonProperty] internal float StateProgress;

        [JsonProperty] internal uint Score;
        [JsonProperty] internal float Accuracy;
        [JsonProperty] internal ushort HitCount;
        [JsonProperty] internal ushort MissCount;
        [JsonProperty] internal ushort Combo;
        [JsonProperty] internal ushort MaxCombo;
        [JsonProperty] internal bool Failed;
        [JsonProperty] internal bool Deleted;

        public PlayerData() => LiveChannels = new List<(string, string)>();

        /// <summary>
        /// Returns without change when p_Other is null or belongs to another LUID. It copies all
        /// mutable room state but leaves UserID, UserName, FancyUserName and AvatarData untouched.
        /// LiveChannels is refilled in place rather than replaced, so this instance never shares
        /// the other player's list, and anyone holding this list sees the new entries.
        /// </summary>
        internal void CopyValuesSafe(PlayerData p_Other)
        {
            if (p_Other == null || p_Other.LUID != LUID)
                return;

            if (LiveChannels == null)
                LiveChannels = new List<(string, string)>();

            LiveChannels.Clear();
            if (p_Other.LiveChannels != null)
                LiveChannels.AddRange(p_Other.LiveChannels);

            SelectedLevel = p_Other.SelectedLevel;
            Modifiers = p_Other.Modifiers;

            IsReady = p_Other.IsReady;
            Spectate = p_Other.Spectate;
            State = p_Other.State;
            StateProgress = p_Other.StateProgress;

            Score = p_Other.Score;
            Accuracy = p_Other.Accuracy;
            HitCount = p_Other.HitCount;
            MissCount = p_Other.MissCount;
            Combo = p_Other.Combo;
            MaxCombo = p_Other.MaxCombo;
            Failed = p_Other.Failed;
            Deleted = p_Other.Deleted;
        }

        /// <summary>
        /// Each packet overload below follows the same rule: it ignores the message unless the LUID
        /// matches, then copies only the fields it reads from that message.
        /// </summary>
        internal void CopyValuesSafe(ref SMsgRoomPlayerSelectedLevel p_Other)
        {
            if (p_Other.LUID != LUID)
                return;

            SelectedLevel = p_Other.SelectedLevel;
        }

        /// <summary>
        /// Besides readiness and state, this message also replaces the live channel list, which is
        /// refilled in place as in the full copy.
        /// </summary>
        internal void CopyValuesSafe(ref SMsgRoomPlayerState p_Other)
        {
            if (p_Other.LUID != LUID)
                return;

            IsReady = p_Other.IsReady;
            Spectate = p_Other.Spectate;
            State = p_Other.State;
            StateProgress = p_Other.StateProgress;

            if(LiveChannels == null)
                LiveChannels = new List<(string, string)>();

            LiveChannels.Clear();
            if (p_Other.LiveChannels != null)
                LiveChannels.AddRange(p_Other.LiveChannels);
        }

        internal void CopyValuesSafe(ref SMsgRoomPlayerScore p_Other)
        {
            if (p_Other.LUID != LUID)
                return;

            Score = p_Other.Score;
            Accuracy = p_Other.Accuracy;
            HitCount = p_Other.HitCount;
            MissCount = p_Other.MissCount;
            Combo = p_Other.Combo;
            MaxCombo = p_Other.MaxCombo;
            Failed = p_Other.Failed;
            Deleted = p_Other.Deleted;
        }

        internal void CopyValuesSafe(ref SMsgRoomPlayerModifiers p_Other)
        {
            if (p_Other.LUID != LUID)
                return;

            Modifiers = p_Other.Modifiers;
        }

        /// <summary>
        /// Writes LUID, the three name strings, a one-byte channel count followed by each pair,
        /// then the avatar, level, and modifiers as one packed int. After that come the four state
        /// values, with State as one byte, and then the score fields. Example: two channels produce
        /// the byte 2 followed by four strings.
        /// </summary>
        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(LUID);

            p_Writer.Put(UserID);
            p_Writer.Put(UserName);
            p_Writer.Put(FancyUserName);

            if (LiveChannels == null)
                LiveChannels = new List<(string, string)>();

            p_Writer.Put((byte)LiveChannels.Count);
            if (LiveChannels != null)
                for (int l_I = 0; l_I < LiveChannels.Count; ++l_I)
                {
                    p_Writer.Put(LiveChannels[l_I].Item1);
                    p_Writer.Put(LiveChannels[l_I].Item2);
                }

            p_Writer.Put(AvatarData);

            p_Writer.Put(SelectedLevel);

            p_Writer.Put(Modifiers);

            p_Writer.Put(IsReady);
            p_Writer.Put(Spectate);
            p_Writer.Put((byte)State);
            p_Writer.Put(StateProgress);

            p_Writer.Put(Score);
            p_Writer.Put(Accuracy);
            p_Writer.Put(HitCount);
            p_Writer.Put(MissCount);
            p_Writer.Put(Combo);
            p_Writer.Put(MaxCombo);
            p_Writer.Put(Failed);
            p_Writer.Put(Deleted);
        }

        /// <summary>
        /// Mirrors Serialize field for field. The channel count byte decides how many string pairs
        /// are read, and the existing list is cleared and reused instead of reallocated.
        /// </summary>
        public void Deserialize(NetDataReader p_Reader)
        {
            LUID = p_Reader.GetUInt();

            UserID = p_Reader.GetString();
            UserName = p_Reader.GetString();
            FancyUserName = p_Reader.GetString();

            byte l_LiveChannelCount = p_Reader.GetByte();
            if (LiveChannels == null)
                LiveChannels = new List<(string, string)>();

            LiveChannels.Clear();
            for (int l_I = 0; l_I < l_LiveChannelCount; ++l_I)
                LiveChannels.Add((p_Reader.GetString(), p_Reader.GetString()));

            AvatarData = p_Reader.Get<PlayerAvatarData>();

            SelectedLevel = p_Reader.Get<Level>();

            Modifiers = p_Reader.Get<Modifiers>();

            IsReady = p_Reader.GetBool();
            Spectate = p_Reader.GetBool();
            // State travels as a single byte and is cast straight back to EPlayerState from that
            // byte value.
            State = (EPlayerState)p_Reader.GetByte();
            StateProgress = p_Reader.GetFloat();

            Score = p_Reader.GetUInt();
            Accuracy = p_Reader.GetFloat();
            HitCount = p_Reader.GetUShort();
            MissCount = p_Reader.GetUShort();
            Combo = p_Reader.GetUShort();
            MaxCombo = p_Reader.GetUShort();
            Failed = p_Reader.GetBool();
            Deleted = p_Reader.GetBool();
        }
    }
}
