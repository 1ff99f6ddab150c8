/*
 * Sends a position or direction as three raw floats in x, y, z order with no compression, unlike
 * Quaternion; ToUnity and FromUnity copy the components one for one to and from
 * UnityEngine.Vector3.
 */
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    internal struct Vector3 : BNet.ISerializable
    {
        [JsonProperty] internal float x;
        [JsonProperty] internal float y;
        [JsonProperty] internal float z;

        public Vector3(float p_X, float p_Y, float p_Z)
        {
            x = p_X;
            y = p_Y;
            z = p_Z;
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.PutFloat(x);
            p_Writer.PutFloat(y);
            p_Writer.PutFloat(z);
        }
        /// <summary>
        /// Reads in the same x, y, z order Serialize writes.
        /// </summary>
        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            x = p_Reader.GetFloat();
            y = p_Reader.GetFloat();
            z = p_Reader.GetFloat();
        }

        internal UnityEngine.Vector3 ToUnity()
        {
            return new UnityEngine.Vector3(x, y, z);
        }
        internal static Vector3 FromUnity(UnityEngine.Vector3 p_Vector)
        {
            return new Vector3(p_Vector.x, p_Vector.y, p_Vector.z);
        }
    }
}
