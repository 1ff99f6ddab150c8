/*
 * Module entry point. When enabled, it starts the license load, the network manager and the
 * overlay server, then subscribes to chat events. Chat messages drive two commands: one replies
 * with the room code according to room type, privacy and the sender's rights, and the other lets
 * moderators set Constants.StreamSyncLatency. Live-status events keep a per-service map of live
 * channel names and push a rebuilt list to the room whenever it changes. Temp-channel helpers join
 * and leave chat channels per player LUID and record them, so all of one player's channels can be
 * left together.
 */
using BeatSaberMarkupLanguage.Attributes;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using CP_SDK.Chat.Interfaces;
using CP_SDK.Chat.Services;
using CP_SDK.Chat;
using CP_SDK.Unity;
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.UI;
using System.Text.RegularExpressions;
using CP_SDK.UI;

namespace BeatSaberPlus_Multiplayer
{
    using PlayerData = BeatSaberPlus_Multiplayer.Network.Types.PlayerData;

    /// <summary>
    /// Module listener
    /// </summary>
    internal class Multiplayer : CP_SDK.ModuleBase<Multiplayer>
    {
        /// <summary>
        /// Settings view
        /// </summary>
        private SettingsLeftView? m_SettingsLeftView = null;
        /// <summary>
        /// Both views are created on first request in GetSettingsViewControllersImplementation and
        /// destroyed in OnDisable.
        /// </summary>
        private SettingsMainView? m_SettingsMainView = null;

        /// <summary>
        /// Host implementation
        /// </summary>
        public override CP_SDK.EIModuleBaseType Type => CP_SDK.EIModuleBaseType.GameMod;

        /// <summary>
        /// Module name
        /// </summary>
        public override string Name => "Multiplayer+";

        /// <summary>
        /// Module name
        /// </summary>
        public override string FancyName => "Multiplayer+";

        /// <summary>
        /// Module description
        /// </summary>
        public override string Description => "Multiplayer+!";

        /// <summary>
        /// Use chat features
        /// </summary>
        public override bool UseChatFeatures => false;

        /// <summary>
        /// Is enabled
        /// </summary>
        public override bool IsEnabled { get => true; set { } }

        /// <summary>
        /// Module activation type
        /// </summary>
        public override CP_SDK.EIModuleBaseActivationType ActivationType => CP_SDK.EIModuleBaseActivationType.Automatic;

        /// <summary>
        /// Map details
        /// </summary>
        public static readonly ConcurrentDictionary<string, CP_SDK_BS.Game.BeatMaps.MapDetail> MapDetails = new ConcurrentDictionary<string, CP_SDK_BS.Game.BeatMaps.MapDetail>();
        /// <summary>
        /// Both lookups are static concurrent dictionaries keyed by string, so they are shared by
        /// every module instance and can be written from several threads.
        /// </summary>
        public static readonly ConcurrentDictionary<string, bool                              > NotFoundMapDetails = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Live channels BLOB
        /// </summary>
        internal List<(string, string)> LiveChannelsBlob
        {
            // Returns the stored list itself, not a copy. Each live-status change assigns a brand
            // new list, so a caller holding an older reference keeps the old contents.
            get => m_LiveChannelsBlob;
        }

