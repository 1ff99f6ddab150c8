using System;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// Song difficulty entry
    /// </summary>
    struct Level : BNet.ISerializable, IEquatable<Level>
    {
#pragma warning disable CS0649
        /// <summary>
        /// Level ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        internal string LevelID { get; set; }

        /// <summary>
        /// CharacteristicSO string, GUID from the CharacteristicSO object
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        internal string CharacteristicSO { get; set; }

        /// <summary>
        /// Difficulty
        /// max value is BeatmapDifficulty.ExpertPlus (0b100), use 3 bits
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        internal byte Diff { get; set; }
#pragma warning restore CS0649

        /// <summary>
        /// Initialize the Level struct
        /// </summary>
        public Level()
        {
            // Empty strings rather than null, so Serialize and equality never meet null from this
            // constructor.
            LevelID = string.Empty;
            CharacteristicSO = string.Empty;
            Diff = 0;
        }

        /// <summary>
        /// Initialize the Level struct
        /// </summary>
        /// <param name="p_SelectedLevelID">PreviewDifficultyBeatmapSet.previewDifficultyBeatmap.level.levelID</param>
        /// <param name="p_SelectedCharacteristicSO">PreviewDifficultyBeatmapSet.beatmapCharacteristic.serializedName</param>
        /// <param name="p_SelectedDiff">(byte)PreviewDifficultyBeatmapSet.previewDifficultyBeatmap.difficulty</param>
        internal Level(string p_SelectedLevelID, string p_SelectedCharacteristicSO, byte p_SelectedDiff)
        {
            LevelID = p_SelectedLevelID;
            CharacteristicSO = p_SelectedCharacteristicSO;
            Diff = p_SelectedDiff;
        }

        /// <summary>
        /// BinaryWritter serializer
        /// </summary>
        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            // The field order LevelID, CharacteristicSO, Diff is the wire format and must match
            // Deserialize exactly.
            p_Writer.Put(LevelID);
            p_Writer.Put(CharacteristicSO);
            // Written as a whole byte, even though the difficulty only needs 3 bits.
            p_Writer.PutUInt8(Diff);
        }

        /// <summary>
        /// BinaryReader deserializer
        /// </summary>
        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            LevelID = p_Reader.GetString();
            CharacteristicSO = p_Reader.GetString();
            Diff = p_Reader.GetUInt8();
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="p_Other"> Struct to compare </param>
        /// <returns>True if they match, false otherwise</returns>
        public override bool Equals(object p_Other)
        {
            // Boxed values that are not a Level, and null, are never equal.
            if (p_Other == null || false == p_Other is Level)
                return false;
            return ((IEquatable<Level>)this).Equals((Level)p_Other);
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="p_Other"> Struct to compare </param>
        /// <returns>True if they match, false otherwise</returns>
        bool IEquatable<Level>.Equals(Level p_Other)
        {
            // Strings are compared ordinally and case-sensitively, so IDs that differ only in case
            // are different levels.
            if (
                 /* Value */ Diff != p_Other.Diff
                 /* String    */ || LevelID != p_Other.LevelID
                 /* Guid      */ || CharacteristicSO != p_Other.CharacteristicSO
             )
                return false;
            return true;
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        public static bool operator ==(Level p_Left, Level p_Right)
        {
            return p_Left.Equals(p_Right);
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        public static bool operator !=(Level p_Left, Level p_Right)
        {
            return !p_Left.Equals(p_Right);
        }

        /// <summary>
        /// Hash code generator
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Uses the same three fields as equality, so equal Levels always hash alike.
            return (LevelID, CharacteristicSO, Diff).GetHashCode();
        }
    }
}
