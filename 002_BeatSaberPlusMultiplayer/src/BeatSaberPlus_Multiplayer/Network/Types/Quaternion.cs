/*
 * Stores a network rotation as four floats and sends it as one 32-bit value using smallest-three
 * compression. CompressQuaternion finds the component with the largest magnitude and puts its
 * index in the top two bits. Below that go the other three components, sign-adjusted and scaled
 * into 10 bits each. DecompressQuaternion reverses the scaling and rebuilds the dropped component
 * from the unit-length rule. FromUnity normalizes before storing and ToUnity normalizes on the way
 * out, because after quantization the rebuilt values are only close to unit length.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BeatSaberPlus_Multiplayer.Network.Types
{
    internal struct Quaternion : BNet.ISerializable
    {
        [JsonProperty] internal float x;
        [JsonProperty] internal float y;
        [JsonProperty] internal float z;
        [JsonProperty] internal float w;
        /// <summary>
        /// For a unit quaternion, any component other than the largest in magnitude is at most 1/√2
        /// in absolute value, so these bounds cover every value the three kept components can take.
        /// </summary>
        const float QuaternionMinRange = -0.707107f;
        const float QuaternionMaxRange = 0.707107f;
        /// <summary>
        /// The largest value a 10-bit field holds; three such fields plus the 2-bit index fill all
        /// 32 bits.
        /// </summary>
        const ushort TenBitsMax = 1023;

        internal Quaternion(float p_X, float p_Y, float p_Z, float p_W)
        {
            x = p_X;
            y = p_Y;
            z = p_Z;
            w = p_W;
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(CompressQuaternion());
        }
        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            DecompressQuaternion(p_Reader.GetUInt32());
        }

        internal UnityEngine.Quaternion ToUnity()
        {
            return new UnityEngine.Quaternion(x, y, z, w).normalized;
        }
        internal static Quaternion FromUnity(UnityEngine.Quaternion p_Quaternion)
        {
            var l_Q = p_Quaternion.normalized;
            return new Quaternion(l_Q.x, l_Q.y, l_Q.z, l_Q.w);
        }

        public uint CompressQuaternion()
        {
            // Ties go to the earliest component, because every comparison in
            // LargestAbsoluteComponentIndex uses a strict greater-than.
            int l_LargestComponentIndex = LargestAbsoluteComponentIndex(out (float, float, float) l_WithoutLargest);
            // The largest component is rebuilt with a non-negative square root, so when it is
            // negative the other three are negated instead; q and -q describe the same rotation.
            if (QuaternionElement(l_LargestComponentIndex) < 0)
                l_WithoutLargest = (-l_WithoutLargest.Item1, -l_WithoutLargest.Item2, -l_WithoutLargest.Item3);
            // Example: a kept component of 0 gives (0 + 0.707107) / 1.414214 * 1023 = 511.5, which
            // the cast truncates to 511.
            ushort s1 = ScaleFloatToUShort(l_WithoutLargest.Item1, QuaternionMinRange, QuaternionMaxRange, 0, TenBitsMax);
            ushort s2 = ScaleFloatToUShort(l_WithoutLargest.Item2, QuaternionMinRange, QuaternionMaxRange, 0, TenBitsMax);
            ushort s3 = ScaleFloatToUShort(l_WithoutLargest.Item3, QuaternionMinRange, QuaternionMaxRange, 0, TenBitsMax);
            // Bits 30-31 hold the index, bits 20-29 the first kept component, bits 10-19 the
            // second and bits 0-9 the third, taken in x, y, z, w order with the largest skipped.
            return (uint)l_LargestComponentIndex << 30 | (uint)s1 << 20 | (uint)s2 << 10 | (uint)s3;
        }

        public void DecompressQuaternion(uint p_Packed)
        {
            // Masks each 10-bit field back out, undoing the packing shifts in reverse; a right
            // shift by 30 leaves just the two index bits.
            ushort s3 = (ushort)(p_Packed & TenBitsMax);
            ushort s2 = (ushort)((p_Packed >> 10) & TenBitsMax);
            ushort s1 = (ushort)((p_Packed >> 20) & TenBitsMax);
            int largestComponentIndex = (int)(p_Packed >> 30);
            // Continuing the example, 511 maps back to -0.707107 + 511 / 1023 * 1.414214 ≈
            // -0.00069, so a round trip can be off by up to one step of 1.414214 / 1023.
            float c1 = ScaleUShortToFloat(s1, 0, TenBitsMax, QuaternionMinRange, QuaternionMaxRange);
            float c2 = ScaleUShortToFloat(s2, 0, TenBitsMax, QuaternionMinRange, QuaternionMaxRange);
            float c3 = ScaleUShortToFloat(s3, 0, TenBitsMax, QuaternionMinRange, QuaternionMaxRange);
            // A unit quaternion's squares sum to 1, which gives the dropped component's magnitude;
            // a packed value not made from a unit quaternion can push the three squares past 1,
            // and then Math.Sqrt returns NaN.
            float largestComponent = (float)Math.Sqrt(1.0f - (c1 * c1) - (c2 * c2) - (c3 * c3));
            // Puts the rebuilt component back at the stored index and fills the other slots in
            // order; index 3 falls to default, since two bits allow no other value.
            switch (largestComponentIndex)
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
        /// Returns 0-3 for x, y, z or w, and through p_WithoutLargest the other three components
        /// with their original signs, in x, y, z, w order.
        /// </summary>
        private int LargestAbsoluteComponentIndex(out (float, float, float) p_WithoutLargest)
        {
            var l_AbsoluteComponents = (Math.Abs(x), Math.Abs(y), Math.Abs(z), Math.Abs(w));
            int l_LargestComponentIndex = 0;
            float l_LargestAbsoluteComponent = l_AbsoluteComponents.Item1;
            p_WithoutLargest = (y, z, w);
            if (l_AbsoluteComponents.Item2 > l_LargestAbsoluteComponent)
            {
                l_LargestComponentIndex = 1;
                l_LargestAbsoluteComponent = l_AbsoluteComponents.Item2;
                p_WithoutLargest = (x, z, w);
            }
            if (l_AbsoluteComponents.Item3 > l_LargestAbsoluteComponent)
            {
                l_LargestComponentIndex = 2;
                l_LargestAbsoluteComponent = l_AbsoluteComponents.Item3;
                p_WithoutLargest = (x, y, w);
            }
            if (l_AbsoluteComponents.Item4 > l_LargestAbsoluteComponent)
            {
                l_LargestComponentIndex = 3;
                l_LargestAbsoluteComponent = l_AbsoluteComponents.Item4;
                p_WithoutLargest = (x, y, z);
            }
            return l_LargestComponentIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float QuaternionElement(int p_Index)
        {
            // The default of 0 covers indexes outside 0-3, which CompressQuaternion never passes,
            // because its index comes from LargestAbsoluteComponentIndex.
            switch (p_Index)
            {
                case 0:  return x;
                case 1:  return y;
                case 2:  return z;
                case 3:  return w;
                default: return 0.0f;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort ScaleFloatToUShort(float p_Value, float p_MinValue, float p_MaxValue, ushort p_MinTarget, ushort p_MaxTarget)
        {
            // Maps linearly from [p_MinValue, p_MaxValue] to [p_MinTarget, p_MaxTarget]; the inner
            // cast truncates toward zero, and input outside the source range is not clamped first.
            int l_TargetRange = p_MaxTarget - p_MinTarget;
            float l_SourceRange = p_MaxValue - p_MinValue;
            float l_RelativeValue = p_Value - p_MinValue;
            return (ushort)(p_MinTarget + (ushort)((l_RelativeValue / l_SourceRange) * l_TargetRange));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ScaleUShortToFloat(ushort p_Value, ushort p_MinValue, ushort p_MaxValue, float p_MinTarget, float p_MaxTarget)
        {
            // The inverse map is computed in float, so the result is not rounded to whole steps.
            float l_TargetRange = p_MaxTarget - p_MinTarget;
            ushort l_SourceRange = (ushort)(p_MaxValue - p_MinValue);
            ushort l_RelativeValue = (ushort)(p_Value - p_MinValue);
            return p_MinTarget + (((float)l_RelativeValue / l_SourceRange) * l_TargetRange);
        }
    }
}
