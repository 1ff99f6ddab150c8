/*
 * Carries a position as three floats, 12 bytes on the wire in x, y, z order, and converts to and
 * from UnityEngine.Vector3 for the game side.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct Vector3 : INetSerializable
    {
        [JsonProperty]
        internal float x;
        [JsonProperty]
        internal float y;
        [JsonProperty]
        internal float z;

        public Vector3( float p_X, float p_Y, float p_Z )
        {
            x = p_X;
            y = p_Y;
            z = p_Z;
        }

        /// <summary>
        /// No compression is applied here, unlike the rotation type, so values come back exactly as
        /// written.
        /// </summary>
        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( x );
            p_Writer.Put( y );
            p_Writer.Put( z );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            x = p_Reader.GetFloat( );
            y = p_Reader.GetFloat( );
            z = p_Reader.GetFloat( );
        }

        internal UnityEngine.Vector3 ToGame( )
        {
            return new UnityEngine.Vector3( x, y, z );
        }

        internal static Vector3 FromGame( UnityEngine.Vector3 p_Vector )
        {
            return new Vector3( p_Vector.x, p_Vector.y, p_Vector.z );
        }
    }
}