        /// <summary>
        /// Called when enabled
        /// </summary>
        protected override void OnEnable()
        {
            // These services start before the chat handlers are attached, so a command that reads
            // NetworkManager.RoomData never runs before NetworkManager.Init.
            ModLicense.Init();
            NetworkManager.Init();
            OverlayServer.Start();

            // These are the same two handlers that OnDisable removes. Keep the two lists matched,
            // or a disabled module will go on answering chat.
            Service.Discrete_OnTextMessageReceived += ChatService_Discrete_OnTextMessageReceived;
            Service.Discrete_OnLiveStatusUpdated += Multiplexer_OnLiveStatusUpdated;
        }
        /// <summary>
        /// Called when disabled
        /// </summary>
        protected override void OnDisable()
        {
            // The views are passed by ref so DestroyUI works on the fields themselves rather than
            // on copies.
            UISystem.DestroyUI(ref m_SettingsLeftView);
            UISystem.DestroyUI(ref m_SettingsMainView);

            // Unsubscribes the handlers added in OnEnable, so a disabled module stops reacting to
            // chat and live-status events.
            Service.Discrete_OnLiveStatusUpdated -= Multiplexer_OnLiveStatusUpdated;
            Service.Discrete_OnTextMessageReceived -= ChatService_Discrete_OnTextMessageReceived;
        }
        /// <summary>
        /// Get setting view controller
        /// </summary>
        protected override (IViewController? p_MainMenu, IViewController? p_LeftMenu, IViewController? p_RightMenu) GetSettingsViewControllersImplementation()
        {
            // Each view is created once and reused on later calls, until OnDisable destroys them.
            if (m_SettingsLeftView == null)
                m_SettingsLeftView = UISystem.CreateViewController<SettingsLeftView>();

            if (m_SettingsMainView == null)
                m_SettingsMainView = UISystem.CreateViewController<SettingsMainView>();

            // Returns the main and left views and no right view.
            return (m_SettingsMainView, m_SettingsLeftView, null);
        }

