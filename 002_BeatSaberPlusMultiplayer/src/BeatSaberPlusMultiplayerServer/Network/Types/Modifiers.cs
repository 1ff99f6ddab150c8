/*
 * Packs a set of gameplay modifier flags and small enum values into one 32-bit integer for the
 * network and unpacks it on receipt. It also converts to and from the game's GameplayModifiers and
 * builds a short space-separated tag string for display. GetAsPacked and Deserialize share one
 * fixed bit layout, and Serialize sends exactly that integer. Two cached tag strings sit beside
 * the fields, and Deserialize clears them so the tags are rebuilt from the newly read values.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using System;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct Modifiers : INetSerializable
    {
        /// <summary>
        /// energyType, enabledObstacleType and songSpeed each occupy a 4-bit field in the packed
        /// value, so only values 0 to 15 survive a round trip. Any higher bits are dropped by the
        /// mask.
        /// </summary>
        [JsonProperty]
        internal int energyType { get; set; } = 0;

        [JsonProperty]
        internal bool noFailOn0Energy { get; set; } = false;

        [JsonProperty]
        internal bool instaFail { get; set; } = false;

        [JsonProperty]
        internal bool failOnSaberClash { get; set; } = false;

        [JsonProperty]
        internal int enabledObstacleType { get; set; } = 0;

        [JsonProperty]
        internal bool fastNotes { get; set; } = false;

        [JsonProperty]
        internal bool strictAngles { get; set; } = false;

        [JsonProperty]
        internal bool disappearingArrows { get; set; } = false;

        [JsonProperty]
        internal bool ghostNotes { get; set; } = false;

        [JsonProperty]
        internal bool noBombs { get; set; } = false;

        [JsonProperty]
        internal int songSpeed { get; set; } = 0;

        [JsonProperty]
        internal bool noArrows { get; set; } = false;

        [JsonProperty]
        internal bool proMode { get; set; } = false;

        [JsonProperty]
        internal bool zenMode { get; set; } = false;

        [JsonProperty]
        internal bool smallCubes { get; set; } = false;

        /// <summary>
        /// The property initializers above set every modifier to off; this constructor only clears
        /// the tag caches.
        /// </summary>
        public Modifiers()
        {
            m_Cache1 = null;
            m_Cache2 = null;
        }

        public void Serialize(NetDataWriter p_Writer) => p_Writer.Put(GetAsPacked());

        /// <summary>
        /// Reverses GetAsPacked bit for bit. Example: a packed value of 0x00040041 has bits 0, 6
        /// and 18 set. That gives energyType 1 (bits 0-3), instaFail true (bit 6) and songSpeed 1
        /// (bits 18-21 hold 0b0001), with everything else off.
        /// </summary>
        public void Deserialize(NetDataReader p_Reader)
        {
            int l_Mods = p_Reader.GetInt();

            energyType = l_Mods & 0b1111;
            instaFail = (l_Mods & (0b1 << 6)) != 0;
            failOnSaberClash = (l_Mods & (0b1 << 7)) != 0;
            enabledObstacleType = (l_Mods >> 8) & 0b1111;
            noBombs = (l_Mods & (0b1 << 13)) != 0; ;
            fastNotes = (l_Mods & (0b1 << 14)) != 0;
            strictAngles = (l_Mods & (0b1 << 15)) != 0;
            disappearingArrows = (l_Mods & (0b1 << 16)) != 0;
            ghostNotes = (l_Mods & (0b1 << 17)) != 0;
            songSpeed = (l_Mods >> 18) & 0b1111;
            noArrows = (l_Mods & (0b1 << 22)) != 0;
            noFailOn0Energy = (l_Mods & (0b1 << 23)) != 0;
            proMode = (l_Mods & (0b1 << 24)) != 0;
            zenMode = (l_Mods & (0b1 << 25)) != 0;
            smallCubes = (l_Mods & (0b1 << 26)) != 0;

            m_Cache1 = null;
            m_Cache2 = null;
        }

        /// <summary>
        /// Layout: bits 0-3 energyType, 6 instaFail, 7 failOnSaberClash, 8-11 enabledObstacleType,
        /// 13 noBombs, 14 fastNotes, 15 strictAngles, 16 disappearingArrows, 17 ghostNotes, 18-21
        /// songSpeed, 22 noArrows, 23 noFailOn0Energy, 24 proMode, 25 zenMode, 26 smallCubes. Bits
        /// 4-5, 12 and 27-31 stay zero. Any new flag needs the same position here and in
        /// Deserialize.
        /// </summary>
        internal int GetAsPacked()
        {
            return
                ((energyType & 0b1111) << 0) |
                ((instaFail ? 1 : 0) << 6) |
                ((failOnSaberClash ? 1 : 0) << 7) |
                ((enabledObstacleType & 0b1111) << 8) |
                ((noBombs ? 1 : 0) << 13) |
                ((fastNotes ? 1 : 0) << 14) |
                ((strictAngles ? 1 : 0) << 15) |
                ((disappearingArrows ? 1 : 0) << 16) |
                ((ghostNotes ? 1 : 0) << 17) |
                ((songSpeed & 0b1111) << 18) |
                ((noArrows ? 1 : 0) << 22) |
                ((noFailOn0Energy ? 1 : 0) << 23) |
                ((proMode ? 1 : 0) << 24) |
                ((zenMode ? 1 : 0) << 25) |
                ((smallCubes ? 1 : 0) << 26);
        }

        /// <summary>
        /// m_Cache1 holds the tag list that includes the no-fail tag, and m_Cache2 holds the one
        /// without it. A null or empty value means the list must be rebuilt.
        /// </summary>
        private string m_Cache1;
        private string m_Cache2;

        /// <summary>
        /// Returns the tags in a fixed order, adding each one only when its modifier is active and
        /// separating them with single spaces. Example: noFailOn0Energy true, ghostNotes true and
        /// songSpeed 1 give "NF GN FS" with p_IncludeNoFail and "GN FS" without it. A cached string
        /// is reused only when it is non-empty, so with no active modifiers the empty result is
        /// rebuilt on each call.
        /// </summary>
        internal string GetTagList(bool p_IncludeNoFail)
        {
            if (p_IncludeNoFail)
            {
                if (!String.IsNullOrEmpty(m_Cache1))
                    return m_Cache1;

                m_Cache1 = "";
                if (noFailOn0Energy) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "NF";
                if (instaFail) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "1L";
                // Only energyType 1 adds a tag; other energy types add nothing.
                if (energyType == 1) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "4L";
                if (noBombs) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "NB";
                if (fastNotes) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "FN";
                if (enabledObstacleType != 0) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "NW";
                if (noArrows) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "NA";
                if (ghostNotes) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "GN";
                if (disappearingArrows) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "DA";
                if (smallCubes) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "SN";
                if (proMode) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "PM";
                if (strictAngles) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "SA";
                if (zenMode) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "ZM";
                // songSpeed 1, 2 and 3 map to FS, SS and SFS, and 0 adds no tag. Only one of these
                // three checks can match.
                if (songSpeed == 2) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "SS";
                if (songSpeed == 1) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "FS";
                if (songSpeed == 3) m_Cache1 += (m_Cache1.Length > 0 ? " " : "") + "SFS";

                return m_Cache1;
            }

            if (!String.IsNullOrEmpty(m_Cache2))
                return m_Cache2;

            m_Cache2 = "";
            if (instaFail) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "1L";
            if (energyType == 1) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "4L";
            if (noBombs) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "NB";
            if (fastNotes) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "FN";
            if (enabledObstacleType != 0) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "NW";
            if (noArrows) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "NA";
            if (ghostNotes) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "GN";
            if (disappearingArrows) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "DA";
            if (smallCubes) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "SN";
            if (proMode) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "PM";
            if (strictAngles) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "SA";
            if (zenMode) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "ZM";
            if (songSpeed == 2) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "SS";
            if (songSpeed == 1) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "FS";
            if (songSpeed == 3) m_Cache2 += (m_Cache2.Length > 0 ? " " : "") + "SFS";

            return m_Cache2;
        }

        /// <summary>
        /// Casts each stored int back to the game's enum type by number, so the stored numbers are
        /// taken directly as the game's enum values.
        /// </summary>
        internal GameplayModifiers ToGame()
            => new GameplayModifiers(
                energyType: (GameplayModifiers.EnergyType)energyType,
                noFailOn0Energy: noFailOn0Energy,
                instaFail: instaFail,
                failOnSaberClash: failOnSaberClash,
                enabledObstacleType: (GameplayModifiers.EnabledObstacleType)enabledObstacleType,
                noBombs: noBombs,
                fastNotes: fastNotes,
                strictAngles: strictAngles,
                disappearingArrows: disappearingArrows,
                songSpeed: (GameplayModifiers.SongSpeed)songSpeed,
                noArrows: noArrows,
                ghostNotes: ghostNotes,
                proMode: proMode,
                zenMode: zenMode,
                smallCubes: smallCubes
            );

        /// <summary>
        /// Creates the struct with new Modifiers() so the constructor runs and both tag caches
        /// start null. It then copies each game field, storing enums as their underlying numbers.
        /// </summary>
        internal static Modifiers FromGame(GameplayModifiers p_GameplayModifiers)
            => new Modifiers()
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
