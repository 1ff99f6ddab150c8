/*
 * Carries the game's gameplay modifier set over the network as one packed 32-bit integer and
 * converts it to and from GameplayModifiers. GetAsPacked puts each field at a fixed bit offset and
 * Deserialize reads the same offsets back, so the two must always change together; Serialize
 * writes that integer. GetTagList builds a space-separated string of short modifier tags and
 * caches it separately with and without the no-fail tag. Deserialize clears both caches so the
 * tags reflect the newly read values.
 */
namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// GameplayModifiers serializable
    /// | Total bits: 27 |
    ///    | part  |   | nbits |   | offset |   | mask       |   | type  |
    /// [ status energy     4        0       (15 << 0)   integer ] 
    /// [ insta fail        1        6      (1 << 6)    bool    ]
    /// [ fail on clash     1        7      (1 << 7)    bool    ]
    /// [ enobs type        4        8      (15 << 8)   integer ]
    /// [ no bombs          1        13     (1 << 13)   bool    ]
    /// [ fast notes        1        14     (1 << 14)   bool    ]
    /// [ strict angles     1        15     (1 << 15)   bool    ]
    /// [ disappr. arrows   1        16     (1 << 16)   bool    ]
    /// [ ghost notes       1        17     (1 << 17)   bool    ]
    /// [ song speed        4        18     (15 << 18)  integer ]
    /// [ no arrows         1        22     (1 << 22)   bool    ]
    /// [ no fail on 0HP    1        23     (1 << 23)   bool    ]
    /// [ pro mode          1        24     (1 << 24)   bool    ]
    /// [ zen mode          1        25     (1 << 25)   bool    ]
    /// [ small cubes       1        26     (1 << 26)   bool    ]
    /// </summary>
    struct Modifiers : BNet.ISerializable
    {
        // Precalculated tag lists
        private string m_Cache1 = null;
        /// <summary>
        /// m_Cache1 holds the tag list that includes NF, and m_Cache2 the list without it. A null
        /// or empty value means the list is rebuilt.
        /// </summary>
        private string m_Cache2 = null;

#pragma warning disable CS0649
        [Newtonsoft.Json.JsonProperty]
        internal int energyType;
        [Newtonsoft.Json.JsonProperty]
        internal bool noFailOn0Energy;
        [Newtonsoft.Json.JsonProperty]
        internal bool instaFail;
        [Newtonsoft.Json.JsonProperty]
        internal bool failOnSaberClash;
        [Newtonsoft.Json.JsonProperty]
        internal int enabledObstacleType;
        [Newtonsoft.Json.JsonProperty]
        internal bool fastNotes;
        [Newtonsoft.Json.JsonProperty]
        internal bool strictAngles;
        [Newtonsoft.Json.JsonProperty]
        internal bool disappearingArrows;
        [Newtonsoft.Json.JsonProperty]
        internal bool ghostNotes;
        [Newtonsoft.Json.JsonProperty]
        internal bool noBombs;
        [Newtonsoft.Json.JsonProperty]
        internal int songSpeed;
        [Newtonsoft.Json.JsonProperty]
        internal bool noArrows;
        [Newtonsoft.Json.JsonProperty]
        internal bool proMode;
        [Newtonsoft.Json.JsonProperty]
        internal bool zenMode;
        [Newtonsoft.Json.JsonProperty]
        internal bool smallCubes;
#pragma warning restore CS0649

        /// <summary>
        /// Sets every field to zero or false, so the energy, obstacle and speed values all start at
        /// 0.
        /// </summary>
        public Modifiers()
        {
            m_Cache1 = null;
            m_Cache2 = null;

            energyType = 0;
            noFailOn0Energy = false;
            instaFail = false;
            failOnSaberClash = false;
            enabledObstacleType = 0;
            fastNotes = false;
            strictAngles = false;
            disappearingArrows = false;
            ghostNotes = false;
            noBombs = false;
            songSpeed = 0;
            noArrows = false;
            proMode = false;
            zenMode = false;
            smallCubes = false;
        }

        /// <summary>
        /// BinaryWriter serializer
        /// </summary>
        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            // Only the packed bits are written; the cached tag strings are never sent.
            p_Writer.PutInt32(GetAsPacked());
        }

        /// <summary>
        /// BinaryReader deserializer
        /// </summary>
        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            // Example: 0x00040041 decodes to energyType 1 (bits 0–3), instaFail true (bit 6) and
            // songSpeed 1 (bits 18–21), with every other flag false.
            int l_Value = p_Reader.GetInt32();

            // Four-bit integer fields hold 0 to 15. Bits 4, 5, 12 and 27 and above are neither
            // read nor written.
            energyType = (l_Value >> 0) & 15;
            instaFail = (l_Value & (1 << 6)) != 0;
            failOnSaberClash = (l_Value & (1 << 7)) != 0;
            enabledObstacleType = (l_Value >> 8) & 15;
            noBombs = (l_Value & (1 << 13)) != 0;
            fastNotes = (l_Value & (1 << 14)) != 0;
            strictAngles = (l_Value & (1 << 15)) != 0;
            disappearingArrows = (l_Value & (1 << 16)) != 0;
            ghostNotes = (l_Value & (1 << 17)) != 0;
            songSpeed = (l_Value >> 18) & 15;
            noArrows = (l_Value & (1 << 22)) != 0;
            noFailOn0Energy = (l_Value & (1 << 23)) != 0;
            proMode = (l_Value & (1 << 24)) != 0;
            zenMode = (l_Value & (1 << 25)) != 0;
            smallCubes = (l_Value & (1 << 26)) != 0;

            /* Invalidate Cache */
            m_Cache1 = null;
            m_Cache2 = null;
        }

        /// <summary>
        /// Returns a packed int with the underlying value for accessing/assigning modifiers.
        /// </summary>
        internal int GetAsPacked()
        {
            // Each integer field is masked to 4 bits before shifting, so a larger value loses its
            // high bits: songSpeed 17 packs as 1. Example: instaFail true with songSpeed 2 gives
            // 64 | (2 << 18) = 524352.
            return 0
              | (energyType & 15) << 0
              | (instaFail ? (1 << 6) : 0)
              | (failOnSaberClash ? (1 << 7) : 0)
              | (enabledObstacleType & 15) << 8
              | (noBombs ? (1 << 13) : 0)
              | (fastNotes ? (1 << 14) : 0)
              | (strictAngles ? (1 << 15) : 0)
              | (disappearingArrows ? (1 << 16) : 0)
              | (ghostNotes ? (1 << 17) : 0)
              | (songSpeed & 15) << 18
              | (noArrows ? (1 << 22) : 0)
              | (noFailOn0Energy ? (1 << 23) : 0)
              | (proMode ? (1 << 24) : 0)
              | (zenMode ? (1 << 25) : 0)
              | (smallCubes ? (1 << 26) : 0)
              ;
        }

        /// <summary>
        /// Get the actual tag list based on the given options!
        /// </summary>
        /// <param name="p_IncludeNoFail">Should we include the NF option?</param>
        internal string GetTagList(bool p_IncludeNoFail)
        {
            // p_IncludeNoFail selects the cache and build path; the two lists differ only by the
            // leading NF tag.
            if (p_IncludeNoFail)
            {
                // An empty list counts as not cached, so a set with no tagged modifiers is rebuilt
                // on every call.
                if (string.IsNullOrEmpty(m_Cache1) == false)
                    return m_Cache1;

                m_Cache1 = "";

                // A tag gets a leading space only when the string already has content, so there is
                // no leading or trailing space: NF with fast notes and song speed 2 gives "NF FN
                // SS".
                if (noFailOn0Energy == true)
                    m_Cache1 += (m_Cache1.Length > 0) ? " NF" : "NF";
                if (instaFail == true)
                    m_Cache1 += (m_Cache1.Length > 0) ? " 1L" : "1L";
                // Only energyType 1 adds 4L; every other value adds no energy tag.
                if (energyType == 1)
                    m_Cache1 += (m_Cache1.Length > 0) ? " 4L" : "4L";
                if (noBombs)
                    m_Cache1 += (m_Cache1.Length > 0) ? " NB" : "NB";
                if (fastNotes)
                    m_Cache1 += (m_Cache1.Length > 0) ? " FN" : "FN";
                // Any non-zero obstacle type is shown as NW.
                if (enabledObstacleType != 0)
                    m_Cache1 += (m_Cache1.Length > 0) ? " NW" : "NW";
                if (noArrows)
                    m_Cache1 += (m_Cache1.Length > 0) ? " NA" : "NA";
                if (ghostNotes)
                    m_Cache1 += (m_Cache1.Length > 0) ? " GN" : "GN";
                if (disappearingArrows)
                    m_Cache1 += (m_Cache1.Length > 0) ? " DA" : "DA";
                if (smallCubes)
                    m_Cache1 += (m_Cache1.Length > 0) ? " SN" : "SN";
                if (proMode)
                    m_Cache1 += (m_Cache1.Length > 0) ? " PM" : "PM";
                if (strictAngles)
                    m_Cache1 += (m_Cache1.Length > 0) ? " SA" : "SA";
                if (zenMode)
                    m_Cache1 += (m_Cache1.Length > 0) ? " ZM" : "ZM";
                // Song speed 1 maps to FS, 2 to SS and 3 to SFS; 0 and any other value add
                // nothing.
                if (songSpeed == 2)
                    m_Cache1 += (m_Cache1.Length > 0) ? " SS" : "SS";
                else if (songSpeed == 1)
                    m_Cache1 += (m_Cache1.Length > 0) ? " FS" : "FS";
                else if (songSpeed == 3)
                    m_Cache1 += (m_Cache1.Length > 0) ? " SFS" : "SFS";
                return m_Cache1;
            }

            if (string.IsNullOrEmpty(m_Cache2) == false)
                return m_Cache2;

            // Same tags in the same order as the branch above, minus NF.
            m_Cache2 = "";

            if (instaFail == true)
                m_Cache2 += (m_Cache2.Length > 0) ? " 1L" : "1L";
            if (energyType == 1)
                m_Cache2 += (m_Cache2.Length > 0) ? " 4L" : "4L";
            if (noBombs)
                m_Cache2 += (m_Cache2.Length > 0) ? " NB" : "NB";
            if (fastNotes)
                m_Cache2 += (m_Cache2.Length > 0) ? " FN" : "FN";
            if (enabledObstacleType != 0)
                m_Cache2 += (m_Cache2.Length > 0) ? " NW" : "NW";
            if (noArrows)
                m_Cache2 += (m_Cache2.Length > 0) ? " NA" : "NA";
            if (ghostNotes)
                m_Cache2 += (m_Cache2.Length > 0) ? " GN" : "GN";
            if (disappearingArrows)
                m_Cache2 += (m_Cache2.Length > 0) ? " DA" : "DA";
            if (smallCubes)
                m_Cache2 += (m_Cache2.Length > 0) ? " SN" : "SN";
            if (proMode)
                m_Cache2 += (m_Cache2.Length > 0) ? " PM" : "PM";
            if (strictAngles)
                m_Cache2 += (m_Cache2.Length > 0) ? " SA" : "SA";
            if (zenMode)
                m_Cache2 += (m_Cache2.Length > 0) ? " ZM" : "ZM";
            if (songSpeed == 2)
                m_Cache2 += (m_Cache2.Length > 0) ? " SS" : "SS";
            else if (songSpeed == 1)
                m_Cache2 += (m_Cache2.Length > 0) ? " FS" : "FS";
            else if (songSpeed == 3)
                m_Cache2 += (m_Cache2.Length > 0) ? " SFS" : "SFS";
            return m_Cache2;
        }

        /// <summary>
        /// Convert to GameplayModifiers
        /// </summary>
        internal GameplayModifiers ToGame()
        {
            // The integers are cast back to the game enums without a range check. Arguments are
            // passed by position, so their order must match the GameplayModifiers constructor
            // parameters, not the field order.
            return new GameplayModifiers(
                (GameplayModifiers.EnergyType)energyType,
                noFailOn0Energy,
                instaFail,
                failOnSaberClash,
                (GameplayModifiers.EnabledObstacleType)enabledObstacleType,
                noBombs,
                fastNotes,
                strictAngles,
                disappearingArrows,
                (GameplayModifiers.SongSpeed)songSpeed,
                noArrows,
                ghostNotes,
                proMode,
                zenMode,
                smallCubes
            );
        }

        /// <summary>
        /// Convert from GameplayModifiers
        /// </summary>
        internal static Modifiers FromGame(GameplayModifiers p_GameplayModifiers)
        {
            // Enum values are stored as their integer values, and both caches start null through
            // the parameterless constructor.
            return new Modifiers()
            {
                energyType = (int)p_GameplayModifiers.energyType,
                instaFail = p_GameplayModifiers.instaFail,
                failOnSaberClash = p_GameplayModifiers.failOnSaberClash,
                enabledObstacleType = (int)p_GameplayModifiers.enabledObstacleType,
                noBombs = p_GameplayModifiers.noBombs,
                fastNotes = p_GameplayModifiers.fastNotes,
                strictAngles = p_GameplayModifiers.strictAngles,
                disappearingArrows = p_GameplayModifiers.disappearingArrows,
                ghostNotes = p_GameplayModifiers.ghostNotes,
                songSpeed = (int)p_GameplayModifiers.songSpeed,
                noArrows = p_GameplayModifiers.noArrows,
                noFailOn0Energy = p_GameplayModifiers.noFailOn0Energy,
                proMode = p_GameplayModifiers.proMode,
                zenMode = p_GameplayModifiers.zenMode,
                smallCubes = p_GameplayModifiers.smallCubes,
            };
        }
    }
}