        /// <summary>
        /// Join temp chat channel
        /// </summary>
        /// <param name="p_ServiceName">Service name</param>
        /// <param name="p_Channel">Channel name</param>
        /// <param name="p_Prefix">Channel prefix</param>
        internal void JoinChatTempChannel(uint p_PlayerLUID, string p_ServiceName, string p_Channel, string p_Prefix)
        {
            // Every service whose DisplayName equals p_ServiceName joins the channel under the
            // "MP+" group, and the (service, channel) pair is recorded under the player's LUID.
            // Duplicates are not filtered: joining twice records the pair twice, and two services
            // with the same name record it twice. An exception is logged and not rethrown.
            try
            {
                var l_Services = Service.Multiplexer.Services;
                foreach (var l_Service in l_Services)
                {
                    if (l_Service.DisplayName != p_ServiceName)
                        continue;

                    // "MP+" is the same group name that LeaveAllChatTempChannels uses to leave all
                    // of them at once.
                    l_Service.JoinTempChannel("MP+", p_Channel, p_Prefix, false);

                    if (!m_ChatTempChannelsPerUser.ContainsKey(p_PlayerLUID))
                    {
                        m_ChatTempChannelsPerUser.Add(p_PlayerLUID, new List<(string, string)>()
                        {
                            (p_ServiceName, p_Channel)
                        });
                    }
                    else
                        m_ChatTempChannelsPerUser[p_PlayerLUID].Add((p_ServiceName, p_Channel));
                }
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[Multiplayer.JoinChatTempChannel] Error:");
                Logger.Instance.Error(p_Exception);
            }
        }
        /// <summary>
        /// Is player in channel
        /// </summary>
        /// <param name="p_ServiceName">Service name</param>
        /// <param name="p_ChannelName">Channel name</param>
        internal bool IsInChatTempChannel(string p_ServiceName, string p_ChannelName)
        {
            // Returns true as soon as any service with that display name reports being in the
            // channel. It returns false when none match or when a lookup throws, since the
            // exception is only logged. No player LUID is involved in this check.
            try
            {
                var l_Services = Service.Multiplexer.Services;
                foreach (var l_Service in l_Services)
                {
                    if (l_Service.DisplayName != p_ServiceName)
                        continue;

                    if (l_Service.IsInTempChannel(p_ChannelName))
                        return true;
                }
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[Multiplayer.IsInChatTempChannel] Error:");
                Logger.Instance.Error(p_Exception);
            }

            return false;
        }
        /// <summary>
        /// Leave temp chat channel
        /// </summary>
        /// <param name="p_ServiceName">Service name</param>
        /// <param name="p_ChannelName">Channel name</param>
        internal void LeaveChatTempChannel(uint p_PlayerLUID, string p_ServiceName, string p_ChannelName)
        {
            // Leaves the channel on every service with a matching name, then removes every
            // matching pair from the player's record. For an unknown LUID it still leaves the
            // channel but records nothing.
            try
            {
                var l_Services = Service.Multiplexer.Services;
                foreach (var l_Service in l_Services)
                {
                    if (l_Service.DisplayName != p_ServiceName)
                        continue;

                    l_Service.LeaveTempChannel(p_ChannelName);

                    if (m_ChatTempChannelsPerUser.ContainsKey(p_PlayerLUID))
                    {
                        m_ChatTempChannelsPerUser[p_PlayerLUID].RemoveAll(x =>
                        {
                            return x.Item1 == p_ServiceName && x.Item2 == p_ChannelName;
                        });
                    }
                }
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[Multiplayer.LeaveChatTempChannel] Error:");
                Logger.Instance.Error(p_Exception);
            }
        }
        /// <summary>
        /// Leave a player chat temp channels
        /// </summary>
        /// <param name="p_PlayerLUID"></param>
        internal void LeaveAllUserChatTempChannels(uint p_PlayerLUID)
        {
            // Leaves each channel recorded for the player on each service with the recorded name.
            // It then empties the list but keeps the LUID key in the dictionary. An unknown LUID
            // returns at once.
            try
            {
                if (!m_ChatTempChannelsPerUser.ContainsKey(p_PlayerLUID))
                    return;

                foreach (var l_Channel in m_ChatTempChannelsPerUser[p_PlayerLUID])
                {
                    // The service list is fetched again for each recorded channel, not once before
                    // the loop.
                    var l_Services = Service.Multiplexer.Services;
                    foreach (var l_Service in l_Services)
                    {
                        if (l_Service.DisplayName != l_Channel.Item1)
                            continue;

                        l_Service.LeaveTempChannel(l_Channel.Item2);
                    }
                }

                m_ChatTempChannelsPerUser[p_PlayerLUID].Clear();
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[Multiplayer.LeaveAllChatTempChannels] Error:");
                Logger.Instance.Error(p_Exception);
            }
        }
        /// <summary>
        /// Leave all chat temp channels
        /// </summary>
        internal void LeaveAllChatTempChannels()
        {
            // Leaves every "MP+" temp channel on every service at once, instead of walking the
            // per-player records.
            try
            {
                var l_Services = Service.Multiplexer?.Services;
                foreach (var l_Service in l_Services)
                {
                    l_Service.LeaveAllTempChannel("MP+");
                }
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[Multiplayer.LeaveAllChatTempChannels] Error:");
                Logger.Instance.Error(p_Exception);
            }

            // This runs after the catch, so the per-player record is emptied even when leaving a
            // channel threw.
            m_ChatTempChannelsPerUser.Clear();
        }

