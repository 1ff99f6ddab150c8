/*
 * Reads values back out of a byte array at a moving cursor. SetSource points the reader at a
 * buffer, a start position and an end position; each Get method checks bounds through
 * AssertCanRead, decodes the value at the cursor and advances the cursor by that value's size;
 * ReleaseSource drops the buffer. Fixed-size numbers are decoded with BitConverter in the
 * machine's byte order, and strings are a four-byte length followed by that many UTF-8 bytes. The
 * generic methods hand the reader to an ISerializable, which pulls its own fields through the same
 * cursor, so nested objects must be read in exactly the order they were written.
 */
namespace BeatSaberPlus_Multiplayer.Network.BNet
{
    using System;
    using System.Text;
    using System.Runtime.CompilerServices;

    public class BinaryReader
    {
        /// <summary>
        /// Source buffer. It is null until SetSource is called and again after ReleaseSource, and
        /// AssertCanRead rejects every read while it is null.
        /// </summary>
        private byte[] m_Data;
        private int m_Position;
        /// <summary>
        /// Absolute end index in m_Data, not a count from the start offset: a read of n bytes is
        /// allowed while m_Position + n &lt;= m_DataSize.
        /// </summary>
        private int m_DataSize;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetAvailableBytes()
        {
            // Example: after SetSource(buffer, 10, 50) this returns 40, and after one GetInt32 it
            // returns 36.
            return (m_DataSize - m_Position);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetPosition()
        {
            return m_Position;
        }

        /// <summary>
        /// Reading starts at p_Offset, and p_MaxSize is the end index compared against the cursor,
        /// so to read n bytes from offset o you pass o + n. Only the array reference is stored; the
        /// bytes are not copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetSource(byte[] p_Source, int p_Offset, int p_MaxSize)
        {
            m_Data = p_Source;
            m_Position = p_Offset;
            m_DataSize = p_MaxSize;
        }

        /// <summary>
        /// Drops the buffer reference, so every later read throws until SetSource is called again.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ReleaseSource()
        {
            m_Data = null;
            m_Position = 0;
            m_DataSize = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetBool()
        {
            AssertCanRead(1);
            // Any nonzero byte reads as true, not only the 1 that BinaryWritter.PutBool emits.
            var l_Result = (m_Data[m_Position] > 0);
            m_Position += 1;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sbyte GetInt8()
        {
            AssertCanRead(1);
            // Reinterprets the byte as signed, so 0xFF reads as -1.
            var l_Result = (sbyte)m_Data[m_Position];
            m_Position += 1;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetUInt8()
        {
            AssertCanRead(1);
            var l_Result = m_Data[m_Position];
            m_Position += 1;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public short GetInt16()
        {
            AssertCanRead(2);
            // BitConverter decodes in the machine's byte order, so the bytes must have been
            // written in that same order.
            var l_Result = BitConverter.ToInt16(m_Data, m_Position);
            m_Position += 2;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort GetUInt16()
        {
            AssertCanRead(2);
            var l_Result = BitConverter.ToUInt16(m_Data, m_Position);
            m_Position += 2;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetInt32()
        {
            AssertCanRead(4);
            var l_Result = BitConverter.ToInt32(m_Data, m_Position);
            m_Position += 4;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public uint GetUInt32()
        {
            AssertCanRead(4);
            var l_Result = BitConverter.ToUInt32(m_Data, m_Position);
            m_Position += 4;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long GetInt64()
        {
            AssertCanRead(8);
            var l_Result = BitConverter.ToInt64(m_Data, m_Position);
            m_Position += 8;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ulong GetUInt64()
        {
            AssertCanRead(8);
            var l_Result = BitConverter.ToUInt64(m_Data, m_Position);
            m_Position += 8;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetFloat()
        {
            AssertCanRead(4);
            var l_Result = BitConverter.ToSingle(m_Data, m_Position);
            m_Position += 4;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetDouble()
        {
            AssertCanRead(8);
            var l_Result = BitConverter.ToDouble(m_Data, m_Position);
            m_Position += 8;
            return (l_Result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetString()
        {
            // The length prefix is read first and advances the cursor even if the payload check
            // then throws. Example: "hé" is stored as the Int32 3 followed by three bytes, seven
            // bytes in all. A length of 0 returns an empty string.
            var l_Size = GetInt32();
            AssertCanRead(l_Size);
            string l_Result  = Encoding.UTF8.GetString(m_Data, m_Position, l_Size);
            m_Position += l_Size;
            return l_Result;
        }

        /// <summary>
        /// Taking the struct by ref lets Deserialize fill the caller's own variable in place rather
        /// than a copy that would be thrown away.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Get<t_ObjectType> (ref t_ObjectType p_Object) where t_ObjectType : struct, ISerializable
        {
            p_Object.Deserialize(this);
        }

        /// <summary>
        /// Builds a fresh instance with its parameterless constructor and then fills it from the
        /// cursor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public t_ObjectType GetAllocate<t_ObjectType>() where t_ObjectType : class, ISerializable, new()
        {
            var tObject = new t_ObjectType();
            tObject.Deserialize(this);
            return tObject;
        }

        /// <summary>
        /// Fills an instance the caller already holds instead of allocating one, so
        /// p_AllocatedObject must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillAllocated<t_ObjectType>(t_ObjectType p_AllocatedObject) where t_ObjectType : class, ISerializable, new()
        {
            p_AllocatedObject.Deserialize(this);
        }

        /// <summary>
        /// Called before every fixed-size read, so a short buffer throws here instead of reading
        /// past m_DataSize. Example: with m_Position 20 and m_DataSize 22, GetInt16 passes (20 + 2
        /// = 22) but GetInt32 throws (24 &gt; 22).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AssertCanRead(int p_Size)
        {
            if (m_Position + p_Size > m_DataSize || m_Data == null)
                throw new Exception("Read outside of NetBinaryReader");
        }
    }
}
