// Stand-in for the coop framework's message of a client that it shows a meeting's prompt.
using Common.Messaging;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages
{
    public sealed class NetworkPlayerPartyInteractionShown : IMessage
    {
        public NetworkPlayerPartyInteractionShown(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; }
    }
}
