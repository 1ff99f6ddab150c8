/*
 * Holds a network copy of a player's avatar appearance: part IDs as strings and their colors as
 * the network Color type. FromGame builds it from the game's BeatAvatarSDK AvatarData when
 * sending, and ToGame rebuilds that game object on receipt. Serialize and Deserialize move it
 * through the binary stream. The wire layout is purely positional, so every write in Serialize
 * must be matched by a read at the same position in Deserialize.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// Being a struct, it is copied whole on assignment, so PlayerData and CMsgAuth each hold their
    /// own snapshot of an avatar.
    /// </summary>
    internal struct PlayerAvatarData : BNet.ISerializable
    {
        [JsonProperty] internal string HeadTopID;
        [JsonProperty] internal Color HeadTopPrimaryColor;
        [JsonProperty] internal Color HeadTopSecondaryColor;
        [JsonProperty] internal string GlassesID;
        [JsonProperty] internal Color GlassesColor;
        [JsonProperty] internal string FacialHairID;
        [JsonProperty] internal Color FacialHairColor;
        [JsonProperty] internal string HandsID;
        [JsonProperty] internal Color HandsColor;
        [JsonProperty] internal string ClothesID;
        [JsonProperty] internal Color ClothesPrimaryColor;
        [JsonProperty] internal Color ClothesSecondaryColor;
        [JsonProperty] internal Color ClothesDetailColor;
        [JsonProperty] internal string SkinColorID;
        [JsonProperty] internal string EyesID;
        [JsonProperty] internal string MouthID;

        /// <summary>
        /// Starts every ID at an empty string and every color at its default, so an avatar that was
        /// never filled in has no null IDs.
        /// </summary>
        public PlayerAvatarData()
        {
            HeadTopID = string.Empty;
            HeadTopPrimaryColor = default;
            HeadTopSecondaryColor = default;
            GlassesID = string.Empty;
            GlassesColor = default;
            FacialHairID = string.Empty;
            FacialHairColor = default;
            HandsID = string.Empty;
            HandsColor = default;
            ClothesID = string.Empty;
            ClothesPrimaryColor = default;
            ClothesSecondaryColor = default;
            ClothesDetailColor = default;
            SkinColorID = string.Empty;
            EyesID = string.Empty;
            MouthID = string.Empty;
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            // This order is the wire layout: head top ID with two colors, glasses, facial hair and
            // hands with one color each, clothes with three colors, then the skin, eyes and mouth
            // IDs with no colors.
            p_Writer.Put(HeadTopID);
            p_Writer.Put(ref HeadTopPrimaryColor);
            p_Writer.Put(ref HeadTopSecondaryColor);
            p_Writer.Put(GlassesID);
            p_Writer.Put(ref GlassesColor);
            p_Writer.Put(FacialHairID);
            p_Writer.Put(ref FacialHairColor);
            p_Writer.Put(HandsID);
            p_Writer.Put(ref HandsColor);
            p_Writer.Put(ClothesID);
            p_Writer.Put(ref ClothesPrimaryColor);
            p_Writer.Put(ref ClothesSecondaryColor);
            p_Writer.Put(ref ClothesDetailColor);
            p_Writer.Put(SkinColorID);
            p_Writer.Put(EyesID);
            p_Writer.Put(MouthID);
        }
        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            // Reads in exactly the order Serialize wrote; moving or inserting a field on one side
            // only shifts every later value, garbling the rest of the avatar and anything after it
            // in the packet.
            HeadTopID = p_Reader.GetString();
            p_Reader.Get(ref HeadTopPrimaryColor);
            p_Reader.Get(ref HeadTopSecondaryColor);
            GlassesID = p_Reader.GetString();
            p_Reader.Get(ref GlassesColor);
            FacialHairID = p_Reader.GetString();
            p_Reader.Get(ref FacialHairColor);
            HandsID = p_Reader.GetString();
            p_Reader.Get(ref HandsColor);
            ClothesID = p_Reader.GetString();
            p_Reader.Get(ref ClothesPrimaryColor);
            p_Reader.Get(ref ClothesSecondaryColor);
            p_Reader.Get(ref ClothesDetailColor);
            SkinColorID = p_Reader.GetString();
            EyesID = p_Reader.GetString();
            MouthID = p_Reader.GetString();
        }

        /// <summary>
        /// Converts each network color back with ToUnity and passes all sixteen values to the
        /// game's AvatarData constructor by position, so the argument order must stay matched to
        /// that constructor.
        /// </summary>
        internal BeatSaber.BeatAvatarSDK.AvatarData ToGame()
        {
            return new BeatSaber.BeatAvatarSDK.AvatarData(HeadTopID, HeadTopPrimaryColor.ToUnity(), HeadTopSecondaryColor.ToUnity(), GlassesID, GlassesColor.ToUnity(), FacialHairID, FacialHairColor.ToUnity(), HandsID, HandsColor.ToUnity(), ClothesID, ClothesPrimaryColor.ToUnity(), ClothesSecondaryColor.ToUnity(), ClothesDetailColor.ToUnity(), SkinColorID, EyesID, MouthID);
        }

        /// <summary>
        /// Does the reverse of ToGame: it copies the game avatar's IDs as they are and converts
        /// each Unity color with Color.FromUnity. CMsgAuth.Init uses it to put the local avatar
        /// into the auth packet.
        /// </summary>
        internal static PlayerAvatarData FromGame(BeatSaber.BeatAvatarSDK.AvatarData p_AvatarData)
        {
            return new PlayerAvatarData()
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
}
