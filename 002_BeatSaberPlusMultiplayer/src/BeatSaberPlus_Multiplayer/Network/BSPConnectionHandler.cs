/*
 * Keeps a single LiteNetLib client connection to one server as a Unity component. ConnectToServer
 * discards any earlier client, builds a new NetManager with this object as listener and starts
 * connecting. Update runs a fixed-rate tick that polls network events, so the listener callbacks
 * below run during that poll and update Connected and Connecting and raise the events.
 * SendToServer serializes through the packet processor given to Init, so Init must come before any
 * send.
 */
using CP_SDK_LiteNetLib;
using CP_SDK_LiteNetLib.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
namespace BeatSaberPlus_Multiplayer.Network {
    internal class BSPConnectionHandler : MonoBehaviour, INetEventListener {
        internal bool Connected {
            get; private set;
        }

        internal bool Connecting {
            get; private set;
        }
        internal event Action<bool> OnConnectionStateChanged;
        internal event Action OnConnectionFailed;
        internal event Action<NetPeer, NetDataReader, DeliveryMethod> OnReceivedData;
        internal event Action OnUpdate;

        private string m_Host;
        private ushort m_Port;
        private string m_ConnectionKey;
        private BSPNetworkManager m_PacketProcessor;
        private NetManager m_Client;
        private NetPeer m_SelfPeer;





        private float m_FixedTimeStep;
        private float m_Timer;
        private void Awake() {
            // Default step of 0.05 s, or 20 ticks a second, until Init supplies a tick rate.
            m_FixedTimeStep = Mathf.Max(0.05f, 0.000001f);

            DontDestroyOnLoad(gameObject);
        }
        internal void Init(BSPNetworkManager p_PacketProcessor, string p_ConnectionKey, int p_TickRate) {
            m_PacketProcessor = p_PacketProcessor;
            m_ConnectionKey = p_ConnectionKey;

            // For example, a tick rate of 60 gives about 0.0167 s per tick. The clamp keeps the
            // step above zero so the Update loop can end.
            m_FixedTimeStep = Mathf.Max(1f / p_TickRate, 0.000001f);
        }
        protected void OnDestroy() {
            if(m_Client != null)
                m_Client.Stop();
            Destroy(gameObject);
        }




        internal void ConnectToServer(string p_Host, ushort p_Port) {
            m_Host = p_Host;
            m_Port = p_Port;


            // Any earlier client is stopped, with a disconnect message only if it was connected. A
            // throw from Stop is swallowed so the new attempt still goes ahead.
            if (m_Client != null) {
                try {
                    m_Client.Stop(Connected);
                }
                catch {

                }
                m_Client = null;
                Connected = false;
            }

            if (m_Client == null) {
                m_Client = new NetManager(this, null);
                // The library retries every 200 ms up to 10 times. If all attempts fail it reports
                // a disconnect, which OnPeerDisconnected turns into OnConnectionFailed.
                m_Client.ReconnectDelay = 200;
                m_Client.MaxConnectAttempts = 10;
                m_Client.Start();
            }

            // Set before Connect so a disconnect during the attempt is seen as a failure.
            Connecting = true;
            m_Client.Connect(m_Host, m_Port, m_ConnectionKey);
        }

        internal void Disconnect() {
            if (m_Client != null) {
                m_Client.Stop(Connected);
                m_Client = null;
            }
            Connecting = false;
            Connected = false;
        }
        private void Update() {
            // The timer counts down by frame time, and one tick runs each time it drops below
            // zero. With a 0.05 s step and a 0.12 s frame from 0, it goes to -0.12, -0.07 and
            // -0.02, then 0.03, so three ticks run.
            m_Timer -= Time.deltaTime;
            while (m_Timer < 0f) {
                OnTick(m_FixedTimeStep);
                m_Timer += m_FixedTimeStep;
            }
        }
        private void OnTick(float p_DeltaTime) {
            try {
                m_Client?.PollEvents();
                OnUpdate?.Invoke();
            }
            catch(Exception ex) {
                Logger.Instance.Error($"Exception while polling events: {ex}");
            }
        }
        internal void SendToServer<T>(ref T p_Packet, DeliveryMethod p_Options = DeliveryMethod.ReliableOrdered) where T : INetSerializable {
            try {
                // Before the server peer is known, or after it disconnects, the packet is dropped
                // silently.
                if (m_SelfPeer == null || m_SelfPeer.ConnectionState == ConnectionState.Disconnected) return;
                m_SelfPeer.Send(m_PacketProcessor.SerializePacket(ref p_Packet), p_Options);
            }
            catch(Exception ex) {
                Logger.Instance.Error("[BeatSaberPlus_Multiplayer.Network][BSPConnectionHandler.SendToServer<T>] Error:");
                Logger.Instance.Error(ex);
            }
        }
        public void OnPeerConnected(NetPeer p_NetPeer) {
            m_SelfPeer = p_NetPeer;
            Connected = true;
            Connecting = false;
            OnConnectionStateChanged?.Invoke(true);
        }

        public void OnPeerDisconnected(NetPeer p_NetPeer, DisconnectInfo p_DisconnectInfo) {
            // A drop after a working connection is a state change. A disconnect while still
            // connecting is a failed attempt.
            if (Connected) {
                OnConnectionStateChanged?.Invoke(false);
                Connected = false;
            }

            if (Connecting) {
                OnConnectionFailed?.Invoke();
                Connecting = false;
            }
        }

        public void OnNetworkError(IPEndPoint p_EndPoint, SocketError p_SocketError) {
            Logger.Instance.Error($"[BeatSaberPlus_Multiplayer.Network][BSPConnectionHandler.OnNetworkError] {p_SocketError}");
        }

        public void OnNetworkReceive(NetPeer p_NetPeer, NetPacketReader p_Reader, DeliveryMethod p_DeliveryMethod) {
            OnReceivedData?.Invoke(p_NetPeer, p_Reader, p_DeliveryMethod);
        }

        public void OnNetworkReceiveUnconnected(IPEndPoint p_RemoteEndPoint, NetPacketReader p_Reader, UnconnectedMessageType p_MessageType) { }

        public void OnNetworkLatencyUpdate(NetPeer p_NetPeer, int p_Latency) { }

        public void OnConnectionRequest(ConnectionRequest p_Request) {
            // The handler acts only as a client, so incoming connection requests are refused.
            p_Request.Reject();
        }
    }
}
