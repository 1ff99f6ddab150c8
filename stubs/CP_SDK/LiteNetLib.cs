// Stand-in for the LiteNetLib copy that the maker's SDK bundles (CP_SDK_LiteNetLib): the older listener and
// manual-mode calls the mod makes, handed on to the LiteNetLib package (reliable UDP).
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using CP_SDK_LiteNetLib.Utils;

namespace CP_SDK_LiteNetLib
{
    /// <summary>
    /// Only two of LiteNetLib's delivery methods are declared here, unlike LiteNetLib, which also
    /// has Unreliable, ReliableUnordered and ReliableSequenced. Each member takes LiteNetLib's own
    /// value, so the casts in NetPeer.Send and the listener keep the method, and any of the other
    /// three would come through as an unnamed value.
    /// </summary>
    public enum DeliveryMethod : byte
    {
        Sequenced = LiteNetLib.DeliveryMethod.Sequenced,
        ReliableOrdered = LiteNetLib.DeliveryMethod.ReliableOrdered
    }

    public enum UnconnectedMessageType
    {
        BasicMessage,
        Broadcast
    }

    public struct DisconnectInfo
    {
        public LiteNetLib.DisconnectReason Reason;
    }

    public interface INetEventListener
    {
        void OnPeerConnected(NetPeer p_Peer);
        void OnPeerDisconnected(NetPeer p_Peer, DisconnectInfo p_DisconnectInfo);
        void OnNetworkError(IPEndPoint p_EndPoint, SocketError p_SocketError);
        void OnNetworkReceive(NetPeer p_Peer, NetPacketReader p_Reader, DeliveryMethod p_DeliveryMethod);
        void OnNetworkReceiveUnconnected(IPEndPoint p_RemoteEndPoint, NetPacketReader p_Reader, UnconnectedMessageType p_MessageType);
        void OnNetworkLatencyUpdate(NetPeer p_Peer, int p_Latency);
        void OnConnectionRequest(ConnectionRequest p_Request);
    }

    public class NetPeer
    {
        private static readonly ConditionalWeakTable<LiteNetLib.NetPeer, NetPeer> s_Peers = new ConditionalWeakTable<LiteNetLib.NetPeer, NetPeer>();

        private readonly LiteNetLib.NetPeer m_Peer;

        private NetPeer(LiteNetLib.NetPeer p_Peer) { m_Peer = p_Peer; }

        internal static NetPeer Of(LiteNetLib.NetPeer p_Peer) => s_Peers.GetValue(p_Peer, x => new NetPeer(x));

        public int Ping => m_Peer.Ping;

        public void Send(byte[] p_Data, int p_Start, int p_Length, DeliveryMethod p_DeliveryMethod) => m_Peer.Send(p_Data, p_Start, p_Length, (LiteNetLib.DeliveryMethod)p_DeliveryMethod);
    }

    public class NetPacketReader : NetDataReader
    {
        internal NetPacketReader(LiteNetLib.NetPacketReader p_Reader) : base(p_Reader) { }
    }

    /// <summary>
    /// Only Reject is offered here, unlike LiteNetLib's request, which can also accept the peer.
    /// </summary>
    public class ConnectionRequest
    {
        private readonly LiteNetLib.ConnectionRequest m_Request;

        internal ConnectionRequest(LiteNetLib.ConnectionRequest p_Request) { m_Request = p_Request; }

        public void Reject() => m_Request.Reject();
    }

    public class NetManager
    {
        private readonly LiteNetLib.NetManager m_Manager;

        public NetManager(INetEventListener p_Listener)
        {
            m_Manager = new LiteNetLib.NetManager(new Listener(p_Listener));
        }

        public int ReconnectDelay { get => m_Manager.ReconnectDelay; set => m_Manager.ReconnectDelay = value; }

        public int MaxConnectAttempts { get => m_Manager.MaxConnectAttempts; set => m_Manager.MaxConnectAttempts = value; }

        public bool StartInManualMode(int p_Port) => m_Manager.StartInManualMode(p_Port);

