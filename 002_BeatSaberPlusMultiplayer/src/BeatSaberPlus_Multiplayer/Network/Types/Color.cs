/*
 * Four-float RGBA color for network messages. The binary form writes r, g, b and a as floats and
 * reads them back in the same order, while JSON uses the lowercase field names. ToUnity and
 * FromUnity convert to and from UnityEngine.Color by copying each component.
 */
using UnityEngine;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// RGBA Color serializable
    /// </summary>
    struct Color : BNet.ISerializable
    {
        [Newtonsoft.Json.JsonProperty]
        internal float r;
        [Newtonsoft.Json.JsonProperty]
        internal float g;
        [Newtonsoft.Json.JsonProperty]
        internal float b;
        [Newtonsoft.Json.JsonProperty]
        internal float a;

        internal Color(float p_R, float p_G, float p_B, float p_A)
        {
            r = p_R;
            g = p_G;
            b = p_B;
            a = p_A;
        }

        /// <summary>
        /// The write order r, g, b, a must stay identical to the read order in Deserialize.
        /// </summary>
        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.PutFloat(r);
            p_Writer.PutFloat(g);
            p_Writer.PutFloat(b);
            p_Writer.PutFloat(a);
        }

        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            r = p_Reader.GetFloat();
            g = p_Reader.GetFloat();
            b = p_Reader.GetFloat();
            a = p_Reader.GetFloat();
        }

        internal UnityEngine.Color ToUnity()
        {
            return new UnityEngine.Color(r, g, b, a);
        }

        internal static Color FromUnity(UnityEngine.Color p_Color)
        {
            return new Color(p_Color.r, p_Color.g, p_Color.b, p_Color.a);
        }
    }
}
