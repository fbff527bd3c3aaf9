// Stand-in for the engine's behaviour that keeps a naval patrol party at each port: a port without
// one queues one, which is made once its time has passed.
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public class NavalPatrolPartiesCampaignBehavior
    {
        public Dictionary<Settlement, CampaignTime> _partyGenerationQueue = new Dictionary<Settlement, CampaignTime>();

        public MobileParty GetNavalPatrolParty(Settlement settlement) =>
            MobileParty.All?.FirstOrDefault(party => party.IsPatrolParty && party.PatrolPartyComponent.IsNaval && party.HomeSettlement == settlement);

        public void DailyTickSettlement(Settlement settlement)
        {
            if (settlement.PortPosition == null || GetNavalPatrolParty(settlement) != null)
                return;
            if (!_partyGenerationQueue.TryGetValue(settlement, out var queueTime))
                _partyGenerationQueue[settlement] = CampaignTime.DaysFromNow(1);
            else if (queueTime.IsPast)
            {
                _partyGenerationQueue.Remove(settlement);
                _ = new MobileParty(settlement.StringId + "_naval_patrol") { PartyComponent = new PatrolPartyComponent { IsNaval = true }, HomeSettlement = settlement };
            }
        }

        public void RemoveSettlementParties(Settlement settlement)
        {
            _partyGenerationQueue.Remove(settlement);
            if (GetNavalPatrolParty(settlement) is { } party)
                DestroyPartyAction.ApplyForDisbanding(party, settlement);
        }

        public void SettlementEntered(MobileParty party, Settlement settlement, Hero hero)
        {
        }

        public void AiHourlyTick(MobileParty party)
        {
        }

        public void OnSettlementLeft(MobileParty party, Settlement settlement)
        {
        }

        // A port whose naval patrol party is gone queues a new one.
        public void OnMobilePartyDestroyed(MobileParty party, PartyBase destroyerParty)
        {
            if (party.IsPatrolParty && party.PatrolPartyComponent.IsNaval && party.HomeSettlement != null)
                _partyGenerationQueue[party.HomeSettlement] = CampaignTime.DaysFromNow(1);
        }
    }
}
