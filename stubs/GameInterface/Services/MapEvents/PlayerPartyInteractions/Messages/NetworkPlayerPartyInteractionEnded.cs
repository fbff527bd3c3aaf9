// Stand-in for the coop framework's message to the players of a meeting that it ended, and how.
using Common.Messaging;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages
{
    public sealed class NetworkPlayerPartyInteractionEnded : IMessage
    {
        public NetworkPlayerPartyInteractionEnded(string sessionId, PlayerPartyInteractionOutcome outcome, string activeMenu)
        {
            SessionId = sessionId;
            Outcome = outcome;
            ActiveMenu = activeMenu;
        }

        public string SessionId { get; }

        public PlayerPartyInteractionOutcome Outcome { get; }

        public string ActiveMenu { get; }
    }
}
