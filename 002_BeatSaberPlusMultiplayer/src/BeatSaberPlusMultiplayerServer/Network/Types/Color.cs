/*
 * Holds an RGBA colour as four floats that can be written to and read from a network stream and
 * converted to and from a Unity colour.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct Color : INetSerializable
    {
        [JsonProperty]
        internal float r;

        [JsonProperty]
        internal float g;

        [JsonProperty]
        internal float b;

        [JsonProperty]
        internal float a;

        internal Color(float p_R, float p_G, float p_B, float p_A)
        {
            r = p_R;
            g = p_G;
            b = p_B;
            a = p_A;
        }

        /// <summary>
        /// Writes r, g, b and a in that order as four floats. Deserialize reads them back in the
        /// same order, so the two methods must change together.
        /// </summary>
        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(r);
            p_Writer.Put(g);
            p_Writer.Put(b);
            p_Writer.Put(a);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            r = p_Reader.GetFloat();
            g = p_Reader.GetFloat();
            b = p_Reader.GetFloat();
            a = p_Reader.GetFloat();
        }

        /// <summary>
        /// Both conversions copy the four components unchanged, with no clamping.
        /// </summary>
        internal UnityEngine.Color ToUnity() => new UnityEngine.Color(r, g, b, a);

        internal static Color FromUnity(UnityEngine.Color p_Color) => new Color(p_Color.r, p_Color.g, p_Color.b, p_Color.a);
    }
}
