// Stand-in for Photon Chat (namespace ExitGames.Client.Photon.Chat): ChatClient, ChatState, ChatUserStatus, ChatChannel,
// AuthenticationValues and IChatClientListener. A chat server on this machine only: connecting and subscribing succeed,
// and what the client publishes or sends privately comes back to its own listener. As in Photon Chat, the listener is
// called from ChatClient.Service() (the game calls it every frame): what a call asks for is answered on the next Service().
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnecting, Disconnected }

    /// <summary>The online states passed to ChatClient.SetOnlineStatus.</summary>
    public static class ChatUserStatus
    {
        public const int Online = 2;
    }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId) { UserId = userId; }
        public string UserId { get; set; }
    }

    public class ChatChannel
    {
        public ChatChannel(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatClient
    {
        readonly IChatClientListener listener;
        readonly Queue<Action> incoming = new Queue<Action>();

        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol) { this.listener = listener; }

        public ChatState State { get; private set; }
        public string UserId { get; private set; }
        public readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();

        bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }

        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            incoming.Clear();
            PublicChannels.Clear();
            UserId = authValues?.UserId;
            State = ChatState.ConnectingToFrontEnd;
            incoming.Enqueue(() =>
            {
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Uninitialized || State == ChatState.Disconnected || State == ChatState.Disconnecting) return;
            incoming.Clear();
            State = ChatState.Disconnecting;
            incoming.Enqueue(() =>
            {
                State = ChatState.Disconnected;
                PublicChannels.Clear();
                listener.OnChatStateChange(State);
                listener.OnDisconnected();
            });
        }

        /// <summary>Delivers to the listener what arrived since the last call.</summary>
        public void Service()
        {
            for (int n = incoming.Count; n > 0 && incoming.Count > 0; n--) incoming.Dequeue()();
        }

        public bool Subscribe(string[] channels)
        {
            if (!CanChat || channels == null || channels.Length == 0) return false;
            string[] names = (string[])channels.Clone();
            incoming.Enqueue(() =>
            {
                foreach (string name in names)
                    if (!PublicChannels.ContainsKey(name)) PublicChannels[name] = new ChatChannel(name);
                listener.OnSubscribed(names, names.Select(c => true).ToArray());
            });
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(channelName)) return false;
            string sender = UserId;
            incoming.Enqueue(() => listener.OnGetMessages(channelName, new[] { sender }, new[] { message }));
            return true;
        }

        /// <summary>The private channel of two users is named "sender:target".</summary>
        public bool SendPrivateMessage(string target, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(target)) return false;
            string sender = UserId;
            incoming.Enqueue(() => listener.OnPrivateMessage(sender, message, sender + ":" + target));
            return true;
        }

        /// <summary>No friends are online here, so nobody gets an OnStatusUpdate.</summary>
        public bool SetOnlineStatus(int status, object message) { return CanChat; }
    }
}
