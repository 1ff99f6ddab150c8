// Stand-in for the maker's SDK chat layer (CP_SDK.Chat): the chat-service contracts and the static Service
// that multiplexes the connected services and raises their events. No chat service is connected here
// unless one is added to the multiplexer.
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

        public static void BroadcastMessage(string p_Message)
        {
            foreach (IChatService l_Service in Multiplexer.Services)
                l_Service.SendTextMessage(null, p_Message);
        }
    }
}
