// Stand-in for the coop framework's handler of a meeting's outcome: the clan of the initiator's
// party joins the kingdom, as a vassal or as a mercenary.
using Common.Messaging;
using GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages;
using GameInterface.Services.ObjectManager;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions
{
    public class PlayerPartyInteractionOutcomeHandler : IHandler
    {
        private readonly IObjectManager objectManager;

        public PlayerPartyInteractionOutcomeHandler(IObjectManager objectManager)
        {
            this.objectManager = objectManager;
        }

        public bool ApplyVassalage(KingdomJoinOutcome outcome) =>
            Apply(outcome, clan => ChangeKingdomAction.ApplyByJoinToKingdom(clan, outcome.TargetKingdom));

        public bool ApplyMercenaryJoin(KingdomJoinOutcome outcome) =>
            Apply(outcome, clan => ChangeKingdomAction.ApplyByJoinFactionAsMercenary(clan, outcome.TargetKingdom));

        // Whether the clan is in the kingdom afterwards.
        private bool Apply(KingdomJoinOutcome outcome, Action<TaleWorlds.CampaignSystem.Clan> join)
        {
            if (!objectManager.TryGetObject(outcome.InitiatorPartyId, out PartyBase party) || party.LeaderHero?.Clan is not { } clan)
                return false;
            join(clan);
            return clan.Kingdom == outcome.TargetKingdom;
        }
    }
}
