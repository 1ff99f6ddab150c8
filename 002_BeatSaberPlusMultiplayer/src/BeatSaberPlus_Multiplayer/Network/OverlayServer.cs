/*
 * Sends multiplayer room activity as JSON to local WebSocket clients on port 2948 at the /socket
 * path. Start subscribes to NetworkManager events and launches a background thread. That thread
 * waits up to 20 seconds for the platform user ID, builds the handshake and starts the server. It
 * then drains the shared send queue to every connected session every 125 ms. The event handlers
 * only fill pooled Event objects and enqueue them while a client is connected; the thread
 * serializes and broadcasts each one, then returns it to the pools. A newly connected session gets
 * the handshake, followed by a replay of the current room, its players, their scores and the last
 * room state.
 */
using BeatSaberPlus_Multiplayer.Models.OverlayIntegration;
using BeatSaberPlus_Multiplayer.Network.Types;
using CP_SDK;
using CP_SDK.Pool;
using CP_SDK_BS.Game;
using CP_SDK_WebSocketSharp;
using CP_SDK_WebSocketSharp.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace BeatSaberPlus_Multiplayer.Network
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    static class OverlayServer
    {
        /// <summary>
        /// Fixed local port for the HTTP server; if anything already holds it, InitServer logs the
        /// failure and no client can connect.
        /// </summary>
        private const int SERVER_PORT = 2948;
        /// <summary>
        /// Reported as ProtocolVersion in the handshake JSON.
        /// </summary>
        private const int PROTOCOL_VERSION = 1;

        /// <summary>
        /// Loop flag for the sender thread. Stop clears it, and the thread stops the server once
        /// its current 125 ms sleep ends.
        /// </summary>
        private static bool m_ThreadRunning = true;
        private static Thread m_Thread;
        private static HttpServer m_HttpServer;
        /// <summary>
        /// Mirrors m_Clients.Count &gt; 0 and is written under the m_Clients lock. Handlers read it
        /// without locking so they can skip building events that nobody would receive.
        /// </summary>
        private static bool m_HavingClients = false;
        /// <summary>
        /// Connected sessions. Guarded by locking the list itself, which both the sender loop and
        /// the connect and disconnect callbacks do.
        /// </summary>
        private static List<OverlaySession> m_Clients = new List<OverlaySession>();

        /// <summary>
        /// Set when a room is joined, so that a later Disconnected status produces one room-left
        /// event; it is then cleared.
        /// </summary>
        private static bool m_WasInRoom = false;
        /// <summary>
        /// Last room state reported to clients. OnRoomUpdated emits only when the state differs
        /// from this value, and newly connected clients are sent this value.
        /// </summary>
        private static ERoomState m_LastRoomState = ERoomState.None;

        /// <summary>
        /// Filled by the sender thread before it starts the server, so connecting sessions receive
        /// the built handshake rather than "{}".
        /// </summary>
        private static string m_Handshake = "{}";
        /// <summary>
        /// Events waiting to be broadcast. NetworkManager callbacks enqueue them and the single
        /// sender thread dequeues them, releasing each to its pools after sending.
        /// </summary>
        private static ConcurrentQueue<Event> m_SendQueue = new ConcurrentQueue<Event>();


        /// <summary>
        /// Subscribes the handlers, ties application quit to Stop, and replaces any previous sender
        /// thread with a new one.
        /// </summary>
        internal static void Start()
        {
            NetworkManager.OnStatusChange += NetworkManager_OnStatusChange;
            NetworkManager.OnRoomJoined += NetworkManager_OnRoomJoined;
            NetworkManager.OnRoomPlayerJoined += NetworkManager_OnRoomPlayerJoined;
            NetworkManager.OnRoomPlayerUpdated += NetworkManager_OnRoomPlayerUpdated;
            NetworkManager.OnRoomPlayerLeaved += NetworkManager_OnRoomPlayerLeaved;
            NetworkManager.MT_OnRoomPlayerScoreUpdated += NetworkManager_MT_OnRoomPlayerScoreUpdated;
            NetworkManager.OnRoomUpdated += NetworkManager_OnRoomUpdated;

            UnityEngine.Application.quitting += Stop;

            // A loop from an earlier start ends first, so only one thread ever holds the port.
            m_ThreadRunning = false;
            // Join blocks the caller until the previous loop finishes its current sleep and has
            // stopped its server.
            m_Thread?.Join();
            m_ThreadRunning = true;
            m_Thread = new Thread(() =>
            {
                /* Prepare the handshake */
                for (var i = 0; string.IsNullOrEmpty(UserPlatform.GetUserID()) && (i < 20); i++)
                {
                    // Wait the user Platform info...
                    Thread.Sleep(1000);
                }

                // If 20 one-second waits pass without platform info, the ID may still be empty
                // here; the handshake is built anyway.
                m_Handshake = JsonConvert.SerializeObject(new JObject()
                {
                    { "_type", "handshake" },

                    { "ProtocolVersion", PROTOCOL_VERSION },
                    { "GameVersion", UnityEngine.Application.version },
                    { "LocalUserName", UserPlatform.GetUserName() },
                    { "LocalUserID", UserPlatform.GetUserID() }
                });

                /* Initialize the Server */
                InitServer();

                while (m_ThreadRunning)
                {
                    // This unlocked check spares the loop from taking the lock when no session is
                    // listening.
                    if (m_HavingClients == true)
                    {
                        // The lock is held for the whole drain, so the client list cannot change
                        // while one event goes out to each session.
                        lock (m_Clients)
                        {
                            while (m_SendQueue.TryDequeue(out var l_Event))
                            {
                                // Each event is serialized once, and the same string is sent to
                                // every client.
                                var l_Serialized = JsonConvert.SerializeObject(l_Event);
                                for (var i = 0; i < m_Clients.Count; i++)
                                {
                                    m_Clients[i].SendData(l_Serialized);
                                }

                                // Event sent, return to pool
                                ReleaseEvent(l_Event);
                            }
                        }
                    }

                    // The 125 ms pause sets both the broadcast delay and how quickly the loop
                    // notices Stop.
                    Thread.Sleep(TimeSpan.FromMilliseconds(125));
                }

                /* Stop the server */
                StopServer();
            });
            m_Thread.Start();
        }

        /// <summary>
        /// Only signals the loop; the sender thread stops the server itself once it sees the flag.
        /// </summary>
        internal static void Stop()
        {
            UnityEngine.Application.quitting -= Stop;
            m_ThreadRunning = false;
        }

        /// <summary>
        /// Called from a session's OnOpen. It registers the session, then sends the handshake and a
        /// room snapshot directly on the calling thread, bypassing the queue.
        /// </summary>
        internal static void OnClientConnected(OverlaySession p_Client)
        {
            lock (m_Clients)
            {
                // The Contains check keeps a session from being listed twice, so it never receives
                // duplicate broadcasts.
                if (m_Clients.Contains(p_Client) == false)
                    m_Clients.Add(p_Client);

                m_HavingClients = true;
            }

            // Any failure while sending the snapshot is logged, and the session stays registered.
            try
            {
                p_Client.SendData(m_Handshake);

                /* Check if we are in a room */
                if (NetworkManager.RoomData != null)
                {
                    /* We will feed a bunch of events to the new-joined user */
                    var l_Event = MTGenericPool<Event>.Get();

                    /* Making an room joined spoofed event */
                    l_Event.FeedRoomJoinedEvent();
                    p_Client.SendData(JsonConvert.SerializeObject(l_Event));
                    ReleaseEvent(l_Event);

                    /* Making player (event) joined spoofed event and feed player join */
                    l_Event = MTGenericPool<Event>.Get();
                    // One pooled PlayerJoined event is reused for all players. Its fields are
                    // overwritten and serialized on each iteration, so a single event and
                    // sub-object are released afterwards.
                    l_Event.PlayerJoined = MTGenericPool<PlayerJoinedEvent>.Get();
                    l_Event.FeedEvent(); // We can reuse the event

                    // Locking the shared player list keeps it from changing while it is
                    // enumerated.
                    lock (NetworkManager.RoomPlayersLUnsafe)
                        foreach (var l_Player in NetworkManager.RoomPlayersLUnsafe)
                        {
                            l_Event.PlayerJoined.LUID = l_Player.LUID;
                            l_Event.PlayerJoined.UserID = l_Player.UserID;
                            l_Event.PlayerJoined.UserName = l_Player.UserName;
                            l_Event.PlayerJoined.Spectating = l_Player.Spectate;
                            p_Client.SendData(JsonConvert.SerializeObject(l_Event));
                        }
                    ReleaseEvent(l_Event);

                    /* Making player score updated spoofed event */
                    l_Event = MTGenericPool<Event>.Get();
                    // Same reuse pattern as above: one ScoreEvent is refilled and sent once per
                    // player.
                    l_Event.Score = MTGenericPool<ScoreEvent>.Get();
                    l_Event.FeedEvent(); // We can reuse the event

                    lock (NetworkManager.RoomPlayersLUnsafe)
                        foreach (var l_Player in NetworkManager.RoomPlayersLUnsafe)
                        {
                            l_Event.Score.LUID = l_Player.LUID;
                            l_Event.Score.Score = l_Player.Score;
                            l_Event.Score.Accuracy = l_Player.Accuracy;
                            l_Event.Score.Combo = l_Player.Combo;
                            l_Event.Score.MissCount = l_Player.MissCount;
                            l_Event.Score.Failed = l_Player.Failed;
                            l_Event.Score.Deleted = l_Player.Deleted;
                            l_Event.Score.Spectating = l_Player.Spectate;
                            p_Client.SendData(JsonConvert.SerializeObject(l_Event));
                        }
                    ReleaseEvent(l_Event);

                    /* Making room state spoofed event */
                    l_Event = MTGenericPool<Event>.Get();
                    // Sends the cached state, which matches what OnRoomUpdated last broadcast.
                    l_Event.RoomState = m_LastRoomState;
                    l_Event.FeedEvent();
                    p_Client.SendData(JsonConvert.SerializeObject(l_Event));
                    ReleaseEvent(l_Event);
                }
            }
            catch (Exception l_Exception)
            {
                Logger.Instance.Error(l_Exception);
            }
        }

        /// <summary>
        /// Called from OnClose. The flag is recomputed under the same lock, so the sender loop
        /// stops draining once the last session leaves.
        /// </summary>
        internal static void OnClientDisconnected(OverlaySession p_Client)
        {
            lock (m_Clients)
            {
                m_Clients.Remove(p_Client);
                m_HavingClients = m_Clients.Count > 0;
            }
        }

        /// <summary>
        /// Only a disconnect that follows a room join produces a room-left event; every other
        /// status is ignored.
        /// </summary>
        private static void NetworkManager_OnStatusChange(ENetworkStatus p_Status)
        {
            if (p_Status == ENetworkStatus.Disconnected && m_WasInRoom == true)
            {
                var l_Event = MTGenericPool<Event>.Get();

                /* Feed as room leaved event */
                l_Event.FeedRoomLeavedEvent();

                /* Send the event */
                if (m_HavingClients == true)
                    m_SendQueue.Enqueue(l_Event);

                /* Reset information */
                m_WasInRoom = false;
                // Resetting to None ensures the next room's first update is sent even if its state
                // equals the old one.
                m_LastRoomState = ERoomState.None;
            }
        }

        /// <summary>
        /// Sends room-joined, then replays each current player through OnRoomPlayerJoined so that
        /// clients learn which players are already present.
        /// </summary>
        private static void NetworkManager_OnRoomJoined()
        {
            if (m_HavingClients == true)
            {
                var l_Event = MTGenericPool<Event>.Get();
                l_Event.FeedRoomJoinedEvent();
                m_SendQueue.Enqueue(l_Event);
            }

            // Set before the player replay, even when there are no clients, so that a later
            // disconnect still emits room-left.
            m_WasInRoom = true;
            lock (NetworkManager.RoomPlayersLUnsafe)
                foreach (var l_Player in NetworkManager.RoomPlayersLUnsafe)
                    NetworkManager_OnRoomPlayerJoined(l_Player);
        }

        /// <summary>
        /// The early return avoids taking and filling a pooled event that no session would read.
        /// </summary>
        private static void NetworkManager_OnRoomPlayerJoined(Types.PlayerData p_Player)
        {
            if (m_HavingClients == false)
                return;

            var l_Event = MTGenericPool<Event>.Get();
            l_Event.PlayerJoined = MTGenericPool<PlayerJoinedEvent>.Get();
            l_Event.PlayerJoined.LUID = p_Player.LUID;
            l_Event.PlayerJoined.UserID = p_Player.UserID;
            l_Event.PlayerJoined.UserName = p_Player.UserName;
            l_Event.PlayerJoined.Spectating = p_Player.Spectate;

            /* Feed as player joined event */
            l_Event.FeedEvent();

            /* Send the event */
            m_SendQueue.Enqueue(l_Event);
        }

        /// <summary>
        /// An update event carries only the LUID and the spectating flag.
        /// </summary>
        private static void NetworkManager_OnRoomPlayerUpdated(Types.PlayerData p_Player)
        {
            if (m_HavingClients == false)
                return;

            var l_Event = MTGenericPool<Event>.Get();
            l_Event.PlayerUpdated = MTGenericPool<PlayerUpdatedEvent>.Get();
            l_Event.PlayerUpdated.LUID = p_Player.LUID;
            l_Event.PlayerUpdated.Spectating = p_Player.Spectate;

            /* Feed as player updated event */
            l_Event.FeedEvent();

            /* Send the event */
            m_SendQueue.Enqueue(l_Event);
        }

        /// <summary>
        /// A leave event carries only the LUID.
        /// </summary>
        private static void NetworkManager_OnRoomPlayerLeaved(Types.PlayerData p_Player)
        {
            if (m_HavingClients == false)
                return;

            var l_Event = MTGenericPool<Event>.Get();
            l_Event.PlayerLeaved = MTGenericPool<PlayerLeavedEvent>.Get();
            l_Event.PlayerLeaved.LUID = p_Player.LUID;

            /* Feed as player leaved event */
            l_Event.FeedEvent();

            /* Send the event */
            m_SendQueue.Enqueue(l_Event);
        }

        /// <summary>
        /// Copies score, accuracy, combo, misses and the failed, deleted and spectating flags into
        /// a pooled ScoreEvent for the queue.
        /// </summary>
        private static void NetworkManager_MT_OnRoomPlayerScoreUpdated(Types.PlayerData p_Player)
        {
            if (m_HavingClients == false)
                return;

            var l_Event = MTGenericPool<Event>.Get();
            l_Event.Score = MTGenericPool<ScoreEvent>.Get();
            l_Event.Score.LUID = p_Player.LUID;
            l_Event.Score.Score = p_Player.Score;
            l_Event.Score.Accuracy = p_Player.Accuracy;
            l_Event.Score.Combo = p_Player.Combo;
            l_Event.Score.MissCount = p_Player.MissCount;
            l_Event.Score.Failed = p_Player.Failed;
            l_Event.Score.Deleted = p_Player.Deleted;
            l_Event.Score.Spectating = p_Player.Spectate;

            /* Feed as player score updated event */
            l_Event.FeedEvent();

            /* Send the event */
            m_SendQueue.Enqueue(l_Event);
        }

        private static void NetworkManager_OnRoomUpdated()
        {
            /* Check if the room state has changed */
            if (m_LastRoomState == NetworkManager.RoomData?.State)
                return;

            // The state is recorded even without clients, so a client that connects later receives
            // it in its snapshot.
            m_LastRoomState = NetworkManager.RoomData.State;
            if (m_HavingClients == true)
            {
                var l_Event = MTGenericPool<Event>.Get();
                l_Event.RoomState = m_LastRoomState;

                /* Feed as room state updated event */
                l_Event.FeedEvent();

                /* Send the event */
                m_SendQueue.Enqueue(l_Event);
            }
        }

        private static void InitServer()
        {
            // A port already in use is logged; the feed then has no clients instead of ending the game.
            try
            {
                m_HttpServer = new HttpServer(SERVER_PORT);
                m_HttpServer.AddWebSocketService<OverlaySession>("/socket");
                m_HttpServer.Start();
            }
            catch (Exception l_Exception)
            {
                // Null means there is no server, so StopServer's null check skips it.
                m_HttpServer = null;
                Logger.Instance.Error("[Network][OverlayServer.InitServer] Error:");
                Logger.Instance.Error(l_Exception);
            }
        }

        private static void StopServer()
        {
            m_HttpServer?.Stop();
        }


        /// <summary>
        /// Each attached sub-event goes back to its own pool and its reference is nulled before the
        /// Event itself is pooled. RoomState is also reset, so a reused Event starts with no stale
        /// payload.
        /// </summary>
        private static void ReleaseEvent(Event p_Event)
        {
            p_Event.RoomState = ERoomState.None;

            if (p_Event.PlayerJoined != null)
            {
                MTGenericPool<PlayerJoinedEvent>.Release(p_Event.PlayerJoined);
                p_Event.PlayerJoined = null;
            }

            if (p_Event.PlayerUpdated != null)
            {
                MTGenericPool<PlayerUpdatedEvent>.Release(p_Event.PlayerUpdated);
                p_Event.PlayerUpdated = null;
            }

            if (p_Event.PlayerLeaved != null)
            {
                MTGenericPool<PlayerLeavedEvent>.Release(p_Event.PlayerLeaved);
                p_Event.PlayerLeaved = null;
            }

            if (p_Event.Score != null)
            {
                MTGenericPool<ScoreEvent>.Release(p_Event.Score);
                p_Event.Score = null;
            }

            MTGenericPool<Event>.Release(p_Event);
        }
    }

    /// <summary>
    /// One instance per WebSocket connection at /socket. It forwards open and close to
    /// OverlayServer, which keeps the list used for broadcasting.
    /// </summary>
    class OverlaySession : WebSocketBehavior
    {
        protected override void OnOpen()
        {
            OverlayServer.OnClientConnected(this);
        }

        protected override void OnClose(CloseEventArgs p_Event)
        {
            OverlayServer.OnClientDisconnected(this);
        }

        /// <summary>
        /// Exposes the protected Send so that OverlayServer can write to a session.
        /// </summary>
        internal void SendData(string p_Data)
        { 
            Send(p_Data);
        }
    }
}
