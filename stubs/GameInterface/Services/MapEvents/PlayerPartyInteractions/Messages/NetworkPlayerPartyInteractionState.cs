// Stand-in for the coop framework's message to one player of a meeting: its phase and the options
// that player has.
using Common.Messaging;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages
{
    public sealed class NetworkPlayerPartyInteractionState : IMessage
    {
        public NetworkPlayerPartyInteractionState(string sessionId, PlayerPartyInteractionState state, PlayerPartyInteractionProposal proposal, string[] options, float predictedTime)
        {
            SessionId = sessionId;
            State = state;
            Proposal = proposal;
            Options = options;
            PredictedTime = predictedTime;
        }

        public string SessionId { get; }

        public PlayerPartyInteractionState State { get; }

        public PlayerPartyInteractionProposal Proposal { get; }

        public string[] Options { get; }

        public float PredictedTime { get; }
    }
}
