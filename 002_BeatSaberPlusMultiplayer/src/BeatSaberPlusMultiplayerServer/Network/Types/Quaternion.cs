/*
 * Packs a rotation's four floats into one 32-bit value using the smallest-three scheme: the
 * component with the largest magnitude is dropped, its index kept in two bits, and the other three
 * quantized to ten bits each. Serialize calls CompressQuaternion and Deserialize calls
 * DecompressQuaternion, which rebuilds the dropped component from the unit-length rule. ToGame and
 * FromGame convert to and from UnityEngine.Quaternion. The input must be a unit quaternion for the
 * rebuilt component to match what was sent.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using System;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct Quaternion : INetSerializable
    {
        [JsonProperty]
        internal float x;
        [JsonProperty]
        internal float y;
        [JsonProperty]
        internal float z;
        [JsonProperty]
        internal float w;

        /// <summary>
        /// Once the largest component of a unit quaternion is removed, each of the other three has
        /// magnitude at most 0.707107, so this span covers them.
        /// </summary>
        private const float QuaternionMinRange = -0.707107f;
        private const float QuaternionMaxRange = 0.707107f;
        private const ushort TenBitsMax = 1023;

        internal Quaternion( float p_X, float p_Y, float p_Z, float p_W )
        {
            x = p_X;
            y = p_Y;
            z = p_Z;
            w = p_W;
        }

        public void Serialize( NetDataWriter p_Writer )
        {
            p_Writer.Put( CompressQuaternion( ) );
        }

        public void Deserialize( NetDataReader p_Reader )
        {
            DecompressQuaternion( p_Reader.GetUInt( ) );
        }

        internal UnityEngine.Quaternion ToGame( )
        {
            return new UnityEngine.Quaternion( x, y, z, w );
        }

        internal static Quaternion FromGame( UnityEngine.Quaternion p_Quaternion )
        {
            return new Quaternion( p_Quaternion.x, p_Quaternion.y, p_Quaternion.z, p_Quaternion.w );
        }

        /// <summary>
        /// For identity (0, 0, 0, 1), w is largest so the index is 3; each remaining 0 scales to
        /// 0.5 × 1023 = 511.5, truncated to 511, giving 3 &lt;&lt; 30 | 511 &lt;&lt; 20 | 511
        /// &lt;&lt; 10 | 511.
        /// </summary>
        public uint CompressQuaternion( )
        {
            int largestIndex = LargestAbsoluteComponentIndex( out ( float item1, float item2, float item3 ) withoutLargest );
            // q and −q are the same rotation, so flipping the signs makes the dropped component
            // positive, which is what the positive square root in DecompressQuaternion rebuilds.
            if ( QuaternionElement( largestIndex ) < 0f )
            {
                withoutLargest = ( -withoutLargest.item1, -withoutLargest.item2, -withoutLargest.item3 );
            }

            ushort s1 = ScaleFloatToUShort( withoutLargest.Item1, QuaternionMinRange, QuaternionMaxRange, 0, TenBitsMax );
            ushort s2 = ScaleFloatToUShort( withoutLargest.Item2, QuaternionMinRange, QuaternionMaxRange, 0, TenBitsMax );
            ushort s3 = ScaleFloatToUShort( withoutLargest.Item3, QuaternionMinRange, QuaternionMaxRange, 0, TenBitsMax );

            // Layout from the high bit down: index in bits 31–30, then s1, s2 and s3 in 10 bits each.
            return ( uint )( largestIndex << 30 ) | ( ( uint )s1 << 20 ) | ( ( uint )s2 << 10 ) | s3;
        }

        public void DecompressQuaternion( uint p_Packed )
        {
            ushort s3 = ( ushort )( p_Packed & TenBitsMax );
            ushort s2 = ( ushort )( ( p_Packed >> 10 ) & TenBitsMax );
            ushort s1 = ( ushort )( ( p_Packed >> 20 ) & TenBitsMax );
            int largestComponentIndex = ( int )( p_Packed >> 30 );

            // For 511, 511 / 1023 × 1.414214 − 0.707107 is about −0.0007, so identity comes back
            // with tiny nonzero parts and a w just under 1.
            float c1 = ScaleUShortToFloat( s1, 0, TenBitsMax, QuaternionMinRange, QuaternionMaxRange );
            float c2 = ScaleUShortToFloat( s2, 0, TenBitsMax, QuaternionMinRange, QuaternionMaxRange );
            float c3 = ScaleUShortToFloat( s3, 0, TenBitsMax, QuaternionMinRange, QuaternionMaxRange );
            // If rounding or a foreign packet makes the squares sum above 1, Math.Sqrt returns NaN
            // for this component.
            float largestComponent = ( float )Math.Sqrt( 1.0f - c1 * c1 - c2 * c2 - c3 * c3 );

            // The order of c1, c2 and c3 must match the order LargestAbsoluteComponentIndex left
            // after removing the largest component.
            switch ( largestComponentIndex )
            {
                case 0:
                    x = largestComponent;
                    y = c1;
                    z = c2;
                    w = c3;
                    break;
                case 1:
                    x = c1;
                    y = largestComponent;
                    z = c2;
                    w = c3;
                    break;
                case 2:
                    x = c1;
                    y = c2;
                    z = largestComponent;
                    w = c3;
                    break;
                default:
                    x = c1;
                    y = c2;
                    z = c3;
                    w = largestComponent;
                    break;
            }
        }

        /// <summary>
        /// Uses strict comparisons, so on a tie the earlier index wins: (0.5, 0.5, 0.5, 0.5) gives
        /// index 0. The remaining three keep their x, y, z, w order, which the switch in
        /// DecompressQuaternion relies on.
        /// </summary>
        private int LargestAbsoluteComponentIndex( out ( float item1, float item2, float item3 ) p_WithoutLargest )
        {
            ( float itemX, float itemY, float itemZ, float itemW ) abs = ( Math.Abs( x ), Math.Abs( y ), Math.Abs( z ), Math.Abs( w ) );
            int largestIndex = 0;
            float largest = abs.itemX;
            p_WithoutLargest = ( y, z, w );
            if ( abs.itemY > largest )
            {
                largestIndex = 1; largest = abs.itemY; p_WithoutLargest = ( x, z, w );
            }
            if ( abs.itemZ > largest )
            {
                largestIndex = 2; largest = abs.itemZ; p_WithoutLargest = ( x, y, w );
            }
            if ( abs.itemW > largest )
            {
                largestIndex = 3; largest = abs.itemW; p_WithoutLargest = ( x, y, z );
            }
            return largestIndex;
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        private float QuaternionElement( int p_Index )
        {
            switch ( p_Index )
            {
                case 0: return x;
                case 1: return y;
                case 2: return z;
                case 3: return w;
                default: return 0;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public static ushort ScaleFloatToUShort( float p_Value, float p_MinValue, float p_MaxValue, ushort p_MinTarget, ushort p_MaxTarget )
        {
            int targetRange = p_MaxTarget - p_MinTarget;
            float valueRange = p_MaxValue - p_MinValue;
            float relativeValue = p_Value - p_MinValue;
            return ( ushort )( p_MinTarget + ( ushort )( ( relativeValue / valueRange ) * targetRange ) );
        }

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public static float ScaleUShortToFloat( ushort p_Value, ushort p_MinValue, ushort p_MaxValue, float p_MinTarget, float p_MaxTarget )
        {
            float fTargetRange = p_MaxTarget - p_MinTarget;
            ushort uValueRange = (ushort)(p_MaxValue - p_MinValue);
            ushort uRelativeValue = (ushort)(p_Value - p_MinValue);
            return p_MinTarget + ( float )uRelativeValue / ( float )uValueRange * fTargetRange;
        }
    }
}
