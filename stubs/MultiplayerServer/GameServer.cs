// Stand-in for the multiplayer game server and its load balancer: rooms on 127.0.0.1 over reliable UDP (the
// LiteNetLib package) with the client's own packet code, and the public room search over HTTP on the same port. It authenticates by protocol version (the licence field is never read),
// creates rooms, joins them by code or quick play, and answers each room action as the client expects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Packets;
using BeatSaberPlus_Multiplayer.Network.Types;
using LiteNetLib;

namespace MultiplayerServer
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    public sealed class GameServer : IDisposable
    {
        private const int ProtocolVersion = 16;
        /// <summary>The warm-up's deadline, which the room's clients count down, is this far after the host's start.</summary>
        private const int WarmUpMs = 10000;

        private sealed class Client
        {
            internal NetPeer Peer;
            internal PlayerData Player;
            internal Room Room;
        }

        private sealed class Room
        {
            internal RoomData Data;
            internal List<Client> Clients = new List<Client>();
        }

        private static GameServer s_Handling;
        private static Client s_From;

        private readonly NetManager m_Manager;
        private readonly Thread m_Thread;
        private readonly HttpListener m_LoadBalancer;
        private volatile bool m_Running = true;
        private readonly Dictionary<NetPeer, Client> m_Clients = new Dictionary<NetPeer, Client>();
        private readonly List<Room> m_Rooms = new List<Room>();
        private readonly Dictionary<string, string> m_Bans = new Dictionary<string, string>();
        private readonly Random m_Random = new Random();
        private uint m_NextLUID = 1;

        static GameServer()
        {
            Protocol.Register<CMsgAuth>(OnAuth);
            Protocol.Register<CMsgMenuCreateRoomRequest>(OnCreateRoom);
            Protocol.Register<CMsgMenuJoinRoomRequest>(OnJoinRoom);
            Protocol.Register<CMsgMenuQuickPlayRequest>(OnQuickPlay);
            Protocol.Register<CMsgRoomKick>(OnKick);
            Protocol.Register<CMsgRoomMakeHost>(OnMakeHost);
            Protocol.Register<CMsgRoomPlayerIK>(OnPlayerIK);
            Protocol.Register<CMsgRoomPlayerLiveChannels>(OnLiveChannels);
            Protocol.Register<CMsgRoomPlayerMapDownloadError>((ref CMsgRoomPlayerMapDownloadError _) => s_Handling.SetPlayerState(EPlayerState.DownloadingError, 0f));
            Protocol.Register<CMsgRoomPlayerMapDownloading>((ref CMsgRoomPlayerMapDownloading p) => s_Handling.SetPlayerState(EPlayerState.Downloading, p.Progress));
            Protocol.Register<CMsgRoomPlayerMapMissingMods>((ref CMsgRoomPlayerMapMissingMods _) => s_Handling.SetPlayerState(EPlayerState.MissingMods, 0f));
            Protocol.Register<CMsgRoomPlayerMapReady>((ref CMsgRoomPlayerMapReady _) => s_Handling.SetPlayerState(EPlayerState.MapReady, 1f));
            Protocol.Register<CMsgRoomPlayerScore>(OnScore);
            Protocol.Register<CMsgRoomPlayerSelectLevel>(OnSelectLevel);
            Protocol.Register<CMsgRoomPlayerSetReady>(OnSetReady);
            Protocol.Register<CMsgRoomPlayerSetSpectate>(OnSetSpectate);
            Protocol.Register<CMsgRoomRegenerateCode>((ref CMsgRoomRegenerateCode _) => s_Handling.HostUpdate(r => r.RoomCode = s_Handling.NewCode()));
            Protocol.Register<CMsgRoomSetDemocracy>((ref CMsgRoomSetDemocracy p) => { bool on = p.Democracy; s_Handling.HostUpdate(r => SetFlag(r, ERoomFlag.Democracy, on)); });
            Protocol.Register<CMsgRoomSetFreeModifiers>((ref CMsgRoomSetFreeModifiers p) => { bool on = p.FreeModifiers; s_Handling.HostUpdate(r => SetFlag(r, ERoomFlag.FreeModifiers, on)); });
            Protocol.Register<CMsgRoomSetPrivate>((ref CMsgRoomSetPrivate p) => { bool on = p.Private; s_Handling.HostUpdate(r => SetFlag(r, ERoomFlag.Private, on)); });
            Protocol.Register<CMsgRoomSetModifiers>(OnSetModifiers);
            Protocol.Register<CMsgRoomStopLevel>(OnStopLevel);
        }

        /// <summary>Listens on 127.0.0.1 at the port given (0: any free port, see Port).</summary>
        public GameServer(int p_Port)
        {
            EventBasedNetListener l_Listener = new EventBasedNetListener();
            l_Listener.ConnectionRequestEvent += p_Request => p_Request.Accept();
            l_Listener.PeerConnectedEvent += p_Peer => m_Clients[p_Peer] = new Client { Peer = p_Peer };
            l_Listener.PeerDisconnectedEvent += (p_Peer, _) => Disconnected(p_Peer);
            l_Listener.NetworkReceiveEvent += Receive;

            m_Manager = new NetManager(l_Listener) { IPv6Enabled = false };
            if (!m_Manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, p_Port))
                throw new InvalidOperationException($"cannot listen on 127.0.0.1:{p_Port}");

            m_LoadBalancer = new HttpListener();
            m_LoadBalancer.Prefixes.Add($"http://127.0.0.1:{Port}/");
            m_LoadBalancer.Start();
            m_LoadBalancer.BeginGetContext(AnswerLoadBalancer, null);

            m_Thread = new Thread(() =>
            {
                while (m_Running)
                {
                    lock (this)
                        m_Manager.PollEvents();
                    Thread.Sleep(5);
                }
            }) { IsBackground = true, Name = "MultiplayerServer" };
            m_Thread.Start();
        }

        public int Port => m_Manager.LocalPort;

        /// <summary>How many clients are connected.</summary>
        public int ConnectedCount
        {
            get
            {
                lock (this)
                    return m_Clients.Count;
            }
        }

        /// <summary>Refuses the user's next sign-ins with the reason given.</summary>
        public void Ban(string p_UserID, string p_Reason)
        {
            lock (this)
                m_Bans[p_UserID] = p_Reason;
        }

        /// <summary>Opens a room held by a player who is not connected, as another player's room would be; returns its code.</summary>
        public string OpenRoom(string p_UserName, bool p_Private)
        {
            lock (this)
            {
                Client l_Owner = new Client { Player = NewPlayer(p_UserName, p_UserName) };
                Room l_Room = NewRoom(l_Owner, ERoomType.Normal);
                SetFlag(l_Room.Data, ERoomFlag.Private, p_Private);
                return l_Room.Data.RoomCode;
            }
        }

        /// <summary>Another player, not connected here, joins the room of the code given; returns the player's LUID.</summary>
        public uint JoinRoom(string p_Code, string p_UserName)
        {
            lock (this)
            {
                Client l_Client = new Client { Player = NewPlayer(p_UserName, p_UserName) };
                Join(l_Client, m_Rooms.First(r => r.Data.RoomCode == p_Code), null);
                return l_Client.Player.LUID;
            }
        }

        /// <summary>A player who is not connected here picks a level, as the client's level browser sends it.</summary>
        public void SelectLevel(uint p_LUID, string p_LevelID, string p_Characteristic, byte p_Difficulty)
        {
            lock (this)
            {
                Client l_Client = m_Rooms.SelectMany(r => r.Clients).First(c => c.Player.LUID == p_LUID);
                s_Handling = this;
                s_From = l_Client;
                var l_Packet = new CMsgRoomPlayerSelectLevel();
                l_Packet.SelectedLevel = new Level(p_LevelID, p_Characteristic, p_Difficulty);
                OnSelectLevel(ref l_Packet);
            }
        }

        /// <summary>A player of the room (one not connected here) raises their head to the height given, as their game would send it.</summary>
        public void MoveHead(string p_RoomCode, string p_UserName, float p_Height)
        {
            lock (this)
            {
                Room l_Room = m_Rooms.First(r => r.Data.RoomCode == p_RoomCode);
                PlayerData l_Player = l_Room.Clients.First(c => c.Player.UserName == p_UserName).Player;
                var l_Rest = new NodeIKState(new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 1f));
                SendRoom(l_Room, new SMsgRoomPlayerIK
                {
                    LUID = l_Player.LUID, Time = new SyncedTime(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
                    Head = new NodeIKState(new Vector3(0f, p_Height, 0f), new Quaternion(0f, 0f, 0f, 1f)), LeftHand = l_Rest, RightHand = l_Rest
                }, null, DeliveryMethod.Sequenced);
            }
        }

        /// <summary>A player of the room (one not connected here) has the warming-up room's map loaded, as their game would report it.</summary>
        public void MapReady(string p_RoomCode, string p_UserName)
        {
            lock (this)
            {
                s_Handling = this;
                s_From = m_Rooms.First(r => r.Data.RoomCode == p_RoomCode).Clients.First(c => c.Player.UserName == p_UserName);
                SetPlayerState(EPlayerState.MapReady, 1f);
            }
        }

        /// <summary>A player of the room (one not connected here) goes live on the stream channel given.</summary>
        public void GoLive(string p_RoomCode, string p_UserName, string p_Service, string p_Channel)
        {
            lock (this)
            {
                Room l_Room = m_Rooms.First(r => r.Data.RoomCode == p_RoomCode);
                PlayerData l_Player = l_Room.Clients.First(c => c.Player.UserName == p_UserName).Player;
                l_Player.LiveChannels.Add((p_Service, p_Channel));
                SendRoom(l_Room, PlayerState(l_Player));
            }
        }

        /// <summary>The room's host (not connected here) kicks the player named.</summary>
        public void HostKicks(string p_RoomCode, string p_UserName)
        {
            lock (this)
            {
                Client l_Target = m_Rooms.First(r => r.Data.RoomCode == p_RoomCode).Clients.First(c => c.Player.UserName == p_UserName);
                Send(l_Target, new SMsgKickedFromRoom { Reason = "Kicked by the host" });
                Leave(l_Target);
            }
        }

        public void Dispose()
        {
            m_LoadBalancer.Close();
            m_Running = false;
            m_Thread.Join();
            m_Manager.Stop(true);
        }

        /// <summary>
        /// The load balancer's room search, on the same port over HTTP: GET /?version=16&amp;findRoom=text
        /// lists the public rooms whose code or host name holds the text.
        /// </summary>
        private void AnswerLoadBalancer(IAsyncResult p_Result)
        {
            HttpListenerContext l_Context;
            try
            {
                l_Context = m_LoadBalancer.EndGetContext(p_Result);
                m_LoadBalancer.BeginGetContext(AnswerLoadBalancer, null);
            }
            catch (Exception)
            {
                return;
            }

            string l_Search = l_Context.Request.QueryString["findRoom"] ?? string.Empty;
            object l_Reply;
            lock (this)
            {
                l_Reply = l_Context.Request.QueryString["version"] != ProtocolVersion.ToString()
                    ? new { error = true, rooms = Array.Empty<object>() }
                    : new
                    {
                        error = false,
                        rooms = m_Rooms.Where(r => (r.Data.RoomFlags & ERoomFlag.Private) == 0)
                                       .Select(r => new { code = r.Data.RoomCode, name = HostName(r), players = r.Clients.Count, maxPlayers = r.Data.MaxPlayers })
                                       .Where(r => r.code.Contains(l_Search, StringComparison.OrdinalIgnoreCase) || r.name.Contains(l_Search, StringComparison.OrdinalIgnoreCase))
                                       .ToArray<object>()
                    };
            }
            byte[] l_Body = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(l_Reply));
            l_Context.Response.ContentType = "application/json";
            l_Context.Response.OutputStream.Write(l_Body, 0, l_Body.Length);
            l_Context.Response.Close();
        }

        private static string HostName(Room p_Room) => p_Room.Clients.FirstOrDefault(c => c.Player.LUID == p_Room.Data.HostLUID)?.Player.UserName ?? string.Empty;

        private void Receive(NetPeer p_Peer, NetPacketReader p_Reader, byte p_Channel, DeliveryMethod p_Method)
        {
            s_Handling = this;
            s_From = m_Clients[p_Peer];
            try
            {
                Protocol.HandlePackets(p_Reader.RawData, p_Reader.Position, p_Reader.RawDataSize, true);
            }
            catch (Exception l_Exception)
            {
                Console.WriteLine($"[Server] bad message from {p_Peer.Address}: {l_Exception.Message}");
            }
            p_Reader.Recycle();
        }

        private void Disconnected(NetPeer p_Peer)
        {
            if (m_Clients.Remove(p_Peer, out Client l_Client))
                Leave(l_Client);
        }

        ////////////////////////////// Sending //////////////////////////////

        private static void Send<T>(Client p_To, T p_Packet, DeliveryMethod p_Method = DeliveryMethod.ReliableOrdered) where T : struct, IPacket
        {
            if (p_To.Peer == null)
                return;

            BinaryWritter l_Writter = Protocol.SerializePacket(ref p_Packet);
            p_To.Peer.Send(l_Writter.GetData(), 0, l_Writter.GetSize(), p_Method);
            Protocol.Release(l_Writter);
        }

        private static void SendRoom<T>(Room p_Room, T p_Packet, Client p_Except = null, DeliveryMethod p_Method = DeliveryMethod.ReliableOrdered) where T : struct, IPacket
        {
            foreach (Client l_Client in p_Room.Clients.Where(c => c != p_Except))
                Send(l_Client, p_Packet, p_Method);
        }

        private static SMsgRoomPlayerState PlayerState(PlayerData p_Player)
        {
            var l_Packet = new SMsgRoomPlayerState();
            l_Packet.LUID = p_Player.LUID;
            l_Packet.IsReady = p_Player.IsReady;
            l_Packet.Spectate = p_Player.Spectate;
            l_Packet.State = p_Player.State;
            l_Packet.StateProgress = p_Player.StateProgress;
            l_Packet.LiveChannels.AddRange(p_Player.LiveChannels);
            return l_Packet;
        }

        private static void SendRoomState(Room p_Room, ERoomState p_State, long p_StateTime)
        {
            p_Room.Data.State = p_State;
            p_Room.Data.StateTime = new SyncedTime(p_StateTime);
            SendRoom(p_Room, new SMsgRoomState { State = p_State, StateTime = p_Room.Data.StateTime });
        }

        ////////////////////////////// Menu //////////////////////////////

        private static void OnAuth(ref CMsgAuth p_Packet)
        {
            var l_Result = new SMsgAuthResult { Error = "", BanReason = "" };
            if (p_Packet.ProtocolVersion != ProtocolVersion)
                l_Result.Error = $"Protocol version {p_Packet.ProtocolVersion} is not supported, update your mod!";
            else if (s_Handling.m_Bans.TryGetValue(p_Packet.UserID, out string l_Reason))
            {
                l_Result.Error = "Banned";
                l_Result.BanReason = l_Reason;
            }
            else
            {
                s_From.Player = s_Handling.NewPlayer(p_Packet.UserID, p_Packet.UserName);
                s_From.Player.AvatarData = p_Packet.AvatarData;
                s_From.Player.LiveChannels.AddRange(p_Packet.LiveChannels);
            }
            Send(s_From, l_Result);
        }

        private static void OnCreateRoom(ref CMsgMenuCreateRoomRequest p_Packet)
        {
            var l_Result = new SMsgRoomCreateResult();
            if (s_From.Player == null || s_From.Room != null)
                l_Result.Error = s_From.Player == null ? "Not authenticated" : "Already in a room";
            else
            {
                l_Result.RoomData = s_Handling.NewRoom(s_From, p_Packet.RoomType).Data;
                l_Result.PlayerData = s_From.Player;
            }
            Send(s_From, l_Result);
        }

        private static void OnJoinRoom(ref CMsgMenuJoinRoomRequest p_Packet)
        {
            string l_Code = p_Packet.Code?.Trim().ToUpperInvariant();
            s_Handling.Join(s_From, s_Handling.m_Rooms.FirstOrDefault(r => r.Data.RoomCode == l_Code), "Room not found!");
        }

        private static void OnQuickPlay(ref CMsgMenuQuickPlayRequest p_Packet)
        {
            if (s_From.Player == null || s_From.Room != null)
            {
                s_Handling.Join(s_From, null, s_From.Player == null ? "Not authenticated" : "Already in a room");
                return;
            }

            Room l_Room = s_Handling.m_Rooms.FirstOrDefault(r => r.Data.RoomType == ERoomType.Normal
                && (r.Data.RoomFlags & ERoomFlag.Private) == 0
                && r.Data.State == ERoomState.SelectingSong
                && r.Clients.Count < r.Data.MaxPlayers);
            if (l_Room == null)
            {
                l_Room = s_Handling.NewRoom(s_From, ERoomType.Normal);
                l_Room.Clients.Remove(s_From);
                s_From.Room = null;
            }
            s_Handling.Join(s_From, l_Room, null);
        }

        private void Join(Client p_Client, Room p_Room, string p_NotFound)
        {
            var l_Result = new SMsgRoomJoinResult();
            if (p_Client.Player == null || p_Client.Room != null)
                l_Result.Error = p_Client.Player == null ? "Not authenticated" : "Already in a room";
            else if (p_Room == null)
                l_Result.Error = p_NotFound;
            else if (p_Room.Clients.Count >= p_Room.Data.MaxPlayers)
                l_Result.Error = "Room is full!";
            else
            {
                p_Room.Clients.Add(p_Client);
                p_Client.Room = p_Room;
                l_Result.RoomData = p_Room.Data;
                l_Result.Players.AddRange(p_Room.Clients.Select(c => c.Player));
                SendRoom(p_Room, new SMsgRoomPlayerJoined { PlayerData = p_Client.Player }, p_Client);
            }
            Send(p_Client, l_Result);
        }

        private PlayerData NewPlayer(string p_UserID, string p_UserName)
        {
            return new PlayerData { LUID = m_NextLUID++, UserID = p_UserID, UserName = p_UserName, FancyUserName = p_UserName };
        }

        private Room NewRoom(Client p_Host, ERoomType p_Type)
        {
            Room l_Room = new Room();
            l_Room.Data = new RoomData
            {
                RoomID = Guid.NewGuid().ToString(),
                RoomType = p_Type,
                RoomFlags = ERoomFlag.IKEnabled,
                Tags = "",
                RoomCode = NewCode(),
                MaxPlayers = p_Type == ERoomType.Tournament ? 50 : 10,
                HostLUID = p_Host.Player.LUID,
                State = ERoomState.SelectingSong,
                StateTime = new SyncedTime(0),
                SelectedLevel = new Level(),
                Modifiers = new Modifiers()
            };
            l_Room.Clients.Add(p_Host);
            p_Host.Room = l_Room;
            m_Rooms.Add(l_Room);
            return l_Room;
        }

        private string NewCode()
        {
            const string l_Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string l_Code;
            do l_Code = new string(Enumerable.Range(0, 5).Select(_ => l_Letters[m_Random.Next(l_Letters.Length)]).ToArray());
            while (m_Rooms.Any(r => r.Data.RoomCode == l_Code));
            return l_Code;
        }

        private void Leave(Client p_Client)
        {
            Room l_Room = p_Client.Room;
            if (l_Room == null)
                return;

            l_Room.Clients.Remove(p_Client);
            p_Client.Room = null;
            if (l_Room.Clients.Count == 0)
            {
                m_Rooms.Remove(l_Room);
                return;
            }

            SendRoom(l_Room, new SMsgRoomPlayerLeaved { LUID = p_Client.Player.LUID });
            if (l_Room.Data.HostLUID == p_Client.Player.LUID)
            {
                l_Room.Data.HostLUID = l_Room.Clients[0].Player.LUID;
                SendRoom(l_Room, new SMsgRoomUpdated { RoomData = l_Room.Data });
            }
        }

        ////////////////////////////// Room //////////////////////////////

        private static bool IsHost => s_From.Room != null && s_From.Room.Data.HostLUID == s_From.Player.LUID;

        private static void SetFlag(RoomData p_Room, ERoomFlag p_Flag, bool p_On)
        {
            p_Room.RoomFlags = p_On ? p_Room.RoomFlags | p_Flag : p_Room.RoomFlags & ~p_Flag;
        }

        /// <summary>A change of the room's settings, which only the host may make, sent to everyone in the room.</summary>
        private void HostUpdate(Action<RoomData> p_Change)
        {
            if (!IsHost)
                return;

            p_Change(s_From.Room.Data);
            SendRoom(s_From.Room, new SMsgRoomUpdated { RoomData = s_From.Room.Data });
        }

        private void SetPlayerState(EPlayerState p_State, float p_Progress)
        {
            Room l_Room = s_From.Room;
            if (l_Room == null)
                return;

            s_From.Player.State = p_State;
            s_From.Player.StateProgress = p_Progress;
            SendRoom(l_Room, PlayerState(s_From.Player));

            // Once every player who plays has the map, the level starts for all in three seconds.
            var l_Players = l_Room.Clients.Where(c => !c.Player.Spectate).ToList();
            if (l_Room.Data.State == ERoomState.WarmingUp && l_Players.All(c => c.Player.State == EPlayerState.MapReady))
            {
                foreach (Client l_Client in l_Players)
                {
                    l_Client.Player.State = EPlayerState.Playing;
                    SendRoom(l_Room, PlayerState(l_Client.Player));
                }
                SendRoomState(l_Room, ERoomState.Playing, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 3000);
            }
        }

        private static void OnSetReady(ref CMsgRoomPlayerSetReady p_Packet)
        {
            Room l_Room = s_From.Room;
            if (l_Room == null)
                return;

            if (IsHost && p_Packet.Ready && l_Room.Data.State == ERoomState.SelectingSong)
            {
                if (string.IsNullOrEmpty(l_Room.Data.SelectedLevel.LevelID))
                    Send(s_From, new SMsgRoomMapError());
                else
                    SendRoomState(l_Room, ERoomState.WarmingUp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + WarmUpMs);
            }
            else if (IsHost && !p_Packet.Ready && l_Room.Data.State == ERoomState.WarmingUp)
                SendRoomState(l_Room, ERoomState.SelectingSong, 0);
            else
            {
                s_From.Player.IsReady = p_Packet.Ready;
                SendRoom(l_Room, PlayerState(s_From.Player));
            }
        }

        private static void OnSelectLevel(ref CMsgRoomPlayerSelectLevel p_Packet)
        {
            Room l_Room = s_From.Room;
            if (l_Room == null)
                return;

            s_From.Player.SelectedLevel = p_Packet.SelectedLevel;
            SendRoom(l_Room, new SMsgRoomPlayerSelectedLevel { LUID = s_From.Player.LUID, SelectedLevel = p_Packet.SelectedLevel });
            if (IsHost && l_Room.Data.State == ERoomState.SelectingSong)
            {
                l_Room.Data.SelectedLevel = p_Packet.SelectedLevel;
                SendRoom(l_Room, new SMsgRoomSelectedLevel { SelectedLevel = p_Packet.SelectedLevel });
            }
        }

        private static void OnSetSpectate(ref CMsgRoomPlayerSetSpectate p_Packet)
        {
            if (s_From.Room == null)
                return;

            s_From.Player.Spectate = p_Packet.Spectate;
            SendRoom(s_From.Room, PlayerState(s_From.Player));
        }

        private static void OnLiveChannels(ref CMsgRoomPlayerLiveChannels p_Packet)
        {
            s_From.Player?.LiveChannels_CopyValuesSafe(p_Packet.LiveChannels);
            if (s_From.Room != null)
                SendRoom(s_From.Room, PlayerState(s_From.Player));
        }

        private static void OnSetModifiers(ref CMsgRoomSetModifiers p_Packet)
        {
            Room l_Room = s_From.Room;
            if (l_Room == null)
                return;

            s_From.Player.Modifiers = p_Packet.Modifiers;
            SendRoom(l_Room, new SMsgRoomPlayerModifiers { LUID = s_From.Player.LUID, Modifiers = p_Packet.Modifiers });
            if (IsHost)
            {
                l_Room.Data.Modifiers = p_Packet.Modifiers;
                SendRoom(l_Room, new SMsgRoomModifiers { Modifiers = p_Packet.Modifiers });
            }
        }

        private static void OnScore(ref CMsgRoomPlayerScore p_Packet)
        {
            Room l_Room = s_From.Room;
            if (l_Room == null || l_Room.Data.State != ERoomState.Playing)
                return;

            PlayerData l_Player = s_From.Player;
            l_Player.Score = p_Packet.Score;
            l_Player.Accuracy = p_Packet.Accuracy;
            l_Player.HitCount = p_Packet.HitCount;
            l_Player.MissCount = p_Packet.MissCount;
            l_Player.Combo = p_Packet.Combo;
            l_Player.MaxCombo = Math.Max(l_Player.MaxCombo, p_Packet.Combo);
            l_Player.Failed = p_Packet.Failed;
            l_Player.Deleted = p_Packet.Deleted;
            SendRoom(l_Room, new SMsgRoomPlayerScore
            {
                LUID = l_Player.LUID, Score = l_Player.Score, Accuracy = l_Player.Accuracy, HitCount = l_Player.HitCount,
                MissCount = l_Player.MissCount, Combo = l_Player.Combo, MaxCombo = l_Player.MaxCombo, Failed = l_Player.Failed, Deleted = l_Player.Deleted
            });
        }

        private static void OnStopLevel(ref CMsgRoomStopLevel p_Packet)
        {
            if (!IsHost || s_From.Room.Data.State != ERoomState.Playing)
                return;

            SendRoom(s_From.Room, new SMsgRoomStopLevel());
            SendRoomState(s_From.Room, ERoomState.SelectingSong, 0);
        }

        private static void OnKick(ref CMsgRoomKick p_Packet)
        {
            uint l_LUID = p_Packet.LUID;
            Client l_Target = IsHost ? s_From.Room.Clients.FirstOrDefault(c => c.Player.LUID == l_LUID && c != s_From) : null;
            if (l_Target == null)
                return;

            Send(l_Target, new SMsgKickedFromRoom { Reason = "Kicked by the host" });
            s_Handling.Leave(l_Target);
        }

        private static void OnMakeHost(ref CMsgRoomMakeHost p_Packet)
        {
            uint l_LUID = p_Packet.LUID;
            if (IsHost && s_From.Room.Clients.Any(c => c.Player.LUID == l_LUID))
                s_Handling.HostUpdate(r => r.HostLUID = l_LUID);
        }

        private static void OnPlayerIK(ref CMsgRoomPlayerIK p_Packet)
        {
            if (s_From.Room == null || (s_From.Room.Data.RoomFlags & ERoomFlag.IKEnabled) == 0)
                return;

            SendRoom(s_From.Room, new SMsgRoomPlayerIK
            {
                LUID = s_From.Player.LUID, Time = new SyncedTime(p_Packet.Time.ToLocaleTimeMS()),
                Head = p_Packet.Head, LeftHand = p_Packet.LeftHand, RightHand = p_Packet.RightHand
            }, s_From, DeliveryMethod.Sequenced);
        }
    }
}
