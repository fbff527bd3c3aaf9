// Stand-in for the coop framework's chat message: its channel, sender, receiver and text.
using Common.Messaging;

namespace GameInterface.Services.Chat.Messages
{
    public sealed class NetworkChatMessage : IMessage
    {
        public NetworkChatMessage(ChatChannel channel, string senderId, string senderName, string receiverId, string receiverName, string message)
        {
            Channel = channel;
            SenderId = senderId;
            SenderName = senderName;
            ReceiverId = receiverId;
            ReceiverName = receiverName;
            Message = message;
        }

        public ChatChannel Channel { get; }

        public string SenderId { get; }

        public string SenderName { get; }

        public string ReceiverId { get; }

        public string ReceiverName { get; }

        public string Message { get; }
    }
}
