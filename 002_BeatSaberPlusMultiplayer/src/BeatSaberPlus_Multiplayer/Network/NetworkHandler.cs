/*
 * Runs a LiteNetLib client on its own thread that connects to one server, polls it at a fixed tick
 * and raises events for connection changes, received data and each tick. Other threads queue
 * serialized packets with SendToServer into the front buffer of a pair of queues. Once per tick
 * the loop swaps front and back under a lock, then drains the old front and sends each packet with
 * the delivery method stored in its UserData. Init must run before ConnectToServer so the key and
 * tick interval are set. The loop ends when Disconnect or a peer disconnect clears m_ThreadCond,
 * or on a polling error, and then stops the client and resets the queues and state flags.
 */
using CP_SDK;
using CP_SDK.Misc;
using CP_SDK_LiteNetLib.Layers;
using CP_SDK_LiteNetLib.Utils;
using CP_SDK_LiteNetLib;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace BeatSaberPlus_Multiplayer.Network
{
    internal class NetworkHandler : INetEventListener
    {
        /// <summary>
        /// Double buffer shared by every instance, since it is static: producers enqueue into the
        /// buffer at m_SendFrontQueue while the network thread drains the other after a swap. The
        /// 50 is only an initial capacity.
        /// </summary>
        private static Queue<BNet.BinaryWritter>[] m_SendQueues = new Queue<BNet.BinaryWritter>[2] { new Queue<BNet.BinaryWritter>(50), new Queue<BNet.BinaryWritter>(50) };
        /// <summary>
        /// Volatile flag set by SendToServer, so the loop can skip the lock and swap when nothing
        /// is pending.
        /// </summary>
        private static volatile bool m_SendQueued = false;
        /// <summary>
        /// Index, 0 or 1, of the buffer currently receiving new packets.
        /// </summary>
        private static int m_SendFrontQueue = 0;

        private string m_Host;
        private ushort m_Port;
        private string m_ConnectionKey;

        private NetManager? m_Client;
        private NetPeer? m_SelfPeer;

        private int m_UpdateInterval;
        private bool m_ThreadCond = false;
        private Thread? m_Thread;

        internal event Action<bool>? MT_OnConnectionStateChanged;
        internal event Action? MT_OnConnectionFailed;

        internal event Action<NetPeer, NetDataReader, DeliveryMethod>? MT_OnReceivedData;

        internal event Action<long, long>? MT_OnUpdate;

        internal bool Connected { get; private set; } = false;
        internal bool Connecting { get; private set; } = false;

        internal void Init(string p_ConnectionKey)
        {
            m_ConnectionKey = p_ConnectionKey;
            // Milliseconds per tick, e.g. a TickRate of 20 gives 1000 / 20 = 50 ms. Integer
            // division means a TickRate above 1000 gives 0, so the loop never waits.
            m_UpdateInterval = 1000 / Constants.TickRate;
        }

        internal void ConnectToServer(string p_Host, ushort p_Port)
        {
            // A previous loop, running or still cleaning up after a disconnect, is stopped and
            // joined first, so only one network thread ever uses the shared queues.
            if (m_Thread != null)
            {
                m_ThreadCond = false;
                if (m_Thread.IsAlive)
                    m_Thread.Join();

                m_Thread = null;
            }

            m_Host = p_Host;
            m_Port = p_Port;

            m_ThreadCond = true;
            // ConnectToServer returns at once; success or failure arrives later through the
            // connection events raised from this thread.
            m_Thread = new Thread(UpdateThread);
            m_Thread.Start();
        }

        internal void Disconnect()
        {
            // Only signals the loop, which sees the flag at its next check, so cleanup happens on
            // the network thread up to one tick later.
            m_ThreadCond = false;
        }

        private void UpdateThread()
        {
            // Drops anything still queued from a previous session before connecting again.
            ClearSendQueues();

            m_Client = new NetManager(this);
            
            // Reconnect stuff
            m_Client.ReconnectDelay = 200;
            // LiteNetLib retries the connection up to 10 times, 200 ms apart, before it reports
            // the attempt as failed through OnPeerDisconnected.
            m_Client.MaxConnectAttempts = 10;

            // Start
            m_Client.StartInManualMode(0);
            Connecting = true;
            // Connecting stays true until OnPeerConnected or OnPeerDisconnected clears it.
            m_Client.Connect(m_Host, m_Port, m_ConnectionKey);

            // Thread loop
            long l_LastTime = Time.UnixTimeNowMS();
            int l_UpdateSleepMS = 0;
            while (m_ThreadCond)
            {
                // Wait for interval
                if (l_UpdateSleepMS > 0)
                {
                    // Sleeps 2 ms less than the time left so that it wakes slightly early rather
                    // than late; with 1 ms left it only yields. E.g. 12 ms left gives Sleep(10).
                    if (l_UpdateSleepMS < 2) Thread.Yield(); else Thread.Sleep(l_UpdateSleepMS - 2);
                    // Checked again after waiting, so a Disconnect during the sleep skips one more
                    // poll.
                    if (!m_ThreadCond) break;
                }

                // Timing
                long l_CurTime = Time.UnixTimeNowMS();
                long l_DeltaTime = l_CurTime - l_LastTime;
                l_LastTime = l_CurTime;

                // Process socket
                if (m_SendQueued)
                {
                    // After the swap, new sends go to the other buffer, so this one can be drained
                    // without holding the lock.
                    int l_FrontQueue = m_SendFrontQueue;
                    int l_BackQueue = (m_SendFrontQueue + 1) & 1;
                    lock (m_SendQueues)
                    {
                        m_SendFrontQueue = l_BackQueue;
                        m_SendQueued = false;
                    }

                    var l_PacketQueue = m_SendQueues[l_FrontQueue];
                    while (l_PacketQueue.Count > 0)
                    {
                        var l_Packet = l_PacketQueue.Dequeue();
                        try
                        {
                            // UserData holds the DeliveryMethod chosen in SendToServer, and
                            // m_SelfPeer is set because SendToServer enqueues only while
                            // connected.
                            m_SelfPeer!.Send(l_Packet.GetData(), 0, l_Packet.GetSize(), (DeliveryMethod)l_Packet.UserData!);
                        }
                        catch (Exception l_Exception)
                        {
                            Logger.Instance.Error("[Network][NetworkHandler.UpdateThread] Send error:");
                            Logger.Instance.Error(l_Exception);
                        }
                        finally
                        {
                            // Every dequeued packet is released, whether or not the send
                            // succeeded.
                            BNet.Protocol.Release(l_Packet);
                        }
                    }
                }
                try
                {
                    // In manual mode the client does no work on its own: ManualUpdate advances its
                    // timers by the elapsed milliseconds and ManualReceive reads pending
                    // datagrams.
                    m_Client.ManualUpdate((int)l_DeltaTime);
                    m_Client.ManualReceive();
                }
                catch (Exception l_Exception)
                {
                    Logger.Instance.Error("[Network][ConnectionHandler.NetworkHandler] Polling error:");
                    Logger.Instance.Error(l_Exception);
                    // A polling failure drops the queued packets and ends the loop, which then
                    // runs the cleanup below.
                    ClearSendQueues();
                    break;
                }

                // Call update
                l_CurTime = Time.UnixTimeNowMS();
                // Handlers get the current time and the tick delta in ms; their exceptions are
                // logged, so a failing handler does not stop the loop.
                try { MT_OnUpdate?.Invoke(l_CurTime, l_DeltaTime); }
                catch (Exception l_Exception)
                {
                    Logger.Instance.Error("[Network][NetworkHandler.UpdateThread] Update error:");
                    Logger.Instance.Error(l_Exception);
                }

                // Calculate interval
                l_CurTime = Time.UnixTimeNowMS();
                // Time left in this tick, measured from its start. E.g. with a 50 ms interval and
                // 8 ms of work this gives 42; if the tick overran it is negative and the next
                // iteration does not wait.
                l_UpdateSleepMS = (int)(l_LastTime + m_UpdateInterval - l_CurTime);
            }

            // Clean up
            try { m_Client.Stop(Connected); } catch { }
            m_Client = null;

            Connecting = false;
            Connected = false;
            ClearSendQueues();
            m_ThreadCond = false;
        }

        /// <summary>
        /// Under the same lock used by senders, releases every packet in both buffers and clears
        /// the pending flag.
        /// </summary>
        private void ClearSendQueues()
        {
            lock (m_SendQueues)
            {
                for (int l_I = 0; l_I < m_SendQueues.Length; l_I++)
                    while (m_SendQueues[l_I].Count > 0)
                        try { BNet.Protocol.Release(m_SendQueues[l_I].Dequeue()); }
                        catch (Exception) { }

                m_SendQueued = false;
            }
        }

        internal void SendToServer<t_PacketType>(ref t_PacketType p_Packet, bool p_Reliable = true) where t_PacketType : struct, BNet.IPacket
        {
            // Packets sent while not connected are dropped without being queued.
            if (m_SelfPeer == null || !Connected)
                return;

            BNet.BinaryWritter l_Writter = BNet.Protocol.SerializePacket(ref p_Packet)!;
            try
            {
                if (l_Writter == null)
                    throw new Exception("Serialization failed!");

                // Unreliable packets use Sequenced, where LiteNetLib discards a packet that
                // arrives after a newer one.
                l_Writter.UserData = p_Reliable ? DeliveryMethod.ReliableOrdered : DeliveryMethod.Sequenced;
                lock (m_SendQueues)
                {
                    // The enqueue and the flag are set under the lock the loop takes to swap, so
                    // the packet lands in a buffer the loop will later drain.
                    m_SendQueues[m_SendFrontQueue].Enqueue(l_Writter);
                    m_SendQueued = true;
                }
            }
            catch (Exception l_Exception)
            {
                Logger.Instance.Error("[Network][ConnectionHandler.SendToServer<T>] Error:");
                Logger.Instance.Error(l_Exception);
            }
        }

        public void OnPeerConnected(NetPeer p_NetPeer)
        {
            // Stores the peer that the send loop and SendToServer rely on.
            m_SelfPeer = p_NetPeer;
            Connected = true;
            Connecting = false;
            MT_OnConnectionStateChanged?.Invoke(true);
        }

        public void OnPeerDisconnected(NetPeer p_NetPeer, DisconnectInfo p_DisconnectInfo)
        {
            // Any disconnect ends the loop; the two checks below tell a lost live connection apart
            // from a failed connection attempt.
            m_ThreadCond = false;

            if (Connected)
            {
                MT_OnConnectionStateChanged?.Invoke(false);
                Connected = false;
            }

            if (Connecting)
            {
                MT_OnConnectionFailed?.Invoke();
                Connecting = false;
            }
        }

        public void OnNetworkError(IPEndPoint p_EndPoint, System.Net.Sockets.SocketError p_SocketError)
        {
            Logger.Instance.Error($"[Network][ConnectionHandler.OnNetworkError] {p_SocketError}");
        }

        public void OnNetworkReceive(NetPeer p_NetPeer, NetPacketReader p_Reader, DeliveryMethod p_DeliveryMethod)
        {
            MT_OnReceivedData?.Invoke(p_NetPeer, p_Reader, p_DeliveryMethod);
        }

        public void OnNetworkReceiveUnconnected(IPEndPoint p_RemoteEndPoint, NetPacketReader p_Reader, UnconnectedMessageType p_MessageType)
        {
        }

        public void OnNetworkLatencyUpdate(NetPeer p_NetPeer, int p_Latency)
        {
        }

        public void OnConnectionRequest(ConnectionRequest p_Request)
        {
            // Every incoming connection request is rejected, since this handler acts only as a
            // client.
            p_Request.Reject();
        }
    }
}
