/*
 * Encodes one number per call into an existing byte array at a given index, and the value's type
 * picks the overload. A writer can fill its own buffer this way without making a new array for
 * each value.
 */
namespace BeatSaberPlus_Multiplayer.Network.BNet
{
    using System;
    using System.Buffers.Binary;

    /// <summary>
    /// Writes numbers into a buffer in little-endian order, the order BinaryReader reads back.
    /// </summary>
    internal static class FastBitConverter
    {
        /// <summary>
        /// The span runs from p_Index to the end of the array. If fewer bytes remain than the type
        /// needs (2 here, 4 for int, uint and float, 8 for the 64-bit types), an exception is
        /// thrown and nothing is written.
        /// </summary>
        internal static void GetBytes(byte[] p_Buffer, int p_Index, short p_Value)  => BinaryPrimitives.WriteInt16LittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
        internal static void GetBytes(byte[] p_Buffer, int p_Index, ushort p_Value) => BinaryPrimitives.WriteUInt16LittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
        internal static void GetBytes(byte[] p_Buffer, int p_Index, int p_Value)    => BinaryPrimitives.WriteInt32LittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
        internal static void GetBytes(byte[] p_Buffer, int p_Index, uint p_Value)   => BinaryPrimitives.WriteUInt32LittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
        internal static void GetBytes(byte[] p_Buffer, int p_Index, long p_Value)   => BinaryPrimitives.WriteInt64LittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
        internal static void GetBytes(byte[] p_Buffer, int p_Index, ulong p_Value)  => BinaryPrimitives.WriteUInt64LittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
        /// <summary>
        /// The float's raw 32-bit pattern is stored, not a converted integer.
        /// </summary>
        internal static void GetBytes(byte[] p_Buffer, int p_Index, float p_Value)  => BinaryPrimitives.WriteSingleLittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
        internal static void GetBytes(byte[] p_Buffer, int p_Index, double p_Value) => BinaryPrimitives.WriteDoubleLittleEndian(p_Buffer.AsSpan(p_Index), p_Value);
    }
}
