/*
 * Keeps the client side of a multiplayer session. It opens a connection through a
 * BSPConnectionHandler component, authenticates, and mirrors the server's room and player state in
 * RoomData, RoomPlayers and SelfPlayer. Outgoing requests are built as CMsg packets and handed to
 * the connection handler. Incoming bytes arrive through NetworkHandler_OnReceivedData, are split
 * by the inherited NetPacketProcessor and are routed to the Handle_SMsg methods registered in the
 * constructor. Status moves through Connecting, Connected, Authing, Authed and InRoom, and Close
 * resets it along with all cached room data; most events fire after the cached state they describe
 * has been updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LiteNetLib;
using LiteNetLib.Utils;
using IPA.Utilities;
using BeatSaberPlusMultiplayerServer.Network.Types;
using BeatSaberPlusMultiplayerServer.Network.Packets;

namespace BeatSaberPlus_Multiplayer.Network
{
    /// <summary>
    /// Derives from NetPacketProcessor so the inherited ReadAllPackets and GetHash can be reused
    /// for dispatch and packet ids, while SubscribeRef replaces the stock subscription path.
    /// </summary>
    internal class BSPNetworkManager : NetPacketProcessor
    {
        /// <summary>
        /// Stays null until InitSingleton runs.
        /// </summary>
        public static BSPNetworkManager Instance;
        /// <summary>
        /// Creates the manager only on the first call; later calls keep the existing instance and
        /// its connection handler.
        /// </summary>
        public static void InitSingleton()
        {
            if (Instance == null)
            {
                Instance = new BSPNetworkManager();
            }
        }

        // Data
        private BSPConnectionHandler m_ConnectionHandler;
        /// <summary>
        /// Set only by a successful auth result and cleared on every connect and close; Auth
        /// returns early while it is true, so a session never sends a second auth request.
        /// </summary>
        private bool m_Authed = false;

        // Room data
        private RoomData m_RoomData = null;
        /// <summary>
        /// Read-only view of the cached room; null until a create or join reply succeeds, and null
        /// again after Close.
        /// </summary>
        internal RoomData RoomData => m_RoomData;
        /// <summary>
        /// Keyed by each player's LUID, the same id carried by per-player packets; filled on room
        /// create or join and edited by the join, leave and per-player handlers.
        /// </summary>
        internal Dictionary<uint, PlayerData> RoomPlayers { get; private set; } = new Dictionary<uint, PlayerData>();

        // Player
        internal ENetworkStatus Status { get; private set; }
        /// <summary>
        /// The local player's entry, taken from the server's create reply or found by matching the
        /// platform user id in a join reply; null after connect or close.
        /// </summary>
        internal PlayerData SelfPlayer { get; private set; } = null;

        /// <summary>
        /// Raised after each assignment to Status, with the new value.
        /// </summary>
        internal event Action<ENetworkStatus> OnStatusChange;
        internal event Action<string> OnAuthFailed;
        internal event Action<string> OnAuthBanned;
        internal event Action<string> OnRoomCreationFailed;
        internal event Action OnRoomJoined;
        internal event Action<string> OnRoomJoinFailed;
        internal event Action<string> OnKickedFromRoom;
        internal event Action OnRoomMapError;
        internal event Action OnRoomUpdated;
        internal event Action<PlayerData> OnRoomPlayerJoined;
        internal event Action<PlayerData> OnRoomPlayerUpdated;
        internal event Action<PlayerData> OnRoomPlayerScoreUpdated;
        internal event Action<PlayerData> OnRoomPlayerLeaved;
        internal event Action OnRoomStopSong;

        // --- Constructor / Destructor ---
        private NetDataWriter m_NetDataWriter = new NetDataWriter();
        /// <summary>
        /// Creates a Unity GameObject carrying the connection handler, gives it this instance as
        /// its processor, wires its three callbacks and registers one handler per server message
        /// type.
        /// </summary>
        public BSPNetworkManager()
        {
            // Create connection handler
            m_ConnectionHandler = new UnityEngine.GameObject("[BeatSaberPlus_Multiplayer.Network.NetworkManager]").AddComponent<BSPConnectionHandler>();
            m_ConnectionHandler.Init(this, "<CONNECTION_KEY>", Constants.TickRate);
            // These callbacks drive Status on link changes and failures, and feed received bytes
            // into the packet processor.
            m_ConnectionHandler.OnConnectionStateChanged += NetworkHandler_OnConnectionStateChanged;
            m_ConnectionHandler.OnConnectionFailed += NetworkHandler_OnConnectionFailed;
            m_ConnectionHandler.OnReceivedData += NetworkHandler_OnReceivedData;

            // Subscribe to packets
            SubscribeRef<SMsgAuthResult>(Handle_SMsgAuthResult);
            SubscribeRef<SMsgRoomCreateResult>(Handle_SMsgRoomCreateResult);
            SubscribeRef<SMsgRoomJoinResult>(Handle_SMsgRoomJoinResult);
            SubscribeRef<SMsgKickedFromRoom>(Handle_SMsgKickedFromRoom);
            SubscribeRef<SMsgRoomMapError>(Handle_SMsgRoomMapError);
            SubscribeRef<SMsgRoomModifiers>(Handle_SMsgRoomModifiers);
            SubscribeRef<SMsgRoomPlayerIK>(Handle_SMsgRoomPlayerIK);
            SubscribeRef<SMsgRoomPlayerJoined>(Handle_SMsgRoomPlayerJoined);
            SubscribeRef<SMsgRoomPlayerLeaved>(Handle_SMsgRoomPlayerLeaved);
            SubscribeRef<SMsgRoomPlayerModifiers>(Handle_SMsgRoomPlayerModifiers);
            SubscribeRef<SMsgRoomPlayerScore>(Handle_SMsgRoomPlayerScore);
            SubscribeRef<SMsgRoomPlayerSelectedLevel>(Handle_SMsgRoomPlayerSelectedLevel);
            SubscribeRef<SMsgRoomPlayerState>(Handle_SMsgRoomPlayerState);
            SubscribeRef<SMsgRoomSelectedLevel>(Handle_SMsgRoomSelectedLevel);
            SubscribeRef<SMsgRoomState>(Handle_SMsgRoomState);
            SubscribeRef<SMsgRoomStopLevel>(Handle_SMsgRoomStopLevel);
            SubscribeRef<SMsgRoomUpdated>(Handle_SMsgRoomUpdated);
        }

        // --- Managment ---
        internal void ConnectToServer(string p_Host, ushort p_Port)
        {
            // A second call while a connection is pending or open is ignored, so the cached state
            // below is not wiped mid-session.
            if (m_ConnectionHandler.Connecting || m_ConnectionHandler.Connected)
            {
                return;
            }

            // Clears everything from an earlier session before the new attempt, so room handlers
            // start from an empty room.
            m_Authed = false;
            m_RoomData = null;
            RoomPlayers.Clear();
            SelfPlayer = null;

            // Status is raised before connecting; if the attempt fails, the handler's failure
            // callback later moves it to FailedToConnect.
            Status = ENetworkStatus.Connecting;
            OnStatusChange?.Invoke(Status);

            m_ConnectionHandler.ConnectToServer(p_Host, p_Port);
        }

        /// <summary>
        /// Reached both from callers and, through NetworkHandler_OnConnectionStateChanged, when the
        /// connection handler reports the link is down.
        /// </summary>
        internal void Close()
        {
            m_ConnectionHandler.Disconnect();

            // An Unavailable status is kept as is and raises no event; any other status becomes
            // Disconnected.
            if (Status != ENetworkStatus.Unavailable)
            {
                Status = ENetworkStatus.Disconnected;
                OnStatusChange?.Invoke(Status);
            }
            m_Authed = false;
            m_RoomData = null;
            RoomPlayers.Clear();
            SelfPlayer = null;
        }

        /// <summary>
        /// True means the link is up; false routes through Close, so a lost connection clears state
        /// the same way an explicit close does.
        /// </summary>
        private void NetworkHandler_OnConnectionStateChanged(bool p_Status)
        {
            if (p_Status)
            {
                Status = ENetworkStatus.Connected;
                OnStatusChange?.Invoke(Status);
            }
            else
            {
                Close();
            }
        }

        // Wrappers
        private void NetworkHandler_OnConnectionFailed()
        {
            // Cached room and auth state are not touched here; ConnectToServer already cleared
            // them before the attempt.
            Status = ENetworkStatus.FailedToConnect;
            OnStatusChange?.Invoke(Status);
        }
        
        private void NetworkHandler_OnReceivedData(NetPeer p_Peer, NetDataReader p_Reader, DeliveryMethod p_DeliveryMethod)
        {
            try
            {
                // The peer's ping is stored on every receive, so the latency value tracks the most
                // recent packet.
                Constants.CurrentPeerLatency = p_Peer.Ping;

                // ReadAllPackets reads each packet's hash and calls the delegate stored for that
                // hash in the processor's callback table, which SubscribeRef filled.
                ReadAllPackets(p_Reader, p_Peer);
            }
            catch (ParseException p_ParseException)
            {
                // Parse failures and other exceptions are logged the same way; packets handled
                // before the failure keep their effects.
                Logger.Instance.Error($"[BeatSaberPlus_Multiplayer.Network][NetworkManager.NetworkHandler_OnPeerReceivedData] Failed to parse packet: {p_ParseException}");
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error($"[BeatSaberPlus_Multiplayer.Network][NetworkManager.NetworkHandler_OnPeerReceivedData] Failed to parse packet: {p_Exception}");
            }
        }

        // Serialize bypass
        internal delegate void ActionRef<T>(ref T item);

        /// <summary>
        /// Writes a delegate straight into the base processor's private _callbacks table, read
        /// through reflection, under GetHash&lt;T&gt;(), the same key SerializePacket writes ahead
        /// of each packet. One T instance is created here and reused: each incoming packet of that
        /// type is deserialized into it and passed by ref to the handler, so a handler sees the
        /// current packet's fields only during its call. Exceptions from deserializing or handling
        /// are logged inside the delegate, so they do not reach NetworkHandler_OnReceivedData.
        /// </summary>
        private void SubscribeRef<T>(ActionRef<T> p_Action) where T : INetSerializable, new()
        {
            T l_Ref = new T();
            // Assigning by key replaces any earlier callback for the same type instead of adding a
            // second one.
            ReflectionUtil.GetField<Dictionary<ulong, SubscribeDelegate>, NetPacketProcessor>(this, "_callbacks")[GetHash<T>()] = (reader, userData) =>
            {
                try
                {
                    l_Ref.Deserialize(reader);
                    p_Action(ref l_Ref);
                }
                catch (Exception l_Exception)
                {
                    Logger.Instance.Error(l_Exception);
                }
            };
        }

        /// <summary>
        /// Uses one shared writer: Reset clears the previous contents, then the type hash and the
        /// packet body are written, so the returned writer holds this packet only until the next
        /// call.
        /// </summary>
        internal NetDataWriter SerializePacket<T>(ref T p_Packet) where T : INetSerializable
        {
            m_NetDataWriter.Reset();
            m_NetDataWriter.Put(GetHash<T>());
            p_Packet.Serialize(m_NetDataWriter);
            return m_NetDataWriter;
        }

        // Packet senders
        internal void Auth()
        {
            if (m_Authed)
            {
                return;
            }

            // Takes the first AvatarDataModel loaded in Unity; its stored avatar data, or a
            // default one when none is stored, is sent with the platform user id and name.
            var l_AvatarDataModel = UnityEngine.Resources.FindObjectsOfTypeAll<AvatarDataModel>().FirstOrDefault();

            var l_AvatarData = l_AvatarDataModel.avatarData ?? l_AvatarDataModel.CreateDefaultAvatarData();

            // The license bytes are sent as Base64 when present; otherwise an empty string is
            // sent.
            var l_MSG = new CMsgAuth(12, BeatSaberPlus.SDK.Game.UserPlatform.GetUserID(), BeatSaberPlus.SDK.Game.UserPlatform.GetUserName(), "<AUTH_TOKEN>", ModLicense.Raw != null ? Convert.ToBase64String(ModLicense.Raw) : "", EAuthMethod.ConnectRequest, l_AvatarData);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);

            // Status becomes Authing right after sending; Handle_SMsgAuthResult moves it to Authed
            // on success.
            Status = ENetworkStatus.Authing;
            OnStatusChange?.Invoke(Status);
        }

        private void Handle_SMsgAuthResult(ref SMsgAuthResult p_Packet)
        {
            // A null or empty Error means success. On failure, Status is left at Authing and
            // m_Authed stays false. A non-empty BanReason selects OnAuthBanned over OnAuthFailed.
            if (string.IsNullOrEmpty(p_Packet.Error))
            {
                m_Authed = true;
                Status = ENetworkStatus.Authed;
                OnStatusChange?.Invoke(Status);
            }
            else
            {
                if (!string.IsNullOrEmpty(p_Packet.BanReason))
                {
                    OnAuthBanned?.Invoke(p_Packet.BanReason);
                }
                else
                {
                    OnAuthFailed?.Invoke(p_Packet.Error);
                }
            }
        }

        /// <summary>
        /// Each sender from here to RoomPlayerIK builds one packet and sends it reliable and
        /// ordered. None of them checks Status or room membership first, so the server decides
        /// whether the request applies.
        /// </summary>
        internal void MenuQuickPlayRequest()
        {
            var l_MSG = new CMsgMenuQuickPlayRequest();
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void MenuCreateRoomRequest(ERoomType p_RoomType)
        {
            var l_MSG = new CMsgMenuCreateRoomRequest(p_RoomType);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void MenuJoinRoomRequest(string p_Code)
        {
            var l_MSG = new CMsgMenuJoinRoomRequest(p_Code);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        private void Handle_SMsgRoomCreateResult(ref SMsgRoomCreateResult p_Packet)
        {
            // A non-null RoomInfo means the room was created; the creator is then the only player,
            // so RoomPlayers holds just PlayerInfo and SelfPlayer points at that same entry.
            if (p_Packet.RoomInfo != null)
            {
                // OnStatusChange runs before m_RoomData and RoomPlayers are replaced, so its
                // listeners still see the previous room; OnRoomJoined and OnRoomUpdated fire after
                // the replacement.
                Status = ENetworkStatus.InRoom;
                OnStatusChange?.Invoke(Status);

                m_RoomData = p_Packet.RoomInfo;
                RoomPlayers.Clear();
                RoomPlayers.Add(p_Packet.PlayerInfo.LUID, p_Packet.PlayerInfo);
                SelfPlayer = p_Packet.PlayerInfo;

                OnRoomJoined?.Invoke();
                OnRoomUpdated?.Invoke();
            }
            else
            {
                OnRoomCreationFailed?.Invoke(p_Packet.Error);
            }
        }

        private void Handle_SMsgRoomJoinResult(ref SMsgRoomJoinResult p_Packet)
        {
            if (p_Packet.RoomData != null)
            {
                Status = ENetworkStatus.InRoom;
                OnStatusChange?.Invoke(Status);

                m_RoomData = p_Packet.RoomData;
                RoomPlayers.Clear();
                // Player LUIDs must be unique in the list, because Add throws on a repeat.
                // SelfPlayer is set to the entry whose UserID matches the local platform id; with
                // no match, it keeps its previous value.
                for (int i = 0; i < p_Packet.Players.Count; i++)
                {
                    RoomPlayers.Add(p_Packet.Players[i].LUID, p_Packet.Players[i]);
                    if (p_Packet.Players[i].UserID == BeatSaberPlus.SDK.Game.UserPlatform.GetUserID())
                    {
                        SelfPlayer = p_Packet.Players[i];
                    }
                }

                OnRoomJoined?.Invoke();
                OnRoomUpdated?.Invoke();
            }
            else
            {
                OnRoomJoinFailed?.Invoke(p_Packet.Error);
            }
        }

        private void Handle_SMsgKickedFromRoom(ref SMsgKickedFromRoom p_Packet)
        {
            // Room messages are dropped when no room is cached, for example after Close; the same
            // guard opens most room handlers below. A kick only raises OnKickedFromRoom and leaves
            // the cached room in place.
            if (m_RoomData == null)
            {
                return;
            }

            OnKickedFromRoom?.Invoke(p_Packet.Reason);
        }

        internal void RoomKickPlayer(uint p_LUID)
        {
            var l_MSG = new CMsgRoomKick(p_LUID);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomMakeHost(uint p_LUID)
        {
            var l_MSG = new CMsgRoomMakeHost(p_LUID);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerMapDownloadError()
        {
            var l_MSG = new CMsgRoomPlayerMapDownloadError();
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerMapDownloading(double p_Value)
        {
            // The progress value is narrowed from double to float for the packet.
            var l_MSG = new CMsgRoomPlayerMapDownloading((float)p_Value);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerMapMissingMods()
        {
            var l_MSG = new CMsgRoomPlayerMapMissingMods();
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerMapReady()
        {
            var l_MSG = new CMsgRoomPlayerMapReady();
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerScore(int p_Score, float p_Accuracy, ushort p_MissCount, ushort p_Combo)
        {
            var l_MSG = new CMsgRoomPlayerScore(p_Score, p_Accuracy, p_MissCount, p_Combo);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerSelect(string p_LevelID, string p_CharacteristicSO, BeatmapDifficulty p_Difficulty)
        {
            // The difficulty is sent as its byte value.
            var l_MSG = new CMsgRoomPlayerSelectLevel(p_LevelID, p_CharacteristicSO, (byte)p_Difficulty);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerSetReady(bool p_Ready)
        {
            var l_MSG = new CMsgRoomPlayerSetReady(p_Ready);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerSetSpectate(bool p_Value)
        {
            var l_MSG = new CMsgRoomPlayerSetSpectate(p_Value);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomRegenerateCode()
        {
            var l_MSG = new CMsgRoomRegenerateCode();
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomSetDemocracy(bool p_State)
        {
            var l_MSG = new CMsgRoomSetDemocracy(p_State);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomSetFreeModifiers(bool p_State)
        {
            var l_MSG = new CMsgRoomSetFreeModifiers(p_State);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomSetModifiers(Modifiers p_Modifiers)
        {
            var l_MSG = new CMsgRoomSetModifiers(p_Modifiers);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomSetPrivate(bool p_State)
        {
            var l_MSG = new CMsgRoomSetPrivate(p_State);
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomStopLevel()
        {
            var l_MSG = new CMsgRoomStopLevel();
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        internal void RoomPlayerIK(UnityEngine.Vector3 p_HeadPosition, UnityEngine.Quaternion p_HeadRotation, UnityEngine.Vector3 p_LeftHandPosition, UnityEngine.Quaternion p_LeftHandRotation, UnityEngine.Vector3 p_RightHandPosition, UnityEngine.Quaternion p_RightHandRotation)
        {
            // The timestamp is the current Unix time in milliseconds. Each pose is converted from
            // game types to network types with FromGame, in head, left hand, right hand order.
            var l_MSG = new CMsgRoomPlayerIK(
                BeatSaberPlus.SDK.Misc.Time.UnixTimeNowMS(),
                new NodeIKState(
                    Vector3.FromGame(p_HeadPosition),
                    Quaternion.FromGame(p_HeadRotation)
                ),
                new NodeIKState(
                    Vector3.FromGame(p_LeftHandPosition),
                    Quaternion.FromGame(p_LeftHandRotation)
                ),
                new NodeIKState(
                    Vector3.FromGame(p_RightHandPosition),
                    Quaternion.FromGame(p_RightHandRotation)
                )
            );
            m_ConnectionHandler.SendToServer(ref l_MSG, DeliveryMethod.ReliableOrdered);
        }

        // Packet handler
        private void Handle_SMsgRoomMapError(ref SMsgRoomMapError p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            OnRoomMapError?.Invoke();
        }

        private void Handle_SMsgRoomModifiers(ref SMsgRoomModifiers p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            // The cached room object is updated in place from the packet through CopyValuesSafe,
            // then OnRoomUpdated tells listeners to read it again.
            m_RoomData.CopyValuesSafe(ref p_Packet);

            OnRoomUpdated?.Invoke();
        }

        private void Handle_SMsgRoomPlayerIK(ref SMsgRoomPlayerIK p_Packet)
        {
            // Unlike the other room handlers, this one has no room check. The pose goes to the
            // AvatarManager singleton when it exists, with the server timestamp converted by
            // ToLocaleTimeMS and the three nodes passed by ref.
            PersistentSingleton<BeatSaberPlus_Multiplayer.Managers.AvatarManager>.instance?.OnPlayerIK(p_Packet.LUID, p_Packet.Time.ToLocaleTimeMS(), ref p_Packet.Head, ref p_Packet.LeftHand, ref p_Packet.RightHand);
        }

        private void Handle_SMsgRoomPlayerJoined(ref SMsgRoomPlayerJoined p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            // A LUID already present is ignored, so a repeated join message raises no events.
            if (!RoomPlayers.TryGetValue(p_Packet.PlayerData.LUID, out _))
            {
                RoomPlayers.Add(p_Packet.PlayerData.LUID, p_Packet.PlayerData);
                OnRoomPlayerJoined?.Invoke(p_Packet.PlayerData);
                OnRoomUpdated?.Invoke();
            }
        }

        private void Handle_SMsgRoomPlayerLeaved(ref SMsgRoomPlayerLeaved p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            // The removed entry is passed to OnRoomPlayerLeaved, so listeners still get the
            // departed player's data; unknown LUIDs are ignored.
            if (RoomPlayers.TryGetValue(p_Packet.LUID, out var l_PlayerData))
            {
                RoomPlayers.Remove(p_Packet.LUID);
                OnRoomPlayerLeaved?.Invoke(l_PlayerData);
                OnRoomUpdated?.Invoke();
            }
        }

        private void Handle_SMsgRoomPlayerModifiers(ref SMsgRoomPlayerModifiers p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            // Per-player updates apply only to players already in RoomPlayers; packets for unknown
            // LUIDs are dropped without an event.
            if (RoomPlayers.TryGetValue(p_Packet.LUID, out var l_PlayerData))
            {
                l_PlayerData.CopyValuesSafe(ref p_Packet);
                OnRoomPlayerUpdated?.Invoke(l_PlayerData);
            }
        }

        private void Handle_SMsgRoomPlayerScore(ref SMsgRoomPlayerScore p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            if (RoomPlayers.TryGetValue(p_Packet.LUID, out var l_PlayerData))
            {
                // A score change raises OnRoomPlayerScoreUpdated instead of OnRoomPlayerUpdated,
                // and never OnRoomUpdated.
                l_PlayerData.CopyValuesSafe(ref p_Packet);
                OnRoomPlayerScoreUpdated?.Invoke(l_PlayerData);
            }
        }

        private void Handle_SMsgRoomPlayerSelectedLevel(ref SMsgRoomPlayerSelectedLevel p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            if (RoomPlayers.TryGetValue(p_Packet.LUID, out var l_PlayerData))
            {
                l_PlayerData.CopyValuesSafe(ref p_Packet);
                OnRoomPlayerUpdated?.Invoke(l_PlayerData);
            }
        }

        private void Handle_SMsgRoomPlayerState(ref SMsgRoomPlayerState p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            if (RoomPlayers.TryGetValue(p_Packet.LUID, out var l_PlayerData))
            {
                l_PlayerData.CopyValuesSafe(ref p_Packet);
                OnRoomPlayerUpdated?.Invoke(l_PlayerData);
            }
        }

        private void Handle_SMsgRoomSelectedLevel(ref SMsgRoomSelectedLevel p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            m_RoomData.CopyValuesSafe(ref p_Packet);

            OnRoomUpdated?.Invoke();
        }

        private void Handle_SMsgRoomState(ref SMsgRoomState p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            m_RoomData.CopyValuesSafe(ref p_Packet);

            OnRoomUpdated?.Invoke();
        }

        private void Handle_SMsgRoomStopLevel(ref SMsgRoomStopLevel p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            // Only raises the event; no cached room value changes here.
            OnRoomStopSong?.Invoke();
        }

        private void Handle_SMsgRoomUpdated(ref SMsgRoomUpdated p_Packet)
        {
            if (m_RoomData == null)
            {
                return;
            }

            // Unlike the other room handlers, this one passes the packet's RoomData object, rather
            // than the packet itself, to CopyValuesSafe.
            m_RoomData.CopyValuesSafe(p_Packet.RoomData);

            OnRoomUpdated?.Invoke();
        }
    }
}
