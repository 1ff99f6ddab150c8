// Stand-in for the maker's SDK chat layer (CP_SDK.Chat): the chat-service contracts and the static Service
// that multiplexes the connected services and raises their events, and a plain chat service (ChatService):
// a test or the host adds it to the multiplexer and hands it what viewers type; it keeps what the mod sends.
using System;
using System.Collections.Generic;
using CP_SDK.Chat.Interfaces;
using CP_SDK.Chat.Services;

namespace CP_SDK.Chat.Interfaces
{
    public interface IChatChannel
    {
        bool IsTemp { get; }
    }

    public interface IChatUser
    {
        string DisplayName { get; }
        bool IsBroadcaster { get; }
        bool IsModerator { get; }
        bool IsVip { get; }
        bool IsSubscriber { get; }
    }

    public interface IChatMessage
    {
        IChatChannel Channel { get; }
        string Message { get; }
        IChatUser Sender { get; }
    }

    public interface IChatService
    {
        string DisplayName { get; }
        string PrimaryChannelName();
        void JoinTempChannel(string p_GroupIdentifier, string p_ChannelName, string p_Prefix, bool p_CanSendMessage);
        bool IsInTempChannel(string p_ChannelName);
        void LeaveTempChannel(string p_ChannelName);
        void LeaveAllTempChannel(string p_GroupIdentifier);
        void SendTextMessage(IChatChannel p_Channel, string p_Message);
    }
}

namespace CP_SDK.Chat.Services
{
    public class ChatServiceMultiplexer
    {
        public List<IChatService> Services { get; } = new List<IChatService>();
    }
}

namespace CP_SDK.Chat
{
    public static class Service
    {
        public static ChatServiceMultiplexer Multiplexer { get; } = new ChatServiceMultiplexer();

        public static event Action<IChatService, IChatMessage> Discrete_OnTextMessageReceived;
        public static event Action<IChatService, IChatChannel, bool, int> Discrete_OnLiveStatusUpdated;

        internal static void RaiseTextMessageReceived(IChatService p_Service, IChatMessage p_Message) => Discrete_OnTextMessageReceived?.Invoke(p_Service, p_Message);

        internal static void RaiseLiveStatusUpdated(IChatService p_Service, IChatChannel p_Channel, bool p_StreamUp, int p_Viewers) => Discrete_OnLiveStatusUpdated?.Invoke(p_Service, p_Channel, p_StreamUp, p_Viewers);

        public static void BroadcastMessage(string p_Message)
        {
            foreach (IChatService l_Service in Multiplexer.Services)
                l_Service.SendTextMessage(null, p_Message);
        }
    }
}

namespace CP_SDK.Chat
{
    public class ChatChannel : IChatChannel
    {
        public string Name { get; internal set; }
        public bool IsTemp { get; internal set; }
    }

    public class ChatUser : IChatUser
    {
        public string DisplayName { get; set; }
        public bool IsBroadcaster { get; set; }
        public bool IsModerator { get; set; }
        public bool IsVip { get; set; }
        public bool IsSubscriber { get; set; }
    }

    public class ChatMessage : IChatMessage
    {
        public IChatChannel Channel { get; internal set; }
        public string Message { get; internal set; }
        public IChatUser Sender { get; internal set; }
    }

    /// <summary>
    /// A plain chat service with its own channel: Receive is a viewer typing in a channel, SetLive the
    /// stream going up or down; what the mod sends lands in Sent as "channel: text".
    /// </summary>
    public class ChatService : IChatService
    {
        private readonly ChatChannel m_Channel;
        private readonly Dictionary<string, ChatChannel> m_TempChannels = new Dictionary<string, ChatChannel>();

        public ChatService(string p_DisplayName, string p_ChannelName)
        {
            DisplayName = p_DisplayName;
            m_Channel = new ChatChannel { Name = p_ChannelName };
        }

        public string DisplayName { get; }
        public List<string> Sent { get; } = new List<string>();
        public IEnumerable<string> TempChannels => m_TempChannels.Keys;

        public string PrimaryChannelName() => m_Channel.Name;

        public void JoinTempChannel(string p_GroupIdentifier, string p_ChannelName, string p_Prefix, bool p_CanSendMessage) => m_TempChannels[p_ChannelName] = new ChatChannel { Name = p_ChannelName, IsTemp = true };

        public bool IsInTempChannel(string p_ChannelName) => m_TempChannels.ContainsKey(p_ChannelName);

        public void LeaveTempChannel(string p_ChannelName) => m_TempChannels.Remove(p_ChannelName);

        public void LeaveAllTempChannel(string p_GroupIdentifier) => m_TempChannels.Clear();

        public void SendTextMessage(IChatChannel p_Channel, string p_Message) => Sent.Add(((p_Channel as ChatChannel) ?? m_Channel).Name + ": " + p_Message);

        /// <summary>A viewer's message in the service's own channel, or in a joined temporary channel when one is named.</summary>
        public void Receive(ChatUser p_Sender, string p_Message, string p_TempChannel = null)
            => Service.RaiseTextMessageReceived(this, new ChatMessage { Channel = p_TempChannel != null ? m_TempChannels[p_TempChannel] : m_Channel, Message = p_Message, Sender = p_Sender });

        public void SetLive(bool p_StreamUp) => Service.RaiseLiveStatusUpdated(this, m_Channel, p_StreamUp, 0);
    }
}
