// Stand-in for the coop framework's meeting of two players' parties: who meets whom, over what, and
// whether their sides were at war when it opened.
using LiteNetLib;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions
{
    public sealed class PlayerPartyInteractionSession
    {
        public string SessionId { get; set; }

        public PlayerPartyInteractionProposal Proposal { get; set; }

        public bool IsHostile { get; set; }

        public string InitiatorPartyId { get; set; }

        public string ResponderPartyId { get; set; }

        public string InitiatorName { get; set; }

        public string ResponderName { get; set; }

        public NetPeer InitiatorPeer { get; set; }

        public NetPeer ResponderPeer { get; set; }
    }
}
