/*
 * Builds a byte buffer by appending values at m_Position and growing the array when needed. Each
 * Put method first calls ResizeIfNeed for the bytes it will add, then writes them at the cursor
 * and advances it, so GetData together with GetSize gives the bytes written so far. Strings are
 * written as a four-byte UTF-8 byte count followed by the bytes, which is the layout
 * BinaryReader.GetString expects. The generic Put overloads let an ISerializable write its own
 * fields through the same cursor. Reset rewinds the cursor so that one instance and its buffer can
 * be reused.
 */
namespace BeatSaberPlus_Multiplayer.Network.BNet
{
    using System;
    using System.Text;
    using System.Runtime.CompilerServices;

    public class BinaryWritter
    {
        /// <summary>
        /// Starting capacity in bytes; the buffer only ever grows beyond it.
        /// </summary>
        private const int   DEFAULT_SIZE = 32768;

        private byte[] m_Data;
        private int m_Position;

        public object UserData;

        public BinaryWritter()
        {
            m_Data = new byte[DEFAULT_SIZE];
            m_Position = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] GetData()
        {
            // Returns the whole backing array, including stale bytes past GetSize(); only the
            // first GetSize() bytes belong to the current content. A later resize may replace this
            // array, so a reference to it should not be kept across writes.
            return m_Data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSize()
        {
            return m_Position;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            // Only rewinds the cursor. The buffer keeps its size and its old bytes, which later
            // writes overwrite.
            m_Position = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ResizeIfNeed(int p_NewSize)
        {
            // Growing to at least double the current length stops repeated small writes from
            // resizing every time. Example: at 32768 bytes, needing 32770 grows the buffer to
            // 65536, while needing 100000 grows it to 100000. Array.Resize copies the existing
            // bytes into the new array.
            if (m_Data.Length < p_NewSize)
                Array.Resize(ref m_Data, Math.Max(p_NewSize, m_Data.Length * 2));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutBool(bool p_Value)
        {
            ResizeIfNeed(m_Position + 1);
            // Stored as 1 or 0.
            m_Data[m_Position] = (byte)(p_Value ? 1 : 0);
            m_Position += 1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutInt8(sbyte p_Value)
        {
            ResizeIfNeed(m_Position + 1);
            m_Data[m_Position] = (byte)p_Value;
            m_Position += 1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutUInt8(byte p_Value)
        {
            ResizeIfNeed(m_Position + 1);
            m_Data[m_Position] = p_Value;
            m_Position += 1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutInt16(short p_Value)
        {
            ResizeIfNeed(m_Position + 2);
            // BinaryReader decodes multi-byte values with BitConverter, so the byte order produced
            // here must match it for values to round-trip.
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutUInt16(ushort p_Value)
        {
            ResizeIfNeed(m_Position + 2);
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutInt32(int p_Value)
        {
            ResizeIfNeed(m_Position + 4);
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 4;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutUInt32(uint p_Value)
        {
            ResizeIfNeed(m_Position + 4);
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 4;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutInt64(long p_Value)
        {
            ResizeIfNeed(m_Position + 8);
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 8;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutUInt64(ulong p_Value)
        {
            ResizeIfNeed(m_Position + 8);
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 8;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutFloat(float p_Value)
        {
            ResizeIfNeed(m_Position + 4);
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 4;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PutDouble(double p_Value)
        {
            ResizeIfNeed(m_Position + 8);
            FastBitConverter.GetBytes(m_Data, m_Position, p_Value);
            m_Position += 8;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Put(string p_Value)
        {
            // Null and empty both become a bare length of 0, so either one reads back as an empty
            // string.
            if (string.IsNullOrEmpty(p_Value))
            {
                PutInt32(0);
                return;
            }

            // Counting the bytes first lets the buffer grow once for the 4-byte prefix plus the
            // payload; for "abc" that is 7 bytes. PutInt32 then finds the room already there.
            int l_ValueMaxSize = Encoding.UTF8.GetByteCount(p_Value);
            ResizeIfNeed(m_Position + l_ValueMaxSize + 4);
            PutInt32(l_ValueMaxSize);
            // Encodes directly after the prefix, because PutInt32 has already advanced m_Position
            // past it.
            Encoding.UTF8.GetBytes(p_Value, 0, p_Value.Length, m_Data, m_Position);
            m_Position += l_ValueMaxSize;
        }

        /// <summary>
        /// The ref overload lets Serialize run on the caller's struct in place rather than on a
        /// copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Put<t_ObjectType> (ref t_ObjectType p_Object) where t_ObjectType : struct, ISerializable
        {
            p_Object.Serialize(this);
        }

        /// <summary>
        /// Class overload: the object is passed by reference and simply writes its own fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Put<t_ObjectType>(t_ObjectType p_Object) where t_ObjectType : class, ISerializable
        {
            p_Object.Serialize(this);
        }
    }
}