        /// <summary>
        /// LiteNetLib's Connect returns the new peer, but this stub drops it, so the caller first
        /// gets the peer in OnPeerConnected.
        /// </summary>
        public void Connect(string p_Host, int p_Port, string p_Key) => m_Manager.Connect(p_Host, p_Port, p_Key);

        /// <summary>Sends, resends and reads the socket.</summary>
        public void ManualUpdate(int p_ElapsedMilliseconds) => m_Manager.ManualUpdate(p_ElapsedMilliseconds);

        /// <summary>Raises the events of what was read, on the calling thread.</summary>
        public void ManualReceive() => m_Manager.PollEvents();

        public void Stop(bool p_SendDisconnectMessages) => m_Manager.Stop(p_SendDisconnectMessages);

        private class Listener : LiteNetLib.INetEventListener
        {
            private readonly INetEventListener m_Listener;

            internal Listener(INetEventListener p_Listener) { m_Listener = p_Listener; }

            public void OnPeerConnected(LiteNetLib.NetPeer p_Peer) => m_Listener.OnPeerConnected(NetPeer.Of(p_Peer));

            public void OnPeerDisconnected(LiteNetLib.NetPeer p_Peer, LiteNetLib.DisconnectInfo p_Info) => m_Listener.OnPeerDisconnected(NetPeer.Of(p_Peer), new DisconnectInfo { Reason = p_Info.Reason });

            public void OnNetworkError(IPEndPoint p_EndPoint, SocketError p_SocketError) => m_Listener.OnNetworkError(p_EndPoint, p_SocketError);

            public void OnNetworkReceive(LiteNetLib.NetPeer p_Peer, LiteNetLib.NetPacketReader p_Reader, byte p_Channel, LiteNetLib.DeliveryMethod p_DeliveryMethod)
            {
                // In LiteNetLib the reader stays the listener's until it calls Recycle, unless
                // AutoRecycle is on. This stub recycles it as soon as the listener returns, so the
                // wrapper must not be kept past the call.
                m_Listener.OnNetworkReceive(NetPeer.Of(p_Peer), new NetPacketReader(p_Reader), (DeliveryMethod)p_DeliveryMethod);
                p_Reader.Recycle();
            }

            public void OnNetworkReceiveUnconnected(IPEndPoint p_EndPoint, LiteNetLib.NetPacketReader p_Reader, LiteNetLib.UnconnectedMessageType p_MessageType)
            {
                m_Listener.OnNetworkReceiveUnconnected(p_EndPoint, new NetPacketReader(p_Reader), (UnconnectedMessageType)p_MessageType);
                p_Reader.Recycle();
            }

            public void OnNetworkLatencyUpdate(LiteNetLib.NetPeer p_Peer, int p_Latency) => m_Listener.OnNetworkLatencyUpdate(NetPeer.Of(p_Peer), p_Latency);

            public void OnConnectionRequest(LiteNetLib.ConnectionRequest p_Request) => m_Listener.OnConnectionRequest(new ConnectionRequest(p_Request));

            public void OnMessageDelivered(LiteNetLib.NetPeer p_Peer, object p_UserData) { }

            public void OnNtpResponse(LiteNetLib.Utils.NtpPacket p_Packet) { }

            public void OnPeerAddressChanged(LiteNetLib.NetPeer p_Peer, IPEndPoint p_PreviousAddress) { }
        }
    }
}

namespace CP_SDK_LiteNetLib.Utils
{
    public class NetDataReader
    {
        private readonly LiteNetLib.Utils.NetDataReader m_Reader;

        internal NetDataReader(LiteNetLib.Utils.NetDataReader p_Reader) { m_Reader = p_Reader; }

        public byte[] RawData => m_Reader.RawData;
        public int Position => m_Reader.Position;
        public int RawDataSize => m_Reader.RawDataSize;
    }

    public class ParseException : System.Exception
    {
    }
}

namespace CP_SDK_LiteNetLib.Layers
{
    /// <summary>The bundled library's packet layers; the mod imports the namespace and adds none.</summary>
    public abstract class PacketLayerBase
    {
    }
}
