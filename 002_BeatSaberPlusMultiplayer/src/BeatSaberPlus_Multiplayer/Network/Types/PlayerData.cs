/*
 * Holds one player's state in a room: identity, live channel pairs, avatar, chosen level and
 * modifiers, ready, spectate and state flags, and live score figures. Each instance is keyed by
 * LUID. The CopyValuesSafe overloads take either a whole PlayerData or one of the per-topic server
 * packets, and apply its fields only when the LUID matches, so an update meant for another player
 * is ignored. InitFrom adopts the other LUID before copying. Serialize and Deserialize share a
 * fixed positional layout.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// As a reference type, every holder of the same instance sees the updates applied through
    /// CopyValuesSafe.
    /// </summary>
    internal class PlayerData : BNet.ISerializable
    {
        [JsonProperty] internal uint LUID;
        [JsonProperty] internal string UserID;
        [JsonProperty] internal string UserName;
        [JsonProperty] internal string FancyUserName;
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

        public PlayerData()
        {
            // Only LiveChannels is allocated here; the other fields keep their defaults, so UserID
            // and both name strings stay null until Deserialize or a copy fills them.
            LiveChannels = new List<(string, string)>();
        }

        internal void InitFrom(PlayerData p_Other)
        {
            // Takes the other LUID first so the guard in CopyValuesSafe passes and every value is
            // copied; calling CopyValuesSafe on a fresh instance with LUID 0 copies nothing unless
            // the source's LUID is also 0.
            LUID = p_Other.LUID;
            CopyValuesSafe(p_Other);
        }

        internal void CopyValuesSafe(PlayerData p_Other)
        {
            // A null source or a different LUID leaves this instance unchanged, and the caller
            // gets no signal.
            if (p_Other == null || p_Other.LUID != LUID)
                return;

            UserID              = p_Other.UserID;
            UserName            = p_Other.UserName;
            FancyUserName       = p_Other.FancyUserName;
            // Copies the pairs into this instance's own list instead of taking the other list, so
            // the two objects never share one list.
            LiveChannels_CopyValuesSafe(p_Other.LiveChannels);
            // AvatarData is a struct, so this assignment is a value copy.
            AvatarData          = p_Other.AvatarData;
            SelectedLevel       = p_Other.SelectedLevel;
            Modifiers           = p_Other.Modifiers;
            IsReady             = p_Other.IsReady;
            Spectate            = p_Other.Spectate; 
            State               = p_Other.State;
            StateProgress       = p_Other.StateProgress;
            Score               = p_Other.Score;
            Accuracy            = p_Other.Accuracy;
            HitCount            = p_Other.HitCount;
            MissCount           = p_Other.MissCount;
            Combo               = p_Other.Combo;
            MaxCombo            = p_Other.MaxCombo;
            Failed              = p_Other.Failed;
            Deleted             = p_Other.Deleted;
        }

        internal void CopyValuesSafe(ref Packets.SMsgRoomPlayerSelectedLevel p_Other)
        {
            // Each packet overload updates only its own slice of fields and, like the PlayerData
            // overload, drops packets whose LUID names a different player.
            if (p_Other.LUID != LUID)
                return;
            SelectedLevel       = p_Other.SelectedLevel;
        }
        internal void CopyValuesSafe(ref Packets.SMsgRoomPlayerState p_Other)
        {
            if (p_Other.LUID != LUID)
                return;
            IsReady             = p_Other.IsReady;
            Spectate            = p_Other.Spectate;
            State               = p_Other.State;
            StateProgress       = p_Other.StateProgress;
            // The state packet also carries the player's live channels, which replace the current
            // ones in full.
            LiveChannels_CopyValuesSafe(p_Other.LiveChannels);
        }
        internal void CopyValuesSafe(ref Packets.SMsgRoomPlayerScore p_Other)
        {
            if (p_Other.LUID != LUID)
                return;
            Score               = p_Other.Score;
            Accuracy            = p_Other.Accuracy;
            HitCount            = p_Other.HitCount;
            MissCount           = p_Other.MissCount;
            Combo               = p_Other.Combo;
            MaxCombo            = p_Other.MaxCombo;
            Failed              = p_Other.Failed;
            Deleted             = p_Other.Deleted;
        }
        internal void CopyValuesSafe(ref Packets.SMsgRoomPlayerModifiers p_Other)
        {
            if (p_Other.LUID != LUID)
                return;
            Modifiers           = p_Other.Modifiers;
        }
        internal void LiveChannels_CopyValuesSafe(List<(string, string)> p_Other)
        {
            // Null or empty input leaves the list empty; otherwise the pairs replace the old
            // contents in their order. The entries are value tuples of strings, so the copies
            // share no mutable data.
            LiveChannels.Clear();
            if (p_Other?.Count > 0)
                LiveChannels.AddRange(p_Other);
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
            p_Writer.Put(UserID);
            p_Writer.Put(UserName);
            p_Writer.Put(FancyUserName);
            // The count goes out as one byte, so at most 255 channel pairs fit the format.
            p_Writer.PutUInt8((byte)LiveChannels.Count);
            for (int l_I = 0; l_I < LiveChannels.Count; ++l_I)
            {
                p_Writer.Put(LiveChannels[l_I].Item1);
                p_Writer.Put(LiveChannels[l_I].Item2);
            }
            p_Writer.Put(ref AvatarData);
            p_Writer.Put(ref SelectedLevel);
            p_Writer.Put(ref Modifiers);
            p_Writer.PutBool(IsReady);
            p_Writer.PutBool(Spectate);
            p_Writer.PutUInt8((byte)State);
            p_Writer.PutFloat(StateProgress);
            p_Writer.PutUInt32(Score);
            p_Writer.PutFloat(Accuracy);
            p_Writer.PutUInt16(HitCount);
            p_Writer.PutUInt16(MissCount);
            p_Writer.PutUInt16(Combo);
            p_Writer.PutUInt16(MaxCombo);
            p_Writer.PutBool(Failed);
            p_Writer.PutBool(Deleted);
        }
        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            // Reads the same sequence Serialize writes, LUID first. Unlike CopyValuesSafe it
            // overwrites the LUID, so the instance takes whatever identity the stream carries.
            LUID = p_Reader.GetUInt32();
            UserID = p_Reader.GetString();
            UserName = p_Reader.GetString();
            FancyUserName = p_Reader.GetString();
            // Clears first so a reused instance does not keep channels from an earlier read.
            LiveChannels.Clear();
            byte l_Count = p_Reader.GetUInt8();
            for (int l_I = 0; l_I < l_Count; ++l_I)
                LiveChannels.Add(new(p_Reader.GetString(), p_Reader.GetString()));
            p_Reader.Get(ref AvatarData);
            p_Reader.Get(ref SelectedLevel);
            p_Reader.Get(ref Modifiers);
            IsReady = p_Reader.GetBool();
            Spectate = p_Reader.GetBool();
            State = (EPlayerState)p_Reader.GetUInt8();
            StateProgress = p_Reader.GetFloat();
            Score = p_Reader.GetUInt32();
            Accuracy = p_Reader.GetFloat();
            HitCount = p_Reader.GetUInt16();
            MissCount = p_Reader.GetUInt16();
            Combo = p_Reader.GetUInt16();
            MaxCombo = p_Reader.GetUInt16();
            Failed = p_Reader.GetBool();
            Deleted = p_Reader.GetBool();
        }
    }
}
