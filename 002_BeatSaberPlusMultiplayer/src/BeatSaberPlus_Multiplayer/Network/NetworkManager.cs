/*
 * Keeps the multiplayer client's connection, authentication and room state, and turns server
 * packets into events and scoreboard updates. Init builds the NetworkHandler, subscribes to its
 * callbacks and registers one handler per server packet type with Protocol. Received bytes go
 * through Protocol.HandlePackets to those handlers, which update the shared room data and player
 * tables and mostly queue events through MTMainThreadInvoker. The update callback drives throttled
 * work: sending local IK and score, building the rank indicator text, and ranking the scoreboard.
 * Init must run before any connect, auth or request call, because those calls use
 * m_NetworkHandler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using BeatSaberPlus_Multiplayer.Components;
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Packets;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.UI.Data;
using BeatSaber.BeatAvatarAdapter.AvatarEditor;
using BS_Utils.Gameplay;
using CP_SDK;
using CP_SDK.Config;
using CP_SDK.Unity;
using CP_SDK_BS.Game;
using CP_SDK_LiteNetLib;
using CP_SDK_LiteNetLib.Utils;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace BeatSaberPlus_Multiplayer.Network
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    internal static class NetworkManager
    {
        /// <summary>
        /// Moves Connecting, Connected, Authing, Authed and InRoom as connection and room replies
        /// arrive; a drop or Close resets it to Disconnected, and a failed attempt sets
        /// FailedToConnect.
        /// </summary>
        internal static ENetworkStatus  Status { get; private set; } = ENetworkStatus.Disconnected;
        /// <summary>
        /// Most of these events are queued through MTMainThreadInvoker rather than raised inline.
        /// Status itself is read when the queued action runs, so a subscriber sees the newest
        /// value, not the one set at enqueue time.
        /// </summary>
        internal static event Action<ENetworkStatus> OnStatusChange;
        internal static event Action<string>         OnAuthFailed;
        internal static event Action<string>         OnAuthBanned;
        internal static event Action<string>         OnRoomCreationFailed;
        internal static event Action                 OnRoomJoined;
        internal static event Action<string>         OnRoomJoinFailed;
        internal static event Action<string>         OnKickedFromRoom;
        internal static event Action                 OnRoomMapError;
        internal static event Action                 OnRoomUpdated;
        internal static event Action<PlayerData>     OnRoomPlayerJoined;
        internal static event Action<PlayerData>     OnRoomPlayerUpdated;
        internal static event Action<PlayerData>     OnRoomPlayerSpectateUpdated;
        internal static event Action<PlayerData>     OnRoomPlayerLeaved;
        internal static event Action                 OnRoomStopSong;
        internal static event Action<string>         OnRoomSystemMessage;
        /// <summary>
        /// Unlike the other events, this one is raised directly inside the score packet handler, so
        /// subscribers run on whichever thread dispatched that packet.
        /// </summary>
        internal static event Action<PlayerData>     MT_OnRoomPlayerScoreUpdated;
        /// <summary>
        /// Players keyed by LUID for fast lookup; it always holds the same PlayerData instances as
        /// RoomPlayersLUnsafe.
        /// </summary>
        private static ConcurrentDictionary<uint, PlayerData> m_RoomPlayersD = new ConcurrentDictionary<uint, PlayerData>();
        internal static uint RoomPlayerCount { get; private set; } = 0;
        /// <summary>
        /// The same players as a list kept sorted by UserID. Every write here happens under lock on
        /// the list itself, and readers that iterate it (such as the rank indicator) take the same
        /// lock.
        /// </summary>
        internal static List<PlayerData> RoomPlayersLUnsafe { get; private set; } = new List<PlayerData>();
        /// <summary>
        /// The entry for the local user; set on room create or join and reset to null by
        /// ClearPlayers.
        /// </summary>
        internal static PlayerData SelfPlayer { get; private set; } = null;
        internal static RoomData RoomData { get { return m_RoomData; } }

        private static NetworkHandler m_NetworkHandler;
        /// <summary>
        /// One auth message instance reused for every Auth call; Init overwrites its contents
        /// before each send.
        /// </summary>
        private static CMsgAuth       s_CMsgAuth = new CMsgAuth();
        /// <summary>
        /// Set only by a successful auth result, and cleared on connect and close, so Auth sends at
        /// most one request per connection.
        /// </summary>
        private static bool           m_Authed;
        /// <summary>
        /// Null whenever the client is not in a room; most packet handlers check it and drop room
        /// packets when it is null.
        /// </summary>
        private static RoomData       m_RoomData;

        internal static void Init()
        {
            // A second call returns here, so handlers and subscriptions are never registered
            // twice.
            if(m_NetworkHandler != null) return;
            m_NetworkHandler = new NetworkHandler();
            m_NetworkHandler.Init("CONNECTION_KEY_PLACEHOLDER");
            // These callbacks are what link the transport to this class: state changes, failures,
            // incoming data and the periodic update tick.
            m_NetworkHandler.MT_OnConnectionStateChanged += NetworkHandler_MT_OnConnectionStateChanged;
            m_NetworkHandler.MT_OnConnectionFailed       += NetworkHandler_MT_OnConnectionFailed;
            m_NetworkHandler.MT_OnReceivedData           += NetworkHandler_MT_OnReceivedData;
            m_NetworkHandler.MT_OnUpdate                 += NetworkHandler_MT_OnUpdate;

            // Each server message type is mapped to its handler; Protocol.HandlePackets then
            // dispatches decoded packets by type.
            Protocol.Register<SMsgAuthResult>               (Handle_SMsgAuthResult           );
            Protocol.Register<SMsgRoomCreateResult>         (Handle_SMsgRoomCreateResult     );
            Protocol.Register<SMsgRoomJoinResult>           (Handle_SMsgRoomJoinResult       );
            Protocol.Register<SMsgKickedFromRoom>           (Handle_SMsgKickedFromRoom       );
            Protocol.Register<SMsgRoomMapError>             (Handle_SMsgRoomMapError         );
            Protocol.Register<SMsgRoomModifiers>            (Handle_SMsgRoomModifiers        );
            Protocol.Register<SMsgRoomPlayerIK>             (Handle_SMsgRoomPlayerIK         );
            Protocol.Register<SMsgRoomPlayerJoined>         (Handle_SMsgRoomPlayerJoined     );
            Protocol.Register<SMsgRoomPlayerLeaved>         (Handle_SMsgRoomPlayerLeaved     );
            Protocol.Register<SMsgRoomPlayerModifiers>      (Handle_SMsgRoomPlayerModifiers  );
            Protocol.Register<SMsgRoomPlayerScore>          (Handle_SMsgRoomPlayerScore      );
            Protocol.Register<SMsgRoomPlayerSelectedLevel>  (Handle_SMsgRoomPlayerSelectedLevel);
            Protocol.Register<SMsgRoomPlayerState>          (Handle_SMsgRoomPlayerState      );
            Protocol.Register<SMsgRoomSelectedLevel>        (Handle_SMsgRoomSelectedLevel    );
            Protocol.Register<SMsgRoomState>                (Handle_SMsgRoomState            );
            Protocol.Register<SMsgRoomStopLevel>            (Handle_SMsgRoomStopLevel        );
            Protocol.Register<SMsgRoomSystemMessage>        (Handle_SMsgRoomSystemMessage    );
            Protocol.Register<SMsgRoomUpdated>              (Handle_SMsgRoomUpdated          );
        }

        internal static void ConnectToServer(string p_Host, ushort p_Port)
        {
            // A call while an attempt is in progress or a link is up is ignored, so one connection
            // exists at a time.
            if(m_NetworkHandler.Connecting || m_NetworkHandler.Connected) return;
            // Auth, room and player state are reset before connecting so nothing from an earlier
            // session leaks into the new one.
            m_Authed = false;
            m_RoomData = null;
            ClearPlayers();
            Status = ENetworkStatus.Connecting;
            // Unlike the transport callbacks, this status event is raised at once on the caller's
            // thread.
            OnStatusChange?.Invoke(Status);
            m_NetworkHandler.ConnectToServer(p_Host, p_Port);
        }
        internal static void Close()
        {
            // Disconnects first, then raises the status event only when the status actually
            // changes, so repeated Close calls do not fire duplicate Disconnected events.
            m_NetworkHandler.Disconnect();
            if(Status != ENetworkStatus.Disconnected)
            {
                Status = ENetworkStatus.Disconnected;
                MTMainThreadInvoker.Enqueue(() => OnStatusChange?.Invoke(Status));
            }
            m_Authed = false;
            m_RoomData = null;
            ClearPlayers();
            // Flushes every scoreboard item into ScoreBoard_ToRemove and flags a UI refresh.
            Logic_OnRoomLeaved();
        }
        internal static void Auth()
        {
            // Skips the request once authed; until the result arrives, m_Authed stays false, so a
            // second call would send again.
            if(m_Authed) return;
            // Avatar data comes from the first BeatAvatarEditorViewController Unity has loaded; if
            // the model has no avatar yet, a default one is created to send.
            var l_ViewController = Resources.FindObjectsOfTypeAll<BeatAvatarEditorViewController>().FirstOrDefault();
            var l_AvatarData = l_ViewController._avatarDataModel;
            var l_DataModel = l_AvatarData.avatarData ?? l_AvatarData.CreateDefaultAvatarData();
            // The license is sent Base64 encoded when raw bytes exist, otherwise as an empty
            // string; the live channel blob comes from the Multiplayer module instance.
            s_CMsgAuth.Init(16, UserPlatform.GetUserID(), UserPlatform.GetUserName(), "RECAPTCHA_ID_PLACEHOLDER", (ModLicense.Raw != null ? Convert.ToBase64String(ModLicense.Raw) : ""), EAuthMethod.Default, CP_SDK.ModuleBase<Multiplayer>.Instance.LiveChannelsBlob, l_DataModel);
            m_NetworkHandler.SendToServer(ref s_CMsgAuth, true);
            // Status moves to Authing after the send; Handle_SMsgAuthResult later moves it to
            // Authed or raises a failure or ban event.
            Status = ENetworkStatus.Authing;
            OnStatusChange?.Invoke(Status);
        }
        private static void NetworkHandler_MT_OnConnectionStateChanged(bool p_Status)
        {
            // True means the link is up. False goes through Close, which clears all room and
            // player state and resets status.
            if(p_Status)
            {
                Status = ENetworkStatus.Connected;
                MTMainThreadInvoker.Enqueue(() => OnStatusChange?.Invoke(Status));
            }
            else Close();
        }
        private static void NetworkHandler_MT_OnConnectionFailed()
        {
            // Only the status is changed here; room and player state were already cleared by
            // ConnectToServer before the attempt.
            Status = ENetworkStatus.FailedToConnect;
            MTMainThreadInvoker.Enqueue(() => OnStatusChange?.Invoke(Status));
        }
        private static void NetworkHandler_MT_OnReceivedData(NetPeer p_Peer, NetDataReader p_Reader, DeliveryMethod p_DeliveryMethod)
        {
            try
            {
                // Peer ping is recorded on every received payload, so the latency value tracks the
                // most recent packet.
                Constants.CurrentPeerLatency = p_Peer.Ping;
                // Parses from the reader's current position up to its data size, so bytes the
                // transport has already read are skipped.
                Protocol.HandlePackets(p_Reader.RawData, p_Reader.Position, p_Reader.RawDataSize, true);
            } 
            catch (ParseException l_Exception)
            {
                Logger.Instance.Error($"[Network][NetworkManager.NetworkHandler_OnPeerReceivedData] Failed to parse packet: {l_Exception}");
            }
            catch(Exception l_Exception)
            {
                Logger.Instance.Error($"[Network][NetworkManager.NetworkHandler_OnPeerReceivedData] Failed to parse packet: {l_Exception}");
            }
        }
        #region Helper methods
        /// <summary>
        /// Runs once per transport tick. Each step keeps its own countdown in milliseconds, so
        /// these calls only decide whether their throttle period has passed.
        /// </summary>
        private static void NetworkHandler_MT_OnUpdate(long p_UnixTimeMS, long p_ElapsedMS)
        {
            Logic_LocalPlayerIK_Update (p_UnixTimeMS, p_ElapsedMS);
            Logic_LocalPlayerScore_Update (p_UnixTimeMS, p_ElapsedMS);
            Logic_RankIndicator_Update (p_UnixTimeMS, p_ElapsedMS);
            Logic_ScoreBoard_Update (p_UnixTimeMS, p_ElapsedMS);
        }
        /// <summary>
        /// Thin wrapper over the dictionary lookup; p_ExistingPlayer is null when the LUID is
        /// unknown.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool TryGetPlayer(uint p_LUID, out PlayerData p_ExistingPlayer)
        {
            if(m_RoomPlayersD.TryGetValue(p_LUID, out p_ExistingPlayer)) return true;
            return false;
        }
        /// <summary>
        /// A duplicate LUID returns false and leaves p_AddedPlayer null. Otherwise the incoming
        /// data is copied into a fresh PlayerData through InitFrom and stored in both the
        /// dictionary and the sorted list.
        /// </summary>
        private static bool AddPlayer(PlayerData p_InData, out PlayerData p_AddedPlayer)
        {
            p_AddedPlayer = null;
            if(!m_RoomPlayersD.TryGetValue(p_InData.LUID, out PlayerData l_ExistingPlayer))
            {
                p_AddedPlayer = new PlayerData();
                p_AddedPlayer.InitFrom(p_InData);
                m_RoomPlayersD.TryAdd(p_AddedPlayer.LUID, p_AddedPlayer);
                lock (RoomPlayersLUnsafe)
                {
                    RoomPlayersLUnsafe.Add(p_AddedPlayer);
                    // The whole list is re-sorted by UserID on each insert, and the count is
                    // updated inside the same lock, so readers never see a count that does not
                    // match the list.
                    RoomPlayersLUnsafe.Sort((x, y) => x.UserID.CompareTo(y.UserID));
                    RoomPlayerCount = (uint)RoomPlayersLUnsafe.Count;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the removed instance so callers can still pass it to leave events and the
        /// scoreboard after it is gone from both tables.
        /// </summary>
        private static bool RemovePlayer(uint p_LUID, out PlayerData p_ExistingPlayer)
        {
            if(m_RoomPlayersD.TryGetValue(p_LUID, out p_ExistingPlayer))
            {
                m_RoomPlayersD.TryRemove(p_LUID, out _);
                lock (RoomPlayersLUnsafe)
                {
                    RoomPlayersLUnsafe.Remove(p_ExistingPlayer);
                    RoomPlayerCount = (uint)RoomPlayersLUnsafe.Count;
                }
                return true;
            }
            return false;
        }
        private static void ClearPlayers()
        {
            // Clears the count, dictionary, list and SelfPlayer together; room data is left for
            // the caller to manage.
            RoomPlayerCount = 0;
            m_RoomPlayersD.Clear();
            lock (RoomPlayersLUnsafe)
                RoomPlayersLUnsafe.Clear();
            SelfPlayer = null;
        }
        #endregion
        #region Packet Handlers
        private static void Handle_SMsgAuthResult(ref SMsgAuthResult p_Packet)
        {
            // An empty Error means success. Otherwise a non-empty BanReason takes priority and
            // raises OnAuthBanned instead of OnAuthFailed.
            if(string.IsNullOrEmpty(p_Packet.Error))
            {
                m_Authed = true;
                Status = ENetworkStatus.Authed;
                MTMainThreadInvoker.Enqueue(() => OnStatusChange?.Invoke(Status));
            }
            else
            {
                if(!string.IsNullOrEmpty(p_Packet.BanReason))
                {
                    // Packet fields are copied to locals before enqueueing, so the queued lambda
                    // does not depend on the packet passed by ref.
                    string l_BanReason = p_Packet.BanReason;
                    MTMainThreadInvoker.Enqueue(() => OnAuthBanned?.Invoke(l_BanReason));
                }
                else
                {
                    string l_Error = p_Packet.Error;
                    MTMainThreadInvoker.Enqueue(() => OnAuthFailed?.Invoke(l_Error));
                }
            }
        }

        private static void Handle_SMsgRoomCreateResult(ref SMsgRoomCreateResult p_Packet)
        {
            // A non-null RoomData marks success; the packet's own PlayerData is the only player,
            // and that entry becomes SelfPlayer.
            if(p_Packet.RoomData != null)
            {
                // A fresh RoomData is filled from the packet, so the stored room is separate from
                // the packet's object.
                m_RoomData = new RoomData();
                m_RoomData.InitFrom(p_Packet.RoomData);
                ClearPlayers();
                PlayerData l_SelfPlayer;
                AddPlayer(p_Packet.PlayerData, out l_SelfPlayer);
                SelfPlayer = l_SelfPlayer;
                Status = ENetworkStatus.InRoom;
                // The scoreboard is rebuilt synchronously before the queued events, so main-thread
                // listeners see ranked items on OnRoomJoined.
                Logic_OnRoomJoined();
                // Status, joined and updated events are raised in that order within one queued
                // delegate.
                MTMainThreadInvoker.Enqueue(delegate {
                    OnStatusChange?.Invoke(Status);
                    OnRoomJoined?.Invoke();
                    OnRoomUpdated?.Invoke();
                });
            }
            else
            {
                string l_Error = p_Packet.Error;
                MTMainThreadInvoker.Enqueue(() => OnRoomCreationFailed?.Invoke(l_Error));
            }
        }
        private static void Handle_SMsgRoomJoinResult(ref SMsgRoomJoinResult p_Packet)
        {
            if(p_Packet.RoomData != null)
            {
                m_RoomData = new RoomData();
                m_RoomData.InitFrom(p_Packet.RoomData);
                ClearPlayers();
                // Every listed player is added, and SelfPlayer is the entry whose UserID equals
                // the local platform user ID; if none matches, SelfPlayer stays null after
                // ClearPlayers.
                for(int i = 0; i < p_Packet.Players.Count; i++) 
                {
                    AddPlayer(p_Packet.Players[i], out PlayerData l_Out);
                    if(l_Out.UserID == UserPlatform.GetUserID())
                        SelfPlayer = l_Out;
                }
                Status = ENetworkStatus.InRoom;
                Logic_OnRoomJoined();
                MTMainThreadInvoker.Enqueue(delegate {
                    OnStatusChange?.Invoke(Status);
                    OnRoomJoined?.Invoke();
                    OnRoomUpdated?.Invoke();
                });
            }
            else
            {
                string l_Error = p_Packet.Error;
                MTMainThreadInvoker.Enqueue(() => OnRoomJoinFailed?.Invoke(l_Error));
            }
        }
        private static void Handle_SMsgKickedFromRoom(ref SMsgKickedFromRoom p_Packet)
        {
            // Kicks are ignored when not in a room.
            if(m_RoomData == null) return;
            // Only the scoreboard is flushed here; m_RoomData and the player tables stay as they
            // are until a later join, create or close resets them.
            Logic_OnRoomLeaved();
            string l_Reason = p_Packet.Reason;
            MTMainThreadInvoker.Enqueue(() => OnKickedFromRoom?.Invoke(l_Reason));
        }
        private static void Handle_SMsgRoomMapError(ref SMsgRoomMapError _)
        {
            // Carries no data; it only becomes a main-thread event, and only when in a room.
            if(m_RoomData == null) return;
            MTMainThreadInvoker.Enqueue(() => OnRoomMapError?.Invoke());
        }
        private static void Handle_SMsgRoomModifiers(ref SMsgRoomModifiers p_Packet)
        {
            if(m_RoomData == null) return;
            // Merges the modifier values into the existing room object instead of replacing it, so
            // references held elsewhere stay valid.
            m_RoomData.CopyValuesSafe(ref p_Packet);
            MTMainThreadInvoker.Enqueue(() => OnRoomUpdated?.Invoke());
        }
        /// <summary>
        /// This handler has no room check. It looks for the registered avatar controller whose
        /// PlayerLUID matches the packet, skipping null slots.
        /// </summary>
        private static void Handle_SMsgRoomPlayerIK(ref SMsgRoomPlayerIK p_Packet)
        {
            lock (m_RemotePlayerAvatarControllers)
                for (int i = 0, s = m_RemotePlayerAvatarControllers.Count; i < s; i++)
                {
                    var l_Controller = m_RemotePlayerAvatarControllers[i];
                    if (l_Controller == null || l_Controller.PlayerLUID != p_Packet.LUID) continue;

                    // The packet time is converted to local milliseconds before being passed along
                    // with the head and hand states by reference.
                    l_Controller.MTOnIk(
                        p_Packet.Time.ToLocaleTimeMS(),
                        ref p_Packet.Head,
                        ref p_Packet.LeftHand,
                        ref p_Packet.RightHand);
                    // Only the first matching controller receives the sample.
                    break;
                }
        }
        private static void Handle_SMsgRoomPlayerJoined(ref SMsgRoomPlayerJoined p_Packet)
        {
            if(m_RoomData == null) return;
            // A duplicate join for a known LUID adds nothing and raises no events.
            if(AddPlayer(p_Packet.PlayerData, out PlayerData l_NewPlayer))
            {
                Logic_OnRoomPlayerJoined(l_NewPlayer);
                MTMainThreadInvoker.Enqueue(delegate {
                    OnRoomPlayerJoined?.Invoke(l_NewPlayer);
                    OnRoomUpdated?.Invoke();
                });
            }
        }
        private static void Handle_SMsgRoomPlayerLeaved(ref SMsgRoomPlayerLeaved p_Packet)
        {
            if(m_RoomData == null) return;
            // Unknown LUIDs are ignored; a removed player is still passed to the scoreboard so its
            // item is dropped.
            if(RemovePlayer(p_Packet.LUID, out PlayerData l_Existing))
            {
                Logic_OnRoomPlayerLeaved(l_Existing);
                MTMainThreadInvoker.Enqueue(delegate {
                    OnRoomPlayerLeaved?.Invoke(l_Existing);
                    OnRoomUpdated?.Invoke();
                });
            }
        }
        private static void Handle_SMsgRoomPlayerModifiers(ref SMsgRoomPlayerModifiers p_Packet)
        {
            if(m_RoomData == null) return;
            if(TryGetPlayer(p_Packet.LUID, out PlayerData l_Existing))
            {
                // Player modifier, score, selected level and state handlers all update the
                // existing PlayerData in place, so list entries and scoreboard references see the
                // new values.
                l_Existing.CopyValuesSafe(ref p_Packet);
                Logic_OnRoomPlayerUpdated(l_Existing);
                MTMainThreadInvoker.Enqueue(() => OnRoomPlayerUpdated?.Invoke(l_Existing));
            }
        }
        private static void Handle_SMsgRoomPlayerScore(ref SMsgRoomPlayerScore p_Packet)
        {
            if(m_RoomData == null) return;
            if(TryGetPlayer(p_Packet.LUID, out PlayerData l_Existing))
            {
                l_Existing.CopyValuesSafe(ref p_Packet);
                Logic_OnRoomPlayerScore(l_Existing);
                // Score updates go to the scoreboard and this direct event, with no
                // OnRoomPlayerUpdated, so frequent score traffic does not trigger full player
                // refreshes.
                MT_OnRoomPlayerScoreUpdated?.Invoke(l_Existing);
            }
        }
        private static void Handle_SMsgRoomPlayerSelectedLevel(ref SMsgRoomPlayerSelectedLevel p_Packet)
        {
            if(m_RoomData == null) return;
            if(TryGetPlayer(p_Packet.LUID, out PlayerData l_Existing))
            {
                l_Existing.CopyValuesSafe(ref p_Packet);
                Logic_OnRoomPlayerUpdated(l_Existing);
                MTMainThreadInvoker.Enqueue(() => OnRoomPlayerUpdated?.Invoke(l_Existing));
            }
        }
        private static void Handle_SMsgRoomPlayerState(ref SMsgRoomPlayerState p_Packet)
        {
            if(m_RoomData == null) return;
            if(TryGetPlayer(p_Packet.LUID, out PlayerData l_Existing))
            {
                // The spectate flag is compared before CopyValuesSafe overwrites it; afterwards
                // the old value is gone.
                bool l_SpectateChanged = l_Existing.Spectate != p_Packet.Spectate;
                l_Existing.CopyValuesSafe(ref p_Packet);
                Logic_OnRoomPlayerUpdated(l_Existing);
                MTMainThreadInvoker.Enqueue(delegate {
                    OnRoomPlayerUpdated?.Invoke(l_Existing);
                    // OnRoomPlayerSpectateUpdated fires only when the flag actually changed, and
                    // always after OnRoomPlayerUpdated.
                    if(l_SpectateChanged) OnRoomPlayerSpectateUpdated?.Invoke(l_Existing);
                });
            }
        }
        private static void Handle_SMsgRoomSelectedLevel(ref SMsgRoomSelectedLevel p_Packet)
        {
            if(m_RoomData == null) return;
            // Selected level, room state and room updated packets all merge into the existing room
            // object and raise only OnRoomUpdated.
            m_RoomData.CopyValuesSafe(ref p_Packet);
            MTMainThreadInvoker.Enqueue(() => OnRoomUpdated?.Invoke());
        }
        private static void Handle_SMsgRoomState(ref SMsgRoomState p_Packet)
        {
            if(m_RoomData == null) return;
            m_RoomData.CopyValuesSafe(ref p_Packet);
            MTMainThreadInvoker.Enqueue(() => OnRoomUpdated?.Invoke());
        }
        private static void Handle_SMsgRoomStopLevel(ref SMsgRoomStopLevel _)
        {
            if(m_RoomData == null) return;
            // Carries no data; it becomes OnRoomStopSong on the main thread when in a room.
            MTMainThreadInvoker.Enqueue(() => OnRoomStopSong?.Invoke());
        }
        private static void Handle_SMsgRoomSystemMessage(ref SMsgRoomSystemMessage p_Packet)
        {
            if(m_RoomData == null) return;
            string l_SystemMessage = p_Packet.SystemMessage;
            MTMainThreadInvoker.Enqueue(() => OnRoomSystemMessage?.Invoke(l_SystemMessage));
        }
        private static void Handle_SMsgRoomUpdated(ref SMsgRoomUpdated p_Packet)
        {
            if(m_RoomData == null) return;
            // This variant passes the packet's nested RoomData, unlike the other room handlers,
            // which pass the packet itself by ref.
            m_RoomData.CopyValuesSafe(p_Packet.RoomData);
            MTMainThreadInvoker.Enqueue(() => OnRoomUpdated?.Invoke());
        }
        #endregion
        #region Logic
        #region Generic
        /// <summary>
        /// These Logic_ hooks run synchronously inside the packet handlers, before their queued
        /// events, and all route into the scoreboard section below.
        /// </summary>
        private static void Logic_OnRoomJoined()
        {
            Logic_ScoreBoard_RoomJoined();
        }
        private static void Logic_OnRoomPlayerJoined(PlayerData p_JoinedPlayer)
        {
            // Join, update and score all use the same path: the item is created or updated, and
            // the compute and refresh flags are raised as needed.
            Logic_ScoreBoard_PlayerUpdate(p_JoinedPlayer, false, true);
        }
        private static void Logic_OnRoomPlayerUpdated(PlayerData p_Player)
        {
            Logic_ScoreBoard_PlayerUpdate(p_Player, false, true);
        }
        private static void Logic_OnRoomPlayerScore(PlayerData p_Player)
        {
            Logic_ScoreBoard_PlayerUpdate(p_Player, false, true);
        }
        private static void Logic_OnRoomPlayerLeaved(PlayerData p_LeavedPlayer)
        {
            // p_OnLeave true makes Logic_ScoreBoard_PlayerUpdate remove the player's item instead
            // of updating it.
            Logic_ScoreBoard_PlayerUpdate(p_LeavedPlayer, true, true);
        }
        private static void Logic_OnRoomLeaved()
        {
            // Passing true also sets ScoreBoard_NeedUIRefresh so the UI notices the emptied board.
            Logic_ScoreBoard_RoomLeaved(true);
        }
        #endregion
        #region LocalPlayerIK
        /// <summary>
        /// Countdown in milliseconds until the next local IK send; it can go negative while sending
        /// is blocked, so the first tick that allows it sends at once.
        /// </summary>
        private static long     m_LocalPlayerIK_Remaining       = 0;
        /// <summary>
        /// Latest local head and hand pose, written by Logic_LocalPlayerIK_Set and read by the
        /// update tick; the last pose stays and is sent again if no new one arrives.
        /// </summary>
        private static Vector3    m_LocalPlayerIK_HeadPos;
        private       static Vector3    m_LocalPlayerIK_LeftHandPos;
        private       static Vector3    m_LocalPlayerIK_RightHandPos;
        private static Quaternion m_LocalPlayerIK_HeadRot;
        private       static Quaternion m_LocalPlayerIK_LeftHandRot;
        private       static Quaternion m_LocalPlayerIK_RightHandRot;
        
        private static void Logic_LocalPlayerIK_Update(long p_UnixTimeMS, long p_ElapsedMS)
        {
            m_LocalPlayerIK_Remaining -= p_ElapsedMS;
            // Sends only when the countdown has run out, a room exists and its flags include
            // IKEnabled.
            if(m_LocalPlayerIK_Remaining > 0 || RoomData == null || (RoomData.RoomFlags & ERoomFlag.IKEnabled) == 0) return;
            RoomLocalPlayerIK(p_UnixTimeMS, m_LocalPlayerIK_HeadPos, m_LocalPlayerIK_HeadRot, m_LocalPlayerIK_LeftHandPos, m_LocalPlayerIK_LeftHandRot, m_LocalPlayerIK_RightHandPos, m_LocalPlayerIK_RightHandRot);
            // Interval is 1000 divided by the IK rate using integer math; for example, a rate of
            // 20 gives a send every 50 ms.
            m_LocalPlayerIK_Remaining = 1000 / Constants.LocalPlayerIKRate;
        }
        /// <summary>
        /// Only stores the pose; sending happens later on the update tick, throttled, so this can
        /// be called every frame.
        /// </summary>
        internal static void Logic_LocalPlayerIK_Set(Vector3 p_HeadPosition, Quaternion p_HeadRotation, Vector3 p_LeftHandPosition, Quaternion p_LeftHandRotation, Vector3 p_RightHandPosition, Quaternion p_RightHandRotation)
        {
            m_LocalPlayerIK_HeadPos = p_HeadPosition;
            m_LocalPlayerIK_LeftHandPos = p_LeftHandPosition;
            m_LocalPlayerIK_RightHandPos = p_RightHandPosition;
            m_LocalPlayerIK_HeadRot = p_HeadRotation;
            m_LocalPlayerIK_LeftHandRot = p_LeftHandRotation;
            m_LocalPlayerIK_RightHandRot = p_RightHandRotation;
        }
        #endregion
        #region LocalPlayerScore
        /// <summary>
        /// Countdown in milliseconds until the next local score send.
        /// </summary>
        private static long m_LocalPlayerScore_Remaining        = 0;
        /// <summary>
        /// Latest local score values, written by Logic_LocalPlayerScore_Set and sent by the update
        /// tick.
        /// </summary>
        private static uint  m_LocalPlayerScore_Score           = 0;
        private static float m_LocalPlayerScore_Accuracy        = 0;
        private static ushort m_LocalPlayerScore_HitCount        = 0;
        private static ushort m_LocalPlayerScore_MissCount       = 0;
        private static ushort m_LocalPlayerScore_Combo           = 0;
        private static bool m_LocalPlayerScore_Failed          = false;
        private static bool m_LocalPlayerScore_Deleted         = false;
        private static void Logic_LocalPlayerScore_Update(long p_UnixTimeMS, long p_ElapsedMS)
        {
            // Outside the playing scene every stored value is reset, so a new song never starts by
            // sending the previous song's score. The countdown itself is not reset.
            if(ChatPlexSDK.ActiveGenericScene != EGenericScene.Playing) 
            {
                m_LocalPlayerScore_Score = 0;
                m_LocalPlayerScore_Accuracy = 0;
                m_LocalPlayerScore_HitCount = 0;
                m_LocalPlayerScore_MissCount = 0;
                m_LocalPlayerScore_Combo = 0;
                m_LocalPlayerScore_Failed = false;
                m_LocalPlayerScore_Deleted = false;
                return;
            }
            m_LocalPlayerScore_Remaining -= p_ElapsedMS;
            // Sends only when the countdown has run out, a room exists and the room state is
            // Playing.
            if(m_LocalPlayerScore_Remaining > 0 || RoomData == null || RoomData.State != ERoomState.Playing) return;
            RoomPlayerScore(m_LocalPlayerScore_Score, m_LocalPlayerScore_Accuracy, m_LocalPlayerScore_HitCount, m_LocalPlayerScore_MissCount, m_LocalPlayerScore_Combo, m_LocalPlayerScore_Failed, m_LocalPlayerScore_Deleted);
            // The score is sent at a fixed interval of 500 ms, so two sends per second while in
            // play.
            m_LocalPlayerScore_Remaining = 500;
        }
        /// <summary>
        /// Only stores the values; the next eligible tick sends them, so calling this more often
        /// than every 500 ms only changes which values go out.
        /// </summary>
        internal static void Logic_LocalPlayerScore_Set(uint p_Score, float p_Accuracy, ushort p_HitCount, ushort p_MissCount, ushort p_Combo, bool p_Failed, bool p_Deleted)
        {
            m_LocalPlayerScore_Score = p_Score;
            m_LocalPlayerScore_Accuracy = p_Accuracy;
            m_LocalPlayerScore_HitCount = p_HitCount;
            m_LocalPlayerScore_MissCount = p_MissCount;
            m_LocalPlayerScore_Combo = p_Combo;
            m_LocalPlayerScore_Failed = p_Failed;
            m_LocalPlayerScore_Deleted = p_Deleted;
        }
        #endregion
        #region RemotePlayerAvatarController
        /// <summary>
        /// Avatar controllers that receive remote IK packets; every access locks the list because
        /// packet handlers iterate it.
        /// </summary>
        private static List<RemotePlayerAvatarController> m_RemotePlayerAvatarControllers = new List<RemotePlayerAvatarController>(100);
        internal static void Logic_RemotePlayerAvatarControllers_Register(RemotePlayerAvatarController p_Controller)
        {
            // Registering the same controller twice has no effect because of the Contains check.
            lock (m_RemotePlayerAvatarControllers)
                if(!m_RemotePlayerAvatarControllers.Contains(p_Controller))
                    m_RemotePlayerAvatarControllers.Add(p_Controller);
        }
        internal static void Logic_RemotePlayerAvatarControllers_Unregister(RemotePlayerAvatarController p_Controller)
        {
            // Removing a controller that was never registered does nothing.
            lock (m_RemotePlayerAvatarControllers)
                m_RemotePlayerAvatarControllers.Remove(p_Controller);
        }
        #endregion
        #region RankIndicator
        /// <summary>
        /// Rich text for the rank display, rebuilt by the update tick; RankIndicator_Last holds the
        /// unix time in ms of the last rebuild.
        /// </summary>
        internal static string RankIndicator_Text = "";
        internal static long   RankIndicator_Last = 0;
        private static long   m_RankIndicator_Remaining = 0;
        /// <summary>
        /// Reused builder so each rebuild does not allocate a new one.
        /// </summary>
        private static StringBuilder m_RankIndicator_Builder = new StringBuilder(200);
        private static void Logic_RankIndicator_Update(long p_UnixTimeMS, long p_ElapsedMS)
        {
            m_RankIndicator_Remaining -= p_ElapsedMS;
            // Runs only in the playing scene, inside a room, and once the countdown has run out.
            if(ChatPlexSDK.ActiveGenericScene != EGenericScene.Playing || m_RankIndicator_Remaining > 0 || RoomData == null) return;
            // Place starts at 1 and goes up once for each counted player with higher accuracy. The
            // lowest and highest bounds start at 0 and 1, then close in to the nearest accuracies
            // below and above the local one.
            int l_Place = 1;
            int l_PlayerCount = 0;
            float l_LowestAccuracy = 0;
            float l_HighestAccuracy = 1;
            float l_MyAccuracy = SelfPlayer.Accuracy;
            lock (RoomPlayersLUnsafe) 
            {
                for(int i = 0, s = RoomPlayersLUnsafe.Count; i < s; i++)
                {
                    PlayerData l_Player = RoomPlayersLUnsafe[i];
                    // Spectators are skipped, and only players in the Playing or Finished states
                    // count; the local player counts too, since it is in the list.
                    if(l_Player.Spectate) continue;
                    if(l_Player.State == EPlayerState.Playing || l_Player.State == EPlayerState.Finished)
                    {
                        // A deleted player's accuracy is scaled by 0.001, which puts it below
                        // almost any real score; for example, 0.92 becomes 0.00092.
                        float l_AccuracyWithDeleted = l_Player.Accuracy * (l_Player.Deleted ? 0.001f : 1.0f);
                        if(l_AccuracyWithDeleted > l_MyAccuracy && l_AccuracyWithDeleted < l_HighestAccuracy) 
                            l_HighestAccuracy = l_AccuracyWithDeleted;
                        if(l_AccuracyWithDeleted < l_MyAccuracy && l_AccuracyWithDeleted > l_LowestAccuracy) 
                            l_LowestAccuracy = l_AccuracyWithDeleted;
                        l_PlayerCount++;
                        // Equal accuracy does not push the place down, so ties share the better
                        // place.
                        if(l_MyAccuracy < l_AccuracyWithDeleted)
                            l_Place++;
                    }
                }
            }
            // Worked example: local 0.90, others 0.95 and 0.85, all playing, gives place 2 of 3,
            // and the red line shows (0.90 - 0.95) * 100 = -5.00%.
            m_RankIndicator_Builder.Clear();
            if(MPConfig.Instance.GamePlay.ShowAccDiff) 
            {
                m_RankIndicator_Builder.Append("<line-height=30%>");
                m_RankIndicator_Builder.Append(l_Place);
                m_RankIndicator_Builder.Append("<alpha=#88>/");
                m_RankIndicator_Builder.Append(l_PlayerCount);
                if(l_Place != 1) m_RankIndicator_Builder.AppendFormat("\n<size=40%><color=red>{0:0.00}%", (((l_MyAccuracy - l_HighestAccuracy) * 100f)));
                else             m_RankIndicator_Builder.AppendFormat("\n<size=40%><color=green>+{0:0.00}%", (((l_MyAccuracy - l_LowestAccuracy) * 100f)));
            }
            else
            {
                m_RankIndicator_Builder.Append(l_Place);
                m_RankIndicator_Builder.Append("<alpha=#88>/");
                m_RankIndicator_Builder.Append(l_PlayerCount);
            }
            RankIndicator_Text = m_RankIndicator_Builder.ToString();
            RankIndicator_Last = p_UnixTimeMS;
            // The next rebuild waits 1000 divided by the rank indicator rate, in ms.
            m_RankIndicator_Remaining = 1000 / Constants.RankIndicatorRate;
        }
        #endregion
        #region ScoreBoard
        /// <summary>
        /// Raised when item data or membership changes; the update tick re-sorts and re-ranks only
        /// while it is set.
        /// </summary>
        private static bool       m_ScoreBoard_NeedCompute      = false;
        private static long       m_ScoreBoard_Remaining        = 0;
        /// <summary>
        /// Items ordered by descending sort key after each compute, with Rank numbered from 1.
        /// </summary>
        private static List<ScoreBoardListItem> m_ScoreBoard_Items = new List<ScoreBoardListItem>(20);
        /// <summary>
        /// Items are only handed out through these queues; ScoreBoard_NeedUIRefresh marks
        /// membership changes and ScoreBoard_NeedUISort marks a new order.
        /// </summary>
        internal static ConcurrentQueue<ScoreBoardListItem> ScoreBoard_ToAdd    = new ConcurrentQueue<ScoreBoardListItem>();
        internal static ConcurrentQueue<ScoreBoardListItem> ScoreBoard_ToRemove = new ConcurrentQueue<ScoreBoardListItem>();
        internal static bool ScoreBoard_NeedUIRefresh = false;
        internal static bool ScoreBoard_NeedUISort    = false;
        private static void Logic_ScoreBoard_Update(long p_UnixTimeMS, long p_ElapsedMS)
        {
            m_ScoreBoard_Remaining -= p_ElapsedMS;
            // Ranking runs only in the menu scene, only when something changed and the throttle
            // has run out, and only inside a room.
            if(ChatPlexSDK.ActiveGenericScene != EGenericScene.Menu || !m_ScoreBoard_NeedCompute || m_ScoreBoard_Remaining > 0 || RoomData == null) return;

            // The comparison is reversed, so higher sort keys come first.
            m_ScoreBoard_Items.Sort((x, y) => y.GetSortKey().CompareTo(x.GetSortKey()));
            int l_ItemCount = m_ScoreBoard_Items.Count;
            uint l_CurrentRank = 0;
            bool l_StructureChanged = false;
            for(int i = 0; i < l_ItemCount; i++)
            {
                ScoreBoardListItem l_Item = m_ScoreBoard_Items[i];
                // Items whose player is no longer in the room are removed here, and the index and
                // count step back so the item shifted into slot i is not skipped. Survivors get
                // consecutive ranks 1, 2, 3 and so on.
                if(!TryGetPlayer(m_ScoreBoard_Items[i].PlayerLUID, out PlayerData l_PlayerData))
                {
                    ScoreBoard_ToRemove.Enqueue(l_Item);
                    m_ScoreBoard_Items.RemoveAt(i);
                    l_StructureChanged = true;
                    i--;
                    l_ItemCount--;
                    continue;
                }
                l_Item.Rank = ++l_CurrentRank;
                l_Item.Refresh(l_PlayerData);
            }
            // The compute flag is cleared even if nothing moved, while the sort flag is always
            // raised and the refresh flag only when items were removed.
            m_ScoreBoard_NeedCompute = false;
            if(l_StructureChanged)
                ScoreBoard_NeedUIRefresh = true;
            ScoreBoard_NeedUISort = true;
            m_ScoreBoard_Remaining = 1000 / Constants.ScoreBoardRate;
        }

        /// <summary>
        /// Rebuilds the board from scratch: old items are flushed without a refresh flag, every
        /// player is added without per item sorting, and the list is then sorted and ranked once.
        /// </summary>
        private static void Logic_ScoreBoard_RoomJoined()
        {
            Logic_ScoreBoard_RoomLeaved(false);
            lock (RoomPlayersLUnsafe)
                for(int i = 0, s = RoomPlayersLUnsafe.Count; i < s; i++)
                    Logic_ScoreBoard_PlayerUpdate(RoomPlayersLUnsafe[i], false, false);
            m_ScoreBoard_Items.Sort((x, y) => y.GetSortKey().CompareTo(x.GetSortKey()));
            int l_ItemCount = m_ScoreBoard_Items.Count;
            uint l_CurrentRank = 0;
            for(int i = 0; i < l_ItemCount; i++)
            {
                ScoreBoardListItem l_Item = m_ScoreBoard_Items[i];
                l_Item.Rank = ++l_CurrentRank;
                // Rank is set even when the lookup fails; a failed lookup only skips the Refresh
                // call.
                if(TryGetPlayer(l_Item.PlayerLUID, out PlayerData l_PlayerData))
                    l_Item.Refresh(l_PlayerData);
            }
            // All three flags are raised so the next menu tick recomputes and the UI rebuilds and
            // reorders.
            m_ScoreBoard_NeedCompute = true;
            ScoreBoard_NeedUIRefresh = true;
            ScoreBoard_NeedUISort = true;
        }
        /// <summary>
        /// Finds the player's item by LUID. Leave or spectate removes and queues it; otherwise the
        /// item is created or updated. p_FlagChanged false skips sorting and flag changes for bulk
        /// callers such as a room join.
        /// </summary>
        private static void Logic_ScoreBoard_PlayerUpdate(PlayerData p_Player, bool p_OnLeave = false, bool p_FlagChanged = true)
        {
            ScoreBoardListItem l_Curr = null;
            int l_ItemCount = m_ScoreBoard_Items.Count;
            for(int i = 0; i < l_ItemCount; i++)
            {
                if(m_ScoreBoard_Items[i].PlayerLUID == p_Player.LUID)
                {
                    // A spectating player is treated like one who left, so spectators never keep a
                    // scoreboard item.
                    if(p_OnLeave || p_Player.Spectate)
                    {
                        ScoreBoard_ToRemove.Enqueue(m_ScoreBoard_Items[i]);
                        m_ScoreBoard_Items.RemoveAt(i);
                        if(p_FlagChanged)
                        {
                            m_ScoreBoard_NeedCompute = true;
                            ScoreBoard_NeedUIRefresh = true;
                        }
                        return;
                    }
                    l_Curr = m_ScoreBoard_Items[i];
                    break;
                }
            }
            // A spectator with no item gets none created.
            if(p_Player.Spectate) return;
            if(l_Curr == null)
            {
                ScoreBoardListItem l_Item = new ScoreBoardListItem(p_Player);
                l_Item.UpdateFrom(p_Player);
                m_ScoreBoard_Items.Add(l_Item);
                if(p_FlagChanged)
                {
                    // A new item during normal play gets immediate ranks for the whole list, so it
                    // shows a valid rank before the next throttled compute.
                    m_ScoreBoard_Items.Sort((x, y) => y.GetSortKey().CompareTo(x.GetSortKey()));
                    l_ItemCount = m_ScoreBoard_Items.Count;
                    uint l_CurrentRank = 0;
                    for(int i = 0; i < l_ItemCount; i++)
                        m_ScoreBoard_Items[i].Rank = ++l_CurrentRank;
                    l_Item.Refresh(p_Player);
                }
                // New items are always queued for the UI, even in bulk mode where the flags are
                // left alone.
                ScoreBoard_ToAdd.Enqueue(l_Item);
                if(p_FlagChanged)
                {
                    m_ScoreBoard_NeedCompute = true;
                    ScoreBoard_NeedUIRefresh = true;
                }
            }
            else
            {
                // An existing item asks for a recompute only when UpdateFrom reports that
                // something changed.
                if(l_Curr.UpdateFrom(p_Player))
                    m_ScoreBoard_NeedCompute = true;
            }
        }
        /// <summary>
        /// Every item is queued for removal before the list is cleared, so the UI can drop each
        /// one. The refresh flag is raised only when p_FlagChanged is true.
        /// </summary>
        private static void Logic_ScoreBoard_RoomLeaved(bool p_FlagChanged = true)
        {
            int l_ItemCount = m_ScoreBoard_Items.Count;
            for(int i = 0; i < l_ItemCount; i++)
                ScoreBoard_ToRemove.Enqueue(m_ScoreBoard_Items[i]);
            m_ScoreBoard_Items.Clear();
            if(p_FlagChanged)
                ScoreBoard_NeedUIRefresh = true;
        }
        #endregion
        #endregion
        #region Requests
        // Main Menu
        private static CMsgMenuQuickPlayRequest s_CMsgMenuQuickPlayRequest;
        /// <summary>
        /// Sent without any Init call; the same applies to the other request helpers written as
        /// one-line sends.
        /// </summary>
        internal static void MenuQuickPlayRequest()
        => m_NetworkHandler.SendToServer(ref s_CMsgMenuQuickPlayRequest);

        private static CMsgMenuCreateRoomRequest s_CMsgMenuCreateRoomRequest = new CMsgMenuCreateRoomRequest();
        internal static void MenuCreateRoomRequest(ERoomType p_RoomType)
        {
            s_CMsgMenuCreateRoomRequest.Init(p_RoomType);
            m_NetworkHandler.SendToServer(ref s_CMsgMenuCreateRoomRequest);
        }
        private static CMsgMenuJoinRoomRequest s_CMsgMenuJoinRoomRequest = new CMsgMenuJoinRoomRequest();
        internal static void MenuJoinRoomRequest(string p_Code)
        {
            s_CMsgMenuJoinRoomRequest.Init(p_Code);
            m_NetworkHandler.SendToServer(ref s_CMsgMenuJoinRoomRequest);
        }

        // Room
        private static CMsgRoomKick s_CMsgRoomKick = new CMsgRoomKick();
        internal static void RoomKickPlayer(uint p_LUID)
        {
            s_CMsgRoomKick.Init(p_LUID);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomKick);
        }

        private static CMsgRoomMakeHost s_CMsgRoomMakeHost = new CMsgRoomMakeHost();
        internal static void RoomMakeHost(uint p_LUID)
        {
            s_CMsgRoomMakeHost.Init(p_LUID);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomMakeHost);
        }

        private static CMsgRoomPlayerMapDownloadError s_CMsgRoomPlayerMapDownloadError;
        internal static void RoomPlayerMapDownloadError()
        => m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerMapDownloadError);

        private static CMsgRoomPlayerMapDownloading s_CMsgRoomPlayerMapDownloading = new CMsgRoomPlayerMapDownloading();
        /// <summary>
        /// The download progress arrives as a double and is narrowed to float for the message.
        /// </summary>
        internal static void RoomPlayerMapDownloading(double p_Value)
        {
            s_CMsgRoomPlayerMapDownloading.Init((float)p_Value);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerMapDownloading);
        }

        private static CMsgRoomPlayerMapMissingMods s_CMsgRoomPlayerMapMissingMods;
        internal static void RoomPlayerMapMissingMods()
        => m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerMapMissingMods);

        private static CMsgRoomPlayerMapReady s_CMsgRoomPlayerMapReady;
        internal static void RoomPlayerMapReady()
        => m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerMapReady);

        private static CMsgRoomPlayerScore s_CMsgRoomPlayerScore = new CMsgRoomPlayerScore();
        internal static void RoomPlayerScore(uint p_Score, float p_Accuracy, ushort p_HitCount, ushort p_MissCount, ushort p_Combo, bool p_Failed, bool p_Deleted)
        {
            s_CMsgRoomPlayerScore.Init(p_Score, p_Accuracy, p_HitCount, p_MissCount, p_Combo, p_Failed, p_Deleted);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerScore);
        }

        private static CMsgRoomPlayerSelectLevel s_CMsgRoomPlayerSelectLevel = new CMsgRoomPlayerSelectLevel();
        internal static void RoomPlayerSelect(string p_LevelID, string p_CharacteristicSO, BeatmapDifficulty p_Difficulty)
        {
            // The difficulty enum is cast to a byte for the message.
            s_CMsgRoomPlayerSelectLevel.Init(p_LevelID, p_CharacteristicSO, (byte)p_Difficulty);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerSelectLevel);
        }

        private static CMsgRoomPlayerSetReady s_CMsgRoomPlayerSetReady = new CMsgRoomPlayerSetReady();
        internal static void RoomPlayerSetReady(bool p_Ready)
        {
            s_CMsgRoomPlayerSetReady.Init(p_Ready);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerSetReady);
        }

        private static CMsgRoomPlayerSetSpectate s_CMsgRoomPlayerSetSpectate = new CMsgRoomPlayerSetSpectate();
        internal static void RoomPlayerSetSpectate(bool p_Value)
        {
            s_CMsgRoomPlayerSetSpectate.Init(p_Value);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerSetSpectate);
        }

        private static CMsgRoomRegenerateCode s_CMsgRoomRegenerateCode;
        internal static void RoomRegenerateCode()
        => m_NetworkHandler.SendToServer(ref s_CMsgRoomRegenerateCode);

        private static CMsgRoomSetDemocracy s_CMsgRoomSetDemocracy = new CMsgRoomSetDemocracy();
        internal static void RoomSetDemocracy(bool p_State)
        {
            s_CMsgRoomSetDemocracy.Init(p_State);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomSetDemocracy);
        }

        private static CMsgRoomSetFreeModifiers s_CMsgRoomSetFreeModifiers = new CMsgRoomSetFreeModifiers();
        internal static void RoomSetFreeModifiers(bool p_State)
        {
            s_CMsgRoomSetFreeModifiers.Init(p_State);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomSetFreeModifiers);
        }

        private static CMsgRoomSetModifiers s_CMsgRoomSetModifiers = new CMsgRoomSetModifiers();
        internal static void RoomSetModifiers(Modifiers p_Modifiers)
        {
            s_CMsgRoomSetModifiers.Init(p_Modifiers);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomSetModifiers);
        }

        private static CMsgRoomSetPrivate s_CMsgRoomSetPrivate = new CMsgRoomSetPrivate();
        internal static void RoomSetPrivate(bool p_State)
        {
            s_CMsgRoomSetPrivate.Init(p_State);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomSetPrivate);
        }

        private static CMsgRoomStopLevel s_CMsgRoomStopLevel;
        internal static void RoomStopLevel()
        => m_NetworkHandler.SendToServer(ref s_CMsgRoomStopLevel);

        private static CMsgRoomPlayerIK s_CMsgRoomPlayerIK = new CMsgRoomPlayerIK();
        /// <summary>
        /// Called by the IK update tick; Unity vectors and quaternions are converted to the
        /// protocol's own Types.Vector3 and Types.Quaternion and grouped per node.
        /// </summary>
        internal static void RoomLocalPlayerIK(long   p_UnixTimeMS,
                                               Vector3  p_HeadPosition, Quaternion p_HeadRotation,
                                               Vector3  p_LeftHandPosition, Quaternion p_LeftHandRotation,
                                               Vector3  p_RightHandPosition, Quaternion p_RightHandRotation)
        {
            s_CMsgRoomPlayerIK.Init(p_UnixTimeMS, new NodeIKState(Types.Vector3.FromUnity(p_HeadPosition), Types.Quaternion.FromUnity(p_HeadRotation)),
                                            new NodeIKState(Types.Vector3.FromUnity(p_LeftHandPosition), Types.Quaternion.FromUnity(p_LeftHandRotation)),
                                            new NodeIKState(Types.Vector3.FromUnity(p_RightHandPosition), Types.Quaternion.FromUnity(p_RightHandRotation)));
            // Unlike the other requests, IK is sent with an explicit false second argument, the
            // opposite of the true used for auth.
            m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerIK, false);
        }

        // TwitchIntegration
        private static CMsgRoomPlayerLiveChannels s_CMsgRoomPlayerLiveChannels = new CMsgRoomPlayerLiveChannels();
        internal static void RoomPlayerLiveChannels(List<(string, string)> p_LiveChannels)
        {
            // The channel list is passed straight to the message; any sending rules are left to
            // the server.
            s_CMsgRoomPlayerLiveChannels.Init(p_LiveChannels);
            m_NetworkHandler.SendToServer(ref s_CMsgRoomPlayerLiveChannels);
        }
        #endregion
    }
}
