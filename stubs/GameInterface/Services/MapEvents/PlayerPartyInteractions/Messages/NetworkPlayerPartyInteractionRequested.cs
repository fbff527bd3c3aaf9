// Stand-in for the coop framework's request of a player's party to meet another player's.
using Common.Messaging;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages
{
    public sealed class NetworkPlayerPartyInteractionRequested : IMessage
    {
        public NetworkPlayerPartyInteractionRequested(string attackerId, string defenderId, PlayerPartyInteractionProposal proposal)
        {
            AttackerId = attackerId;
            DefenderId = defenderId;
            Proposal = proposal;
        }

        public string AttackerId { get; }

        public string DefenderId { get; }

        public PlayerPartyInteractionProposal Proposal { get; }
    }
}
