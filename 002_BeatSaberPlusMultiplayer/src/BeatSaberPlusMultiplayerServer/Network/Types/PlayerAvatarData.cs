/*
 * Describes a player's avatar as a set of part IDs and colours, sends it over the network and
 * converts it to and from the game's AvatarData. Serialize and Deserialize walk the sixteen
 * properties in one fixed order, mixing strings with Color values that each write their own four
 * floats, so the two methods must be kept in lockstep. ToGame and FromGame map each property to
 * the matching game field, converting colours through Color.ToUnity and Color.FromUnity.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct PlayerAvatarData : INetSerializable
    {
        [JsonProperty]
        internal string HeadTopID { get; set; }

        /// <summary>
        /// The colour properties hold structs, so the getter returns a copy. To change a colour,
        /// assign a whole new Color rather than editing a component.
        /// </summary>
        [JsonProperty]
        internal Color HeadTopPrimaryColor { get; set; }

        [JsonProperty]
        internal Color HeadTopSecondaryColor { get; set; }

        [JsonProperty]
        internal string GlassesID { get; set; }

        [JsonProperty]
        internal Color GlassesColor { get; set; }

        [JsonProperty]
        internal string FacialHairID { get; set; }

        [JsonProperty]
        internal Color FacialHairColor { get; set; }

        [JsonProperty]
        internal string HandsID { get; set; }

        [JsonProperty]
        internal Color HandsColor { get; set; }

        [JsonProperty]
        internal string ClothesID { get; set; }

        [JsonProperty]
        internal Color ClothesPrimaryColor { get; set; }

        [JsonProperty]
        internal Color ClothesSecondaryColor { get; set; }

        [JsonProperty]
        internal Color ClothesDetailColor { get; set; }

        /// <summary>
        /// SkinColorID, EyesID and MouthID have no colour of their own and are written as plain
        /// strings at the end of the stream.
        /// </summary>
        [JsonProperty]
        internal string SkinColorID { get; set; }

        [JsonProperty]
        internal string EyesID { get; set; }

        [JsonProperty]
        internal string MouthID { get; set; }

        /// <summary>
        /// Gives every ID an empty string and every colour all-zero components, including alpha, so
        /// a fresh instance has no null strings. A default(PlayerAvatarData) bypasses this
        /// constructor and leaves the strings null.
        /// </summary>
        public PlayerAvatarData()
        {
            HeadTopID = string.Empty;
            HeadTopPrimaryColor = new Color();
            HeadTopSecondaryColor = new Color();
            GlassesID = string.Empty;
            GlassesColor = new Color();
            FacialHairID = string.Empty;
            FacialHairColor = new Color();
            HandsID = string.Empty;
            HandsColor = new Color();
            ClothesID = string.Empty;
            ClothesPrimaryColor = new Color();
            ClothesSecondaryColor = new Color();
            ClothesDetailColor = new Color();
            SkinColorID = string.Empty;
            EyesID = string.Empty;
            MouthID = string.Empty;
        }

        /// <summary>
        /// Wire order: head top ID and two colours, glasses ID and colour, facial hair ID and
        /// colour, hands ID and colour, clothes ID and three colours, then the skin colour, eyes
        /// and mouth IDs. Inserting or reordering a property here without the same change in
        /// Deserialize shifts every later read.
        /// </summary>
        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(HeadTopID);
            p_Writer.Put(HeadTopPrimaryColor);
            p_Writer.Put(HeadTopSecondaryColor);
            p_Writer.Put(GlassesID);
            p_Writer.Put(GlassesColor);
            p_Writer.Put(FacialHairID);
            p_Writer.Put(FacialHairColor);
            p_Writer.Put(HandsID);
            p_Writer.Put(HandsColor);
            p_Writer.Put(ClothesID);
            p_Writer.Put(ClothesPrimaryColor);
            p_Writer.Put(ClothesSecondaryColor);
            p_Writer.Put(ClothesDetailColor);
            p_Writer.Put(SkinColorID);
            p_Writer.Put(EyesID);
            p_Writer.Put(MouthID);
        }

        /// <summary>
        /// Reads strictly in the order Serialize wrote. Each Get&lt;Color&gt; consumes four floats
        /// through Color.Deserialize.
        /// </summary>
        public void Deserialize(NetDataReader p_Reader)
        {
            HeadTopID = p_Reader.GetString();
            HeadTopPrimaryColor = p_Reader.Get<Color>();
            HeadTopSecondaryColor = p_Reader.Get<Color>();
            GlassesID = p_Reader.GetString();
            GlassesColor = p_Reader.Get<Color>();
            FacialHairID = p_Reader.GetString();
            FacialHairColor = p_Reader.Get<Color>();
            HandsID = p_Reader.GetString();
            HandsColor = p_Reader.Get<Color>();
            ClothesID = p_Reader.GetString();
            ClothesPrimaryColor = p_Reader.Get<Color>();
            ClothesSecondaryColor = p_Reader.Get<Color>();
            ClothesDetailColor = p_Reader.Get<Color>();
            SkinColorID = p_Reader.GetString();
            EyesID = p_Reader.GetString();
            MouthID = p_Reader.GetString();
        }

        /// <summary>
        /// Builds the game's AvatarData with named arguments, converting each stored colour to a
        /// UnityEngine.Color with its components unchanged.
        /// </summary>
        internal AvatarData ToGame()
            => new AvatarData(
                headTopId: HeadTopID,
                headTopPrimaryColor: HeadTopPrimaryColor.ToUnity(),
                headTopSecondaryColor: HeadTopSecondaryColor.ToUnity(),
                glassesId: GlassesID,
                glassesColor: GlassesColor.ToUnity(),
                facialHairId: FacialHairID,
                facialHairColor: FacialHairColor.ToUnity(),
                handsId: HandsID,
                handsColor: HandsColor.ToUnity(),
                clothesId: ClothesID,
                clothesPrimaryColor: ClothesPrimaryColor.ToUnity(),
                clothesSecondaryColor: ClothesSecondaryColor.ToUnity(),
                clothesDetailColor: ClothesDetailColor.ToUnity(),
                skinColorId: SkinColorID,
                eyesId: EyesID,
                mouthId: MouthID
                );

        /// <summary>
        /// Reverses ToGame: copies each game ID as it is and wraps each Unity colour in the network
        /// Color, so both directions map the same sixteen fields.
        /// </summary>
        internal static PlayerAvatarData FromGame(AvatarData p_AvatarData)
            => new PlayerAvatarData()
            {
                HeadTopID = p_AvatarData.headTopId,
                HeadTopPrimaryColor = Color.FromUnity(p_AvatarData.headTopPrimaryColor),
                HeadTopSecondaryColor = Color.FromUnity(p_AvatarData.headTopSecondaryColor),
                GlassesID = p_AvatarData.glassesId,
                GlassesColor = Color.FromUnity(p_AvatarData.glassesColor),
                FacialHairID = p_AvatarData.facialHairId,
                FacialHairColor = Color.FromUnity(p_AvatarData.facialHairColor),
                HandsID = p_AvatarData.handsId,
                HandsColor = Color.FromUnity(p_AvatarData.handsColor),
                ClothesID = p_AvatarData.clothesId,
                ClothesPrimaryColor = Color.FromUnity(p_AvatarData.clothesPrimaryColor),
                ClothesSecondaryColor = Color.FromUnity(p_AvatarData.clothesSecondaryColor),
                ClothesDetailColor = Color.FromUnity(p_AvatarData.clothesDetailColor),
                SkinColorID = p_AvatarData.skinColorId,
                EyesID = p_AvatarData.eyesId,
                MouthID = p_AvatarData.mouthId
            };
    }
}
