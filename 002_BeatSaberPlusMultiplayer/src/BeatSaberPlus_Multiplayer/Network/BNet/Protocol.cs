namespace BeatSaberPlus_Multiplayer.Network.BNet
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Framing of the packets: each record is the packet's opcode (UInt64) followed by its
    /// payload, and one message may carry several records back to back.
    /// </summary>
    internal static class Protocol
    {
        internal delegate void PacketHandler<t_PacketType>(ref t_PacketType p_Packet) where t_PacketType : struct, IPacket;

        private static ConcurrentDictionary<EOpcode, Action<BinaryReader>> m_Handlers = new ConcurrentDictionary<EOpcode, Action<BinaryReader>>();
        private static ConcurrentBag<BinaryWritter> m_WritterPool = new ConcurrentBag<BinaryWritter>();
        private static BinaryReader m_Reader = new BinaryReader();

        /// <summary>
        /// Registers the handler of a packet type. One instance, made with its constructor, is
        /// refilled on each read.
        /// </summary>
        internal static void Register<t_PacketType>(PacketHandler<t_PacketType> p_Handler) where t_PacketType : struct, IPacket
        {
            var l_Packet = new t_PacketType();
            m_Handlers[l_Packet._OPCODE] = (p_Reader) =>
            {
                l_Packet.Deserialize(p_Reader);
                p_Handler(ref l_Packet);
            };
        }

        /// <summary>
        /// Reads the records between p_Offset and p_EndIndex and calls their handlers; only the
        /// first when p_All is false.
        /// </summary>
        internal static void HandlePackets(byte[] p_Data, int p_Offset, int p_EndIndex, bool p_All)
        {
            lock (m_Reader)
            {
                m_Reader.SetSource(p_Data, p_Offset, p_EndIndex);
                try
                {
                    do
                    {
                        var l_Opcode = (EOpcode)m_Reader.GetUInt64();
                        if (!m_Handlers.TryGetValue(l_Opcode, out var l_Handler))
                            throw new Exception($"No handler for opcode {l_Opcode}");

                        l_Handler(m_Reader);
                    } while (p_All && m_Reader.GetAvailableBytes() > 0);
                }
                finally
                {
                    m_Reader.ReleaseSource();
                }
            }
        }

        /// <summary>
        /// Writes the packet's record into a pooled writer; give it back with Release.
        /// </summary>
        internal static BinaryWritter SerializePacket<t_PacketType>(ref t_PacketType p_Packet) where t_PacketType : struct, IPacket
        {
            if (!m_WritterPool.TryTake(out var l_Writter))
                l_Writter = new BinaryWritter();

            l_Writter.Reset();
            l_Writter.PutUInt64((ulong)p_Packet._OPCODE);
            p_Packet.Serialize(l_Writter);
            return l_Writter;
        }

        internal static void Release(BinaryWritter p_Writter)
        {
            m_WritterPool.Add(p_Writter);
        }
    }
}
