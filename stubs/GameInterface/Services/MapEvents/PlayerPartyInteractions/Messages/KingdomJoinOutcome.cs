// Stand-in for the coop framework's outcome of a meeting in which the initiator's clan joins a
// kingdom.
using TaleWorlds.CampaignSystem;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages
{
    public sealed class KingdomJoinOutcome
    {
        public KingdomJoinOutcome(string initiatorPartyId, Kingdom targetKingdom)
        {
            InitiatorPartyId = initiatorPartyId;
            TargetKingdom = targetKingdom;
        }

        public string InitiatorPartyId { get; }

        public Kingdom TargetKingdom { get; }
    }
}
