/*
 * Identifies a chosen level by ID, characteristic and difficulty byte. It is sent as two strings
 * plus one byte and has value equality, so two selections can be compared or used as dictionary
 * keys.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using System;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct Level : INetSerializable, IEquatable<Level>
    {
        [JsonProperty]
        internal string LevelID { get; set; }

        [JsonProperty]
        internal string CharacteristicSO { get; set; }

        [JsonProperty]
        internal byte Diff { get; set; }

        /// <summary>
        /// Starts both strings empty rather than null. A default(Level) skips this constructor and
        /// leaves them null.
        /// </summary>
        public Level()
        {
            LevelID = string.Empty;
            CharacteristicSO = string.Empty;
            Diff = 0;
        }

        internal Level(string p_SelectedLevelID, string p_SelectedCharacteristicSO, byte p_SelectedDiff)
        {
            LevelID = p_SelectedLevelID;
            CharacteristicSO = p_SelectedCharacteristicSO;
            Diff = p_SelectedDiff;
        }

        /// <summary>
        /// The field order here must match Deserialize: LevelID, CharacteristicSO, then Diff.
        /// </summary>
        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(LevelID);
            p_Writer.Put(CharacteristicSO);
            p_Writer.Put(Diff);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            LevelID = p_Reader.GetString();
            CharacteristicSO = p_Reader.GetString();
            Diff = p_Reader.GetByte();
        }

        /// <summary>
        /// Returns false for null or any non-Level object. Otherwise all three fields must match,
        /// and the string comparisons are ordinal and case-sensitive.
        /// </summary>
        public override bool Equals(object p_Other)
        {
            if (p_Other is null || !(p_Other is Level))
                return false;

            Level l_Right = (Level)p_Other;
            return
                Diff == l_Right.Diff &&
                LevelID == l_Right.LevelID &&
                CharacteristicSO == l_Right.CharacteristicSO;
        }

        bool IEquatable<Level>.Equals(Level p_Other) =>
            Diff == p_Other.Diff &&
            LevelID == p_Other.LevelID &&
            CharacteristicSO == p_Other.CharacteristicSO;

        public static bool operator ==(Level p_Left, Level p_Right) => p_Left.Equals(p_Right);

        public static bool operator !=(Level p_Left, Level p_Right) => !(p_Left.Equals(p_Right));

        /// <summary>
        /// Hashes the same three fields that equality compares, so equal levels always produce
        /// equal hash codes.
        /// </summary>
        public override int GetHashCode() => (LevelID, CharacteristicSO, Diff).GetHashCode();
    }
}