        /// <summary>
        /// When a message has been received
        /// </summary>
        /// <param name="p_Service">Service</param>
        /// <param name="p_Message">Message</param>
        private void ChatService_Discrete_OnTextMessageReceived(IChatService p_Service, IChatMessage p_Message)
        {
            // Messages from temp channels are ignored, so chat in channels joined for other
            // players cannot trigger these commands.
            if (p_Message.Channel.IsTemp)
                return;

            // A message must be at least two characters long and start with '!'; a lone "!" is
            // ignored.
            if (p_Message.Message.Length < 2 || p_Message.Message[0] != '!')
                return;

            var l_Config = MPConfig.Instance.Commands;
            // A lowercased copy is used only for matching. The original text is kept for parameter
            // parsing below.
            var l_Message = p_Message.Message.ToLower();

            // The room-code command is checked first. With Code_Enabled false, control falls
            // through to the stream sync check.
            if (l_Config.Code_Enabled && l_Message.StartsWith(l_Config.Code_Command.ToLower()))
            {
                if (HasPower(p_Message.Sender, l_Config.Code_Moderators, l_Config.Code_VIP, l_Config.Code_Subscribers, l_Config.Code_Viewers))
                {
                    var l_RoomData = NetworkManager.RoomData;
                    if (l_RoomData != null)
                    {
                        // l_IsHost compares the room host with the local player, not with the chat
                        // sender.
                        var l_IsPrivate         = (l_RoomData.RoomFlags & Network.Types.ERoomFlag.Private) != 0;
                        var l_IsHost            = l_RoomData.HostLUID == NetworkManager.SelfPlayer.LUID;

                        // Cases are chosen in this order: tournament, then private, then the code.
                        // Example: in a private room where the local player is host and
                        // Code_AllowOnPrivate is true, the code is sent; if the local player is
                        // not host, the private-room reply is sent instead.
                        if (l_RoomData.RoomType == Network.Types.ERoomType.Tournament)
                            SendChatMessage(l_Config.Code_Command_TournamentRoom, p_Service, p_Message);
                        else if (l_IsPrivate && !(l_IsHost && l_Config.Code_AllowOnPrivate))
                            SendChatMessage(l_Config.Code_Command_PrivateRoom, p_Service, p_Message);
                        else
                            SendChatMessage(l_Config.Code_Command_Room.Replace("$Code", l_RoomData.RoomCode), p_Service, p_Message);
                    }
                    else
                        SendChatMessage(l_Config.Code_Command_NoRoom, p_Service, p_Message);
                }
                else
                    SendChatMessage("@$UserName You have no power here!", p_Service, p_Message);
            }
            else if (l_Message.StartsWith("!mplus_set_streamsync"))
            {
                // Only the broadcaster and moderators may set the latency, because only the
                // moderator flag is passed as true.
                if (HasPower(p_Message.Sender, true, false, false, false))
                {
                    // Splits on spaces that lie outside double quotes, so quoted text stays one
                    // part. "!mplus_set_streamsync 250" gives two parts and the value 250, while
                    // "!mplus_set_streamsync 1 2" gives three parts and an invalid-syntax reply.
                    var l_Params = Regex.Split(p_Message.Message, "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    if (l_Params.Length == 2)
                    {
                        // Any value long.TryParse accepts is stored as is, including negative
                        // numbers.
                        if (long.TryParse(l_Params[1], out long l_Value))
                        {
                            Constants.StreamSyncLatency = l_Value;
                            SendChatMessage($"@$UserName stream sync latency set to {l_Value}ms!", p_Service, p_Message);
                        }
                        else
                            SendChatMessage("@$UserName Invalid syntax!", p_Service, p_Message);
                    }
                    else
                        SendChatMessage("@$UserName Invalid syntax!", p_Service, p_Message);
                }
                else
                    SendChatMessage("@$UserName You have no power here!", p_Service, p_Message);
            }
        }
        /// <summary>
        /// When a live status has been updated
        /// </summary>
        /// <param name="p_ChatService">Chat service</param>
        /// <param name="p_Channel">Chat channel</param>
        /// <param name="p_StreamUP">Is stream up</param>
        /// <param name="p_ViewerCount">Viewer count</param>
        private void Multiplexer_OnLiveStatusUpdated(IChatService p_ChatService, IChatChannel p_Channel, bool p_StreamUP, int p_ViewerCount)
        {
            try
            {
                // When the stream is up and the service is unmapped or mapped to a different
                // primary channel name, the current name is stored. When it is down and the stored
                // name equals the current one, the entry is removed. Only a real change sets the
                // dirty flag, so a repeated "up" event for the same channel sends nothing.
                var l_DirtyFlag = false;
                if (p_StreamUP && (!m_LiveChannels.ContainsKey(p_ChatService.DisplayName) || m_LiveChannels[p_ChatService.DisplayName] != p_ChatService.PrimaryChannelName()))
                {
                    if (!m_LiveChannels.ContainsKey(p_ChatService.DisplayName))
                        m_LiveChannels.TryAdd(p_ChatService.DisplayName, p_ChatService.PrimaryChannelName());
                    else
                        m_LiveChannels[p_ChatService.DisplayName] = p_ChatService.PrimaryChannelName();
                    
                    l_DirtyFlag = true;
                }
                else if (!p_StreamUP && m_LiveChannels.ContainsKey(p_ChatService.DisplayName) && m_LiveChannels[p_ChatService.DisplayName] == p_ChatService.PrimaryChannelName())
                {
                    m_LiveChannels.TryRemove(p_ChatService.DisplayName, out _);
                    l_DirtyFlag = true;
                }

                if (l_DirtyFlag)
                {
                    // Rebuilds the list as (service display name, channel name) pairs. It is
                    // pushed to the room only while a room exists; otherwise it waits in
                    // LiveChannelsBlob.
                    m_LiveChannelsBlob = m_LiveChannels.Select(x => ValueTuple.Create(x.Key, x.Value)).ToList();

                    if (NetworkManager.RoomData != null)
                        NetworkManager.RoomPlayerLiveChannels(m_LiveChannelsBlob);
                }
            }
            catch (Exception p_Exception)
            {
                Logger.Instance.Error("[Multiplayer.Multiplexer_OnLiveStatusUpdated] Error:");
                Logger.Instance.Error(p_Exception);
            }
        }

        /// <summary>
        /// Send chat message
        /// </summary>
        /// <param name="p_Message">Message</param>
        /// <param name="p_Service">Service</param>
        /// <param name="p_SourceMessage">Source message</param>
        internal void SendChatMessage(string p_Message, IChatService p_Service, IChatMessage p_SourceMessage)
        {
            // $UserName is replaced only when a source message with a sender is given.
            if (p_SourceMessage != null && p_SourceMessage.Sender != null)
                p_Message = p_Message.Replace("$UserName", p_SourceMessage.Sender.DisplayName);

            // With neither a service nor a source message, the text is broadcast on every service;
            // otherwise it is sent to the source message's channel. Every message gets the "! "
            // prefix.
            if (p_Service == null && p_SourceMessage == null)
                Service.BroadcastMessage("! " + p_Message);
            else
                p_Service.SendTextMessage(p_SourceMessage.Channel, "! " + p_Message);
        }
        /// <summary>
        /// Has power
        /// </summary>
        /// <param name="p_User">Target user</param>
        /// <param name="p_Moderators">Moderators</param>
        /// <param name="p_VIP">VIP</param>
        /// <param name="p_Subscribers">Subscribers</param>
        /// <param name="p_Viewers">Viewers</param>
        private bool HasPower(IChatUser p_User, bool p_Moderators, bool p_VIP, bool p_Subscribers, bool p_Viewers)
        {
            // Checks run in this order. p_Viewers true admits everyone before the user is even
            // read, and the broadcaster is always admitted. Example: a VIP with p_VIP false and
            // p_Viewers false gets false.
            if (p_Viewers)
                return true;

            if (p_User.IsBroadcaster)
                return true;

            if (p_Moderators && p_User.IsModerator)
                return true;

            if (p_VIP && p_User.IsVip)
                return true;

            if (p_Subscribers && p_User.IsSubscriber)
                return true;

            return false;
        }

        /// <summary>
        /// Live channels
        /// </summary>
        private ConcurrentDictionary<string, string>    m_LiveChannels          = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Holds the pair list built at the last live-status change and returned by
        /// LiveChannelsBlob.
        /// </summary>
        private List<(string, string)>                  m_LiveChannelsBlob      = new List<(string, string)>();
        /// <summary>
        /// Maps a player LUID to the (service, channel) pairs joined for that player. Lists are
        /// emptied by the leave helpers, but keys are removed only by LeaveAllChatTempChannels.
        /// </summary>
        private Dictionary<uint, List<(string, string)>> m_ChatTempChannelsPerUser = new Dictionary<uint, List<(string, string)>>();
    }
}
